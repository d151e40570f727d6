/*
 * Base class for tutorial steps. A subclass fills the index-aligned actions and conditions lists
 * in OnStart, and on GameStart a coroutine runs each action and then waits until its condition
 * holds or proceed is set. ShowMessage only queues a localized text change with its animation as a
 * step; it does not show the text at once. The text area, the managers and the last key are
 * static, so every tutorial instance shares them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ShadowPlay.Tutorial
{
    public class Tutorial : MonoBehaviour
    {
        protected static GameManager gameManager;
        protected static GameUIManager uiManager;
        protected static Text textArea;

        /// <summary>
        /// Because this is shared by all instances, a language change re-renders the last message
        /// that any tutorial showed.
        /// </summary>
        protected static string lastKey;
        /// <summary>
        /// Lets a UI handler end the current wait early; it is cleared after every step so it never
        /// carries into the next one.
        /// </summary>
        protected bool proceed = false;

        private Animation anim;

        protected delegate void Action();
        protected List<Action> actions = new List<Action>();

        protected delegate bool Condition();
        /// <summary>
        /// Needs an entry at the same index as each action; a null entry means that step does not
        /// wait.
        /// </summary>
        protected List<Condition> conditions = new List<Condition>();

        protected void Awake()
        {
            EventManager.AddListener(EventType.GameAwake, Init);
            EventManager.AddListener(EventType.AfterGameAwake, OnStart);
            EventManager.AddListener(EventType.GameStart, StartTutorial);
            EventManager.AddListener(EventType.LanguageChange, OnLanguageChange);
            gameManager = GameObject.FindWithTag("manager").GetComponent<GameManager>();
            uiManager = GameObject.FindWithTag("ui").GetComponent<GameUIManager>();
            textArea = GameObject.FindWithTag("infoText").GetComponent<Text>();
            anim = textArea.GetComponent<Animation>();
        }

        protected virtual void Init(EventType eventType, Component sender = null, params object[] param)
        {
        }

        protected virtual void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
        }

        protected void ShowMessage(string key)
        {
            actions.Add(() =>
           {
               // The key is resolved when the step runs, not when ShowMessage is called, and a
               // null key clears the text.
               textArea.text = (key == null) ? string.Empty : Util.LanguageManager.strings[key];
               anim.Play();
               lastKey = key;
           });
        }

        protected void PauseGame()
        {
            EventManager.PostNotification(EventType.GamePause);
            CameraMovement.moveable = false;
            LightsourcesManager.isLightsourceMoveable = false;
        }

        protected void ResumeGame()
        {
            EventManager.PostNotification(EventType.GameResume);
            CameraMovement.moveable = true;
            // The light source becomes movable only while physics is paused.
            LightsourcesManager.isLightsourceMoveable = GameManager.IsPhysicsPaused;
        }

        protected bool Mouse0Click()
        {
            // True only in the frame in which the button is released.
            return Input.GetKeyUp(KeyCode.Mouse0);
        }

        protected void StartTutorial(EventType eventType, Component sender = null, params object[] param)
        {
            StartCoroutine(TutorialCoroutine());
        }

        private IEnumerator TutorialCoroutine()
        {
            // Steps are counted by actions, so conditions must hold at least as many entries.
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i] != null)
                {
                    actions[i]();
                }
                if (conditions[i] != null)
                {
                    // The loop index does not advance during the wait, so the lambda reads the
                    // current step's condition.
                    yield return new WaitUntil(() => conditions[i]() || proceed);
                }
                proceed = false;
            }
        }

        private void OnLanguageChange(EventType eventType, Component sender = null, params object[] param)
        {
            if(lastKey != null && lastKey != string.Empty)
            {
                textArea.text = Util.LanguageManager.strings[lastKey];
            }
        }
    }
}
