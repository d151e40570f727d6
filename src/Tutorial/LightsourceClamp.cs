using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class LightsourceClamp : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // A single message with no wait.
            ShowMessage("tut_lightsourceClamp_1");
            // 빛이 진행할 때 정의역과 치역이 중첩되면 끝부분이 부러진 것처럼 보이게 됩니다.
            conditions.Add(null);
        }
    }
}
