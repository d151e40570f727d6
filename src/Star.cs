/*
 * A collectible star. When an object tagged "ball" enters its trigger, it hides, plays its
 * particle and sound, and decrements a counter shared by all stars, deactivating once the particle
 * duration has passed. Components are cached on the GameAwake event, and ResetSelf, registered
 * with GameManager, restores the star.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ShadowPlay
{
    [RequireComponent(typeof(CircleCollider2D))]
    public class Star : MonoBehaviour
    {
        /// <summary>
        /// Shared by every Star; DecreaseStarCnt posts GameEnd once it reaches zero or below.
        /// </summary>
        public static int remainingStarCnt = 0;

        ParticleSystem particle;
        SpriteRenderer sprite;
        new Collider2D collider;

        void Awake()
        {
            EventManager.AddListener(EventType.GameAwake, Init);
            GameManager.AddResetFunc(this.ResetSelf);
        }
        void Init(EventType eventType, Component sender = null, params object[] param)
        {
            particle = GetComponentInChildren<ParticleSystem>();
            sprite = GetComponentInChildren<SpriteRenderer>();
            collider = GetComponent<CircleCollider2D>();
        }

        public void ResetSelf()
        {
            particle.Stop();
            particle.Clear();
            StopAllCoroutines();
            collider.enabled = true;
            sprite.enabled = true;
            gameObject.SetActive(true);
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("ball"))
            {
                DecreaseStarCnt();
                sprite.enabled = false;
                // The collider is disabled at once so the same star cannot be counted again while
                // its particle plays.
                collider.enabled = false;
                particle.Play();
                SoundPlayer.PlaySFX(SFX.StarGet);
                // Deactivation waits for the particle's main duration so the effect can finish.
                StartCoroutine(DisableSelf(particle.main.duration));
            }
        }
        IEnumerator DisableSelf(float after)
        {
            yield return new WaitForSeconds(after);
            gameObject.SetActive(false);
        }

        public void DecreaseStarCnt()
        {
            remainingStarCnt--;
            // Uses <= 0, so every further decrement below zero posts GameEnd again, with 1 as its
            // parameter.
            if (remainingStarCnt <= 0)
            {
                EventManager.PostNotification(EventType.GameEnd, this, 1);
            }
        }

    }
}
