/*
 * Runs the title screen. On load it plays a wipe that uncovers the screen, caches and hides the
 * menu buttons, and posts GameAwake and then AfterGameAwake. Update drives a small state machine:
 * a mouse release in the title state starts InBetween, which slides the title collider toward its
 * end point while the title text follows at a fixed offset and the button labels fade in. Only
 * after that does the state become select, and the between state ignores input while the move
 * runs. LoadGame covers the screen with the reverse wipe, stores the requested name on GameManager
 * and loads the shared Stage scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ShadowPlay
{
    public class TitleBehaviour : MonoBehaviour
    {
        public Transform titleCollider;
        public Transform titleText;
        /// <summary>
        /// The world positions of these two are read once in Start; titleEnd is the destination
        /// when opening the menu, and titleStart when returning to the title.
        /// </summary>
        public Transform titleEndTransform;
        public Transform titleStartTransform;

        /// <summary>
        /// Length in seconds of both the reveal and the hide wipe, and also the delay LoadGame
        /// waits before loading.
        /// </summary>
        public float spriteDuration = 0.5f;
        /// <summary>
        /// Acts as the inverse of the transition time: InBetween covers the whole distance and the
        /// whole alpha range in about 1/speed seconds, which is roughly 0.67 s at 1.5.
        /// </summary>
        public float speed = 1.5f;

        public Image stageChangeSprite;

        public Button[] buttons;
        public GameObject options;
        public GameObject credit;

        private enum UIState
        {
            title,
            between,
            select,
        }
        /// <summary>
        /// between is held only while InBetween runs, so Update routes no input until the move
        /// finishes.
        /// </summary>
        private UIState uiState = UIState.title;

        private Vector3 titleEnd;
        private Vector3 titleStart;
        private Vector3 titleOffset;

        private Text[] buttonTexts;

        private Text creditText;

        private Lightsource source;

        /// <summary>
        /// Every stage is played in this one scene; which stage to show is passed through
        /// GameManager.sceneNameToLoad.
        /// </summary>
        private const string STAGE_SCENE_NAME = "Stage";

        private void Awake()
        {

            EventManager.AddListener(EventType.LanguageChange, OnLanguageChanged);

            creditText = credit.GetComponentInChildren<Text>();
            creditText.text = Util.LanguageManager.strings["credit"];

            // initialize for title phase
            titleOffset = titleText.position - titleCollider.position;
            // Set in Awake so the flag is already raised before any Start method in the loaded
            // scene runs.
            LightsourcesManager.doNotGenerateColliders = true;
        }

        private void Start()
        {
            StartCoroutine(RevealStage());

            // Each label is cached so InBetween can recolor it every frame without a lookup; the
            // buttons stay hidden until the menu opens.
            buttonTexts = new Text[buttons.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                buttonTexts[i] = buttons[i].GetComponentInChildren<Text>();
                buttons[i].gameObject.SetActive(false);
            }

            titleEnd = titleEndTransform.position;
            titleStart = titleStartTransform.position;

            source = GameObject.FindWithTag("lightsource").GetComponentInChildren<Lightsource>();

            // Posted in this order, GameAwake first; Tutorial registers Init on the first event
            // and OnStart on the second.
            EventManager.PostNotification(EventType.GameAwake);
            EventManager.PostNotification(EventType.AfterGameAwake);
        }

        private void Update()
        {
            // state machine for title scene button control
            switch (uiState)
            {
                case UIState.title:
                    ControlInTitle();
                    break;
                case UIState.select:
                    ControlInSelect();
                    break;
                default:
                    break;
            }
        }

        // triggered when the exit button in title selection clicked
        public void OnExitClicked()
        {
            Application.Quit();
        }

        // triggered when the specific stage should be loaded
        public IEnumerator LoadGame(string sceneName)
        {
            // The wipe runs alongside this coroutine; waiting spriteDuration lets it cover the
            // screen before the scene switch starts.
            StartCoroutine(HideStage());

            yield return new WaitForSeconds(spriteDuration);

            // The requested name is only stored here for the Stage scene to read; the scene
            // actually loaded is always Stage.
            GameManager.sceneNameToLoad = sceneName;
            SceneManager.LoadSceneAsync(STAGE_SCENE_NAME);
        }

        // control the title UI when on the title state
        private void ControlInTitle()
        {
            if (Input.GetMouseButtonUp(0))
            {
                // Reacts to the release of the left button, and only in the title state, because
                // Update calls this method only then.
                StartCoroutine(InBetween(UIState.select));
            }
        }

        // linear animation from one state to another state
        private IEnumerator InBetween(UIState to)
        {
            uiState = UIState.between;

            // sign is +1 toward the menu and -1 back to the title; it sets the direction of the
            // alpha change and of the overshoot test below.
            int sign = to == UIState.select ? 1 : -1;

            Vector3 titleDest = to == UIState.select ? titleEnd : titleStart;

            Color c = Color.white;
            c.a = to == UIState.select ? 0 : 1;

            // Velocity scales with the gap at the start, so the trip lasts 1/speed seconds
            // whatever the distance: a 3-unit gap at speed 1.5 moves at 4.5 units per second and
            // ends after about 0.67 s.
            Vector3 velocity = (titleDest - titleCollider.position) * speed;

            // Buttons appear before the fade-in and are hidden only after the fade-out ends, so
            // they stay visible for the whole fade.
            if(to == UIState.select)
            {
                for(int i = 0;i<buttons.Length;i++)
                {
                    buttons[i].gameObject.SetActive(true);
                }
            }

            // animation loop until it is reached to the destination
            while ((titleDest - titleCollider.position).sqrMagnitude > float.Epsilon)
            {
                titleCollider.position += velocity * Time.deltaTime;
                // Overshoot is tested on y alone: once the collider passes the destination height
                // in the travel direction, it snaps to the destination, which makes the loop
                // distance exactly zero.
                if (titleCollider.position.y * sign > titleDest.y * sign)
                {
                    titleCollider.position = titleDest;
                }

                titleText.position = titleCollider.position + titleOffset;

                // Alpha changes by speed per second, from 0 toward 1 when opening and from 1
                // toward 0 when closing, so it ends in about the same time as the move.
                c.a += sign * speed * Time.deltaTime;
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttonTexts[i].color = c;
                }

                source.MakeMeshNonCheck();
                yield return new WaitForEndOfFrame();
            }
            if (to == UIState.title)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i].gameObject.SetActive(false);
                }
            }

            uiState = to;

            yield return null;
        }

        // simple animation for stage reveal
        private IEnumerator RevealStage()
        {
            stageChangeSprite.gameObject.SetActive(true);

            // With the origin on the left, lowering fillAmount from 1 to 0 shrinks the band toward
            // the left edge; with spriteDuration 0.5, the sprite is half filled at 0.25 s.
            stageChangeSprite.fillOrigin = (int)Image.OriginHorizontal.Left;
            float start = Time.time;

            SoundPlayer.PlaySFX(SFX.StageIn);

            while (start + spriteDuration >= Time.time)
            {
                stageChangeSprite.fillAmount = Mathf.Lerp(1, 0, (Time.time - start)/spriteDuration);
                yield return new WaitForEndOfFrame();
            }

            // The loop stops on time, so its last value can stay slightly above 0; this line
            // forces the fully uncovered state before the sprite is hidden.
            stageChangeSprite.fillAmount = 0;
            stageChangeSprite.gameObject.SetActive(false);
        }

        // simple animation for stage hide
        private IEnumerator HideStage()
        {
            stageChangeSprite.gameObject.SetActive(true);

            // Mirrors RevealStage from the right edge, but leaves the sprite active and fully
            // filled so the screen stays covered until the new scene replaces it.
            stageChangeSprite.fillOrigin = (int)Image.OriginHorizontal.Right;
            float start = Time.time;

            SoundPlayer.PlaySFX(SFX.StageOut);

            while (start + spriteDuration >= Time.time)
            {
                stageChangeSprite.fillAmount = Mathf.Lerp(0, 1, (Time.time - start) / spriteDuration);
                yield return new WaitForEndOfFrame();
            }

            stageChangeSprite.fillAmount = 1;
        }

        // control the title UI when on the select state
        private void ControlInSelect()
        {
        }

        // event function for language changed
        private void OnLanguageChanged(EventType eventType, Component sender = null, params object[] param)
        {
            creditText.text = Util.LanguageManager.strings["credit"];
        }
    }
}
