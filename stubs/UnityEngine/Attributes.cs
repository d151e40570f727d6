// Stand-in for Unity's script attributes: markers only, nothing reads them.
using System;

namespace UnityEngine
{
    public class HideInInspector : Attribute
    {
    }

    public class SerializeField : Attribute
    {
    }

    public class DisallowMultipleComponent : Attribute
    {
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }
}
