using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class SwitchTut : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // A single message with no wait.
            ShowMessage("tut_switch_1");
            // 스위치는 다른 그림자나 손님의 그림자가 닿아 있으면 [닿고 있는 동안 반사]라는 속성을 바꿉니다. 닿지 않는 그림자의 스위치는 눌리지 않습니다.
            conditions.Add(null);
        }
    }
}
