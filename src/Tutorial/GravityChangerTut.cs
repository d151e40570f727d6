using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class GravityChangerTut : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // A single message with no wait.
            ShowMessage("tut_gravityChanger_1");
            // 중력 변경 장치는 물체가 닿으면 그 물체의 중력을 변화시킵니다.
            conditions.Add(null);
        }
    }
}
