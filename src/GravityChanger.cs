/*
 * Flips the vertical direction of 2D global gravity depending on whether this object's position
 * lies inside light: up when lit, down otherwise. The x component and magnitude are kept. The
 * check runs on GameStart, on LightChange and on game reset.
 */
using UnityEngine;

namespace ShadowPlay
{
    public class GravityChanger : MonoBehaviour
    {
        private Animator animator;

        private void Awake()
        {
            animator = GetComponent<Animator>();

            EventManager.AddListener(EventType.GameStart,   CheckInLight);
            EventManager.AddListener(EventType.LightChange, CheckInLight);

            GameManager.AddResetFunc(OnGameReset);
        }

        private void CheckInLight(EventType eventType, Component sender = null, params object[] param)
        {
            // World position is scaled by LightsourcesManager.accuracy into the integer space of
            // the ClipperLib light polygons.
            var point = new ClipperLib.IntPoint(transform.position.x * LightsourcesManager.accuracy, transform.position.y * LightsourcesManager.accuracy);
            var inLight = LightsourcesManager.IsPointInLight(point);

            animator.SetBool("isInLight", inLight);

            // With gravity (0, -9.81), a lit object gets (0, 9.81); the sound plays only when the
            // value actually changes.
            var gravity = new Vector2(Physics2D.gravity.x, (inLight ? 1 : -1) * Mathf.Abs(Physics2D.gravity.y));
            if (Physics2D.gravity != gravity)
            {
                SoundPlayer.PlaySFX(SFX.GravityChange);
            }
            Physics2D.gravity = gravity;
        }

        private void OnGameReset()
        {
            CheckInLight(EventType.LightChange, null);
        }
    }
}
