/*
 * Ball keeps the ball's physics body, sprite, particles and highlight ring in static fields, so
 * whichever Ball ran Awake last is the one other code reaches. Awake registers game-event
 * listeners and a reset callback, caches components and lays out a unit ring on the child
 * LineRenderer. GameAwake freezes the body and records its start position. GameStart plays a
 * shrinking-ring focus effect, the pause and resume events switch simulation and tint, and the
 * reset callback returns the ball to the recorded position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ShadowPlay
{
    public class Ball : MonoBehaviour
    {
        public static Rigidbody2D rigid = null;

        public static float radius;
        public static SpriteRenderer sprite;
        public static ParticleSystem particle;

        /// <summary>
        /// This class only clears the flag, on any trigger exit and on reset.
        /// </summary>
        public static bool isInJumppad = false;

        private static LineRenderer highlight;

        /// <summary>
        /// Recorded at GameAwake and restored by OnReset.
        /// </summary>
        private static Vector3 firstPos;

        /// <summary>
        /// フォーカスの長さ
        /// </summary>
        public const float FOCUS_DURATION = 0.85f;

        /// <summary>
        /// リングの頂点数
        /// </summary>
        public const int LINE_VERT_COUNT = 30;
        
        private void Awake()
        {
            EventManager.AddListener(EventType.GameAwake, Init);
            EventManager.AddListener(EventType.GameStart, (e, s, p) => { StartCoroutine(Focus()); });
            EventManager.AddListener(EventType.PhysicsPause, OnPhysicsPause);
            EventManager.AddListener(EventType.PhysicsResume, OnPhysicsResume);
            EventManager.AddListener(EventType.GameEnd, OnGameEnd);
            EventManager.AddListener(EventType.GamePause, OnGamePause);
            EventManager.AddListener(EventType.GameResume, OnGameResume);

            GameManager.AddResetFunc(OnReset);

            rigid = GetComponent<Rigidbody2D>();
            radius = GetComponent<CircleCollider2D>().radius;
            sprite = GetComponent<SpriteRenderer>();
            particle = GetComponent<ParticleSystem>();
            highlight = GetComponentInChildren<LineRenderer>();

            highlight.positionCount = LINE_VERT_COUNT;
            for (int i = 0; i < LINE_VERT_COUNT; i++)
            {
                // Integer arithmetic is exact here because 30 divides 360, giving 12 degree steps
                // on a unit circle; localScale later sets the ring's size.
                float angle = i * 360 / LINE_VERT_COUNT;
                highlight.SetPosition(i, Quaternion.Euler(0, 0, angle) * Vector3.up);
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            //衝突音を鳴らす
            SoundPlayer.PlaySFX(SFX.BallBump);
        }

        /// <summary>
        /// ジャンプパッドから外れた時
        /// </summary>
        private void OnTriggerExit2D(Collider2D collision) => isInJumppad = false;


        private void Init(EventType eventType, Component sender = null, params object[] param)
        {
            // The body stays frozen until a PhysicsResume or GameResume event turns simulation
            // back on.
            rigid.simulated = false;
            rigid.velocity = Vector2.zero;
            rigid.angularVelocity = 0f;

            //初期位置を記録
            firstPos = transform.position;
        }

        /// <summary>
        /// フォーカス演出
        /// </summary>
        private IEnumerator Focus()
        {
            //段々拡大し、消える
            float startScale = 15;
            float scale = startScale;
            float startTime = Time.time;

            highlight.transform.localScale = new Vector3(startScale, startScale, startScale);
            highlight.gameObject.SetActive(true);

            // Scale falls linearly from 15 to 0 over FOCUS_DURATION, so the ring passes 0.2 at
            // about 0.84 seconds and is then hidden.
            while (0.2f < scale)
            {
                scale = Mathf.Lerp(startScale, 0.0f, (Time.time - startTime) / FOCUS_DURATION);

                highlight.transform.localScale = new Vector3(scale, scale, scale);
                yield return new WaitForEndOfFrame();
            }

            highlight.gameObject.SetActive(false);
        }

        private void OnPhysicsPause(EventType eventType, Component sender = null, params object[] param)
        {
            rigid.simulated = false;
            sprite.color = GameManager.colorWhenDisabled;
        }
        private void OnPhysicsResume(EventType eventType, Component sender = null, params object[] param)
        {
            rigid.simulated = true;
            sprite.color = GameManager.colorWhenEnabled;
        }
        private void OnGameEnd(EventType eventType, Component sender = null, params object[] param)
        {

        }
        private void OnGamePause(EventType eventType, Component sender = null, params object[] param)
        {
            rigid.simulated = false;
        }
        private void OnGameResume(EventType eventType, Component sender = null, params object[] param)
        {
            // Resuming the game only restarts physics if physics was not paused separately, so the
            // two kinds of pause can overlap.
            rigid.simulated = !GameManager.IsPhysicsPaused;
        }

        private void OnReset()
        {
            // Velocities are cleared so the ball starts still, but the simulated state is left as
            // it was.
            rigid.transform.position = firstPos;
            rigid.velocity = Vector3.zero;
            rigid.angularVelocity = 0.0f;

            sprite.enabled = true;
            isInJumppad = false;
        }
    }
}
