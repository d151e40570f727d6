using ShadowPlay;
using UnityEngine;
using UnityEngine.UI;

namespace ShadowPlay.Tutorial
{
    public class PhysicsPause : Tutorial
    {
        public Button physicsButtonPlay;
        public Button physicsButtonPause;

        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // Clicking either physics button sets proceed, which ends whatever wait is current,
            // the same as the matching space-bar condition.
            physicsButtonPlay.onClick.AddListener(() =>
            {
                proceed = true;
            });
            physicsButtonPause.onClick.AddListener(() =>
            {
                proceed = true;
            });
            ShowMessage("tut_physicsPause_1");
            // 스페이스바를 누르면 물리 엔진이 작동을 끕니다. 스페이스바를 뗐을 때 일어나는 변화에 주목해야 합니다.
            conditions.Add(() =>
            {
                return Input.GetKeyUp(KeyCode.Space);
            });
            // Null actions pad the list so each condition keeps the same index as its action;
            // TutorialCoroutine loops over the actions count.
            actions.Add(null);

            // Waits until space is no longer held, which stops a single press from also meeting
            // the next key-up wait.
            conditions.Add(() =>
            {
                return !Input.GetKey(KeyCode.Space);
            });
            actions.Add(null);

            conditions.Add(() =>
            {
                return Input.GetKeyUp(KeyCode.Space);
            });
            // This message's action lines up with the key-up condition added just before it, so
            // the message appears first and then space must be released.
            ShowMessage("tut_physicsPause_2");

            conditions.Add(null);
            // 스페이스바를 누른 상태라면 위치를 변경하기 힘든 그림자를 쉽게 위치 변경할 수 있습니다. 그림자 물체에 둥근 파란색 선이 보일 때만 사용 가능합니다.
        }

        protected override void Init(EventType eventType, Component sender = null, params object[] param)
        {
            // Both buttons are found by scene object name in Init, which runs on GameAwake, before
            // OnStart adds listeners on AfterGameAwake.
            physicsButtonPause = GameObject.Find("pause").GetComponent<Button>();
            physicsButtonPlay = GameObject.Find("play").GetComponent<Button>();
        }
    }
}
