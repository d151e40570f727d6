/*
 * Caches prefabs loaded by PrefabType: GetResource returns the kept object, and loads "Prefabs/"
 * plus the enum value's name when none is kept or the kept one reads as null, such as after a
 * failed load.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShadowPlay.Util
{
    public enum PrefabType
    {
        LineToArcPathCenter,
    }

    // Loads each prefab "Prefabs/<type>" once and keeps it.
    public static class ResourcesCacher
    {
        private static readonly Dictionary<PrefabType, GameObject> cache = new Dictionary<PrefabType, GameObject>();

        public static GameObject GetResource(PrefabType type)
        {
            GameObject prefab;
            if (!cache.TryGetValue(type, out prefab) || prefab == null)
            {
                cache[type] = prefab = Resources.Load<GameObject>("Prefabs/" + type);
            }
            return prefab;
        }
    }
}
