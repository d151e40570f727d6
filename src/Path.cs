using UnityEngine;

namespace ShadowPlay
{
    // A drawn path that light sources are moved along.
    public abstract class Path : MonoBehaviour
    {
        // The time one MoveTo call advances: one fixed step.
        public const float CONST_DELTATIME = 0.02f;

        public float LineWidth = 0.1f;

        public abstract Vector3 GetClosestPoint(Vector3 position);
        public abstract void DrawLine();
        // Puts obj on the path at the point closest to pos.
        public abstract void Move(Transform obj, Vector3 pos);
        // Moves obj toward the point closest to pos by one step at speed.
        public abstract void MoveTo(Transform obj, Vector3 pos, float speed);
    }
}
