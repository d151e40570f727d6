/*
 * Pushes the rigidbody that enters its trigger along the pad's up direction with force 1000, only
 * while Ball.isInJumppad is false; this pad sets that flag and never clears it.
 */
using UnityEngine;

namespace ShadowPlay
{
    public class Jumppad : MonoBehaviour
    {
        private const float FORCE = 1000f;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (Ball.isInJumppad)
            {
                return;
            }

            Ball.isInJumppad = true;
            collision.attachedRigidbody.AddForce(transform.up.normalized * FORCE);
            SoundPlayer.PlaySFX(SFX.Jumppad);
        }
    }
}
