using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class Inertia : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // A single message with no wait.
            ShowMessage("tut_inertia_1");
            // 물체는 운동할 때 손님을 밀고, 점성을 이기면서 지나갑니다. 멈추고 있었던 손님은 지나간 물체의 운동량을 얻습니다.
            conditions.Add(null);
        }
    }
}
