using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using UnityEngine;

namespace ShadowPlay
{
    // Keeps the scene's light sources and platforms, and turns the unlit part of the bound into a
    // solid shadow collider.
    public class LightsourcesManager : MonoBehaviour
    {
        public static Lightsource[] sources;
        public static PolygonCollider2D[] platforms;
        // World units to Clipper's integer points.
        public static float accuracy = 1000f;
        public static bool isLightsourceMoveable = false;
        public static bool doNotGenerateColliders = false;

        private static bool isCollisionRequested = false;
        private PolygonCollider2D shadow;

        private void Awake()
        {
            // The shadow sits on Ignore Raycast, so the ball meets it but rays pass through it.
            var shadowObj = new GameObject("shadow");
            shadowObj.layer = LayerMask.NameToLayer("Ignore Raycast");
            shadowObj.transform.SetParent(transform);
            shadow = shadowObj.AddComponent<PolygonCollider2D>();
            shadow.pathCount = 0;

            EventManager.AddListener(EventType.GameAwake, Init);
            EventManager.AddListener(EventType.PhysicsPause, OnPhysicsChange);
            EventManager.AddListener(EventType.PhysicsResume, OnPhysicsChange);
            EventManager.AddListener(EventType.LightChange, OnLightChange);
            EventManager.AddListener(EventType.GameStart, OnLightChange);
        }

        private void OnDestroy()
        {
            // Both end with the scene; GameManager waits for the next scene's sources.
            sources = null;
            doNotGenerateColliders = false;
        }

        private void Init(EventType eventType, Component sender = null, params object[] param)
        {
            sources = FindObjectsOfType<Lightsource>();
            // The Ignore Raycast layer also leaves out this manager's own shadow.
            int ignoreLayer = LayerMask.NameToLayer("Ignore Raycast");
            platforms = FindObjectsOfType<PolygonCollider2D>().Where(c => c.gameObject.layer != ignoreLayer).ToArray();
        }

        private void OnPhysicsChange(EventType eventType, Component sender = null, params object[] param)
        {
            // Light sources can be dragged only while physics is paused.
            isLightsourceMoveable = eventType == EventType.PhysicsPause;
        }

        private void OnLightChange(EventType eventType, Component sender = null, params object[] param)
        {
            RequestToMakeCollision();
        }

        public static bool IsPointInLight(IntPoint point)
        {
            if (sources == null)
                return false;
            foreach (var source in sources)
            {
                // 1 inside, -1 on the edge, 0 outside.
                if (source.polygon != null && Clipper.PointInPolygon(point, source.polygon) != 0)
                    return true;
            }
            return false;
        }

        // However many ask in a frame, the collider is rebuilt once, in LateUpdate.
        public static void RequestToMakeCollision()
        {
            isCollisionRequested = true;
        }

        public static void ResetLightsources()
        {
            foreach (var source in sources)
                source.ResetTransform();
        }

        private void LateUpdate()
        {
            if (!isCollisionRequested)
                return;
            isCollisionRequested = false;

            var boundObj = GameObject.FindWithTag("bound");
            if (doNotGenerateColliders || sources == null || boundObj == null)
                return;

            // Shadow = bound less every light polygon.
            var b = boundObj.GetComponent<BoxCollider2D>().bounds;
            var clipper = new Clipper();
            clipper.AddPath(new List<IntPoint>
            {
                new IntPoint(b.min.x * accuracy, b.min.y * accuracy),
                new IntPoint(b.max.x * accuracy, b.min.y * accuracy),
                new IntPoint(b.max.x * accuracy, b.max.y * accuracy),
                new IntPoint(b.min.x * accuracy, b.max.y * accuracy),
            }, PolyType.ptSubject, true);
            foreach (var source in sources)
            {
                if (source.polygon == null)
                    continue;
                // A union of each polygon alone gives it one orientation, so overlapping lights
                // cannot cancel each other out.
                var light = new Clipper();
                var lit = new List<List<IntPoint>>();
                light.AddPath(source.polygon, PolyType.ptSubject, true);
                light.Execute(ClipType.ctUnion, lit, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
                clipper.AddPaths(lit, PolyType.ptClip, true);
            }
            var solution = new List<List<IntPoint>>();
            clipper.Execute(ClipType.ctDifference, solution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

            shadow.pathCount = solution.Count;
            for (int i = 0; i < solution.Count; i++)
            {
                shadow.SetPath(i, solution[i].Select(p => (Vector2)shadow.transform.InverseTransformPoint(new Vector2(p.X, p.Y) / accuracy)).ToArray());
            }
        }
    }
}
