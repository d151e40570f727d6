/*
 * Opening tutorial. It pauses the game and shows the first message until a left click, then shows
 * the second and resumes play. It then waits for a Space release or a click on the pause button
 * before the final message.
 */
using ShadowPlay;
using UnityEngine;
using UnityEngine.UI;

namespace ShadowPlay.Tutorial
{
    public class Welcome : Tutorial
    {
        public Button physicsButton;

        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            actions.Add(PauseGame);
            conditions.Add(null);

            ShowMessage("tut_welcome_1");
            conditions.Add(Mouse0Click);

            ShowMessage("tut_welcome_2");
            conditions.Add(null);

            actions.Add(ResumeGame);
            conditions.Add(() =>
            {
                return Input.GetKeyUp(KeyCode.Space);
            });

            // Registered here because Init, which found the button, runs on GameAwake before
            // OnStart.
            physicsButton.onClick.AddListener(() =>
            {
                proceed = true;
            });
            ShowMessage("tut_welcome_3");

            conditions.Add(null);
        }

        protected override void Init(EventType eventType, Component sender = null, params object[] param)
        {
            physicsButton = GameObject.Find("pause").GetComponent<Button>();
        }
    }
}
