using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class SpeedBump : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // A single message with no wait.
            ShowMessage("tut_speedBump_1");
            // 감속지대는 그 위에서 손님이 일정 방향으로는 천천히 멈추게 합니다.
            conditions.Add(null);
        }
    }
}
