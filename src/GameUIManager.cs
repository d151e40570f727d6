/*
 * Drives the in-game HUD: it listens to EventManager events to refresh the stage name, the two
 * pause-count gauges and the pause menu, and exposes public handlers for UI buttons. Awake finds
 * the object tagged "manager", then registers its listeners and a reset callback with GameManager.
 * GameAwake loads the gauge sprite and sets the stage buttons, then calls Reset to refill the
 * gauges. Physics pause and resume events start ReduceCnt coroutines that drain one gauge by one
 * step. RevealStage and HideStage animate a full-screen wipe and raise isSpriteMoving while they
 * run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ShadowPlay
{
    public class GameUIManager : MonoBehaviour
    {
        private GameManager manager;

        /// <summary>
        /// True only while the timed loop of RevealStage or HideStage is running, so other code can
        /// poll it to wait for the wipe to finish.
        /// </summary>
        [HideInInspector]
        public bool isSpriteMoving = false;

        public Image stageChangeSprite;
        public Image cntWhite;
        public Image cntGray;
        public Image pausePhysics;
        public Image playPhysics;
        public Image option;
        public Canvas pauseUI;
        public Button nextStage;
        public Button prevStage;
        public Text stageName;
        public Text TutorialTextArea;
        public float spriteDuration = 0.5f;
        public float cntReduceDuration = 0.2f;

        private void Awake()
        {
            GameObject managerGO = GameObject.FindWithTag("manager");
            // With no object tagged "manager", nothing below runs: no listener or reset callback
            // is registered and this component stays inert.
            if (managerGO == null)
            {
                return;
            }

            manager = managerGO.GetComponent<GameManager>();

            EventManager.AddListener(EventType.GameAwake,     OnAwake);
            EventManager.AddListener(EventType.PhysicsPause,  OnPhysicsPaused);
            EventManager.AddListener(EventType.PhysicsResume, OnPhysicsResumed);

            // A language change only refreshes the stage name text.
            EventManager.AddListener(EventType.LanguageChange, delegate (EventType eventType, Component sender, object[] param)
            {
              stageName.text = StageSelector.GetCurrentStageName();
            });

            GameManager.AddResetFunc(Reset);

            // Needs an OptionManager on the same GameObject; the option image's GameObject is
            // handed to it as the cancel button.
            GetComponent<OptionManager>().SetCancelButton(option.gameObject);
        }

        private void OnAwake(EventType eventType, Component sender = null, params object[] param)
        {
            // Both gauges share one sprite chosen by manager.pauseCnt, so a count of 3 loads
            // "UI/UI_cnt_3"; they differ only in fill amount.
            cntGray.sprite = cntWhite.sprite = Resources.Load<Sprite>(string.Format("UI/UI_cnt_{0}", manager.pauseCnt));
            stageName.text = StageSelector.GetCurrentStageName();

            TutorialTextArea.text = string.Empty;
            // Each stage button is enabled only when a stage is available in its direction, +1 for
            // next and -1 for previous.
            nextStage.interactable = StageSelector.IsNextStageAvailable(1);
            prevStage.interactable = StageSelector.IsNextStageAvailable(-1);

            Reset();
        }

        public void OnPhysicsButtonClicked()
        {
            GameManager.OnPhysicsButtonClicked();
        }

        public void OnOptionClicked()
        {
            EventManager.PostNotification(EventType.GamePause, null);
            CameraMovement.moveable = false;
            LightsourcesManager.isLightsourceMoveable = false;
            option.enabled = false;
            pauseUI.enabled = true;
        }

        public void OnOptionCloseClicked()
        {
            EventManager.PostNotification(EventType.GameResume, null);
            CameraMovement.moveable = true;
            // Light sources become movable again only while physics is paused.
            LightsourcesManager.isLightsourceMoveable = GameManager.IsPhysicsPaused;
            option.enabled = true;
            pauseUI.enabled = false;
        }

        public void OnLoadOtherStageClicked(int dir)
        {
            pauseUI.enabled = false;
            // When no stage exists in direction dir, 0 is posted instead, the same payload
            // OnExitStageClicked sends.
            EventManager.PostNotification(EventType.GameEnd, this, StageSelector.IsNextStageExists(dir) ? dir : 0);
        }

        public void OnExitStageClicked()
        {
            pauseUI.enabled = false;
            EventManager.PostNotification(EventType.GameEnd, this, 0);
        }

        public void OnResetStageClicked()
        {
            pauseUI.enabled = false;
            StartCoroutine(GameManager.ResetGame());
        }

        public IEnumerator RevealStage()
        {
            SoundPlayer.PlaySFX(SFX.StageIn);
            stageChangeSprite.gameObject.SetActive(true);
            // The image empties from full to 0 with its fill anchored on the left; HideStage
            // anchors on the right and fills from 0 to full.
            stageChangeSprite.fillOrigin = (int)Image.OriginHorizontal.Left;
            isSpriteMoving = true;

            var start = Time.time;
            // The loop runs while elapsed time is at most spriteDuration; the last frame can
            // overshoot slightly, and Lerp clamps its factor to 1.
            while (start + spriteDuration >= Time.time)
            {
                stageChangeSprite.fillAmount = Mathf.Lerp(1f, 0f, (Time.time - start) / spriteDuration);
                yield return new WaitForEndOfFrame();
            }
            // Setting the end value after the loop ensures the exact final state whatever frame
            // timing was.
            stageChangeSprite.fillAmount = 0f;
            isSpriteMoving = false;
            // Only the reveal hides the wipe image; HideStage leaves it active and fully filled,
            // covering the screen.
            stageChangeSprite.gameObject.SetActive(false);
        }

        public IEnumerator HideStage()
        {
            SoundPlayer.PlaySFX(SFX.StageOut);
            stageChangeSprite.gameObject.SetActive(true);
            stageChangeSprite.fillOrigin = (int)Image.OriginHorizontal.Right;
            isSpriteMoving = true;

            var start = Time.time;
            while (start + spriteDuration >= Time.time)
            {
                stageChangeSprite.fillAmount = Mathf.Lerp(0f, 1f, (Time.time - start) / spriteDuration);
                yield return new WaitForEndOfFrame();
            }
            stageChangeSprite.fillAmount = 1f;
            isSpriteMoving = false;
        }

        public IEnumerator ReduceCnt(int index, int cntTo, int cntMax)
        {
            // Index 0 drains the white gauge and shows the pause icon; any other index drains the
            // gray gauge and shows the play icon.
            var target = index == 0 ? cntWhite : cntGray;
            pausePhysics.enabled = index == 0;
            playPhysics.enabled  = index != 0;

            // The gauge drops one step, from (cntTo+1)/cntMax to cntTo/cntMax; with cntTo 2 and
            // cntMax 4 it animates from 0.75 to 0.5.
            var start = target.fillAmount = (float)(cntTo + 1) / cntMax;
            var end   = (float)cntTo / cntMax;

            var startTime = Time.time;
            while (startTime + cntReduceDuration >= Time.time)
            {
                target.fillAmount = Mathf.Lerp(start, end, (Time.time - startTime) / cntReduceDuration);
                yield return new WaitForEndOfFrame();
            }
            target.fillAmount = end;
        }

        /// <summary>
        /// Registered with GameManager and also called from OnAwake; it refills both gauges and
        /// closes the pause menu.
        /// </summary>
        private void Reset()
        {
            cntWhite.fillAmount = cntGray.fillAmount = 1f;
            pauseUI.enabled = false;
            option.enabled = true;
        }

        private void OnPhysicsPaused(EventType eventType, Component sender = null, params object[] param)
        {
            // param must hold the current count and then the maximum, both boxed ints. Pausing
            // drains the white gauge from cnt/max to (cnt-1)/max.
            var cnt = (int)param[0];
            var max = (int)param[1];
            StartCoroutine(ReduceCnt(0, cnt - 1, max));
        }

        private void OnPhysicsResumed(EventType eventType, Component sender = null, params object[] param)
        {
            var cnt = (int)param[0];
            var max = (int)param[1];
            // Resuming drains the gray gauge from (cnt+1)/max to cnt/max.
            StartCoroutine(ReduceCnt(1, cnt, max));
        }
    }
}
