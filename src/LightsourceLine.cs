/*
 * Draws an open arc around the collider of a cone-limited light source covering the angles outside
 * its cone. The arc is laid out once on GameAwake, and sources without limitAngle get no arc.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ShadowPlay
{
    [RequireComponent(typeof(LineRenderer))]
    public class LightsourceLine : MonoBehaviour
    {
        private LineRenderer line;
        private float radius;
        private float angle;

        private void Awake()
        {
            EventManager.AddListener(EventType.GameAwake, OnStart);
        }

        private void OnStart (EventType eventType, Component sender = null, params object[] param)
        {
            var parent = GetComponentInParent<Lightsource>();
            if (!parent.limitAngle)
            {
                return;
            }

            line   = GetComponent<LineRenderer>();
            radius = GetComponentInParent<CircleCollider2D>().radius;
            angle  = parent.angle;
            // Segment count grows as the cone narrows: angle 45 gives 135/5 + 4 = 31 segments, so
            // 32 points.
            var idx = (int)(180f - angle) / 5 + 4;
            
            line.positionCount = idx + 1;

            for (int i = 0; i <= idx; i++)
            {
                // The arc starts at one cone edge, angle-90 degrees, and sweeps 360-2*angle
                // counterclockwise to the other; for angle 45 it runs from -45 to 225 degrees.
                var deg    = (angle - 90f + (360f - 2 * angle) * ((float)i / idx)) * Mathf.Deg2Rad;
                var point  = new Vector3(Mathf.Cos(deg), Mathf.Sin(deg)) * radius;
                
                line.SetPosition(i, point);
            }

            line.numCapVertices = 5;
            line.loop = false;
        }
    }
}
