using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class JumppadTut : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // A single message with no wait.
            ShowMessage("tut_jumppad_1");
            // 도약판은 물체가 닿으면 가속도를 물체의 진행방향에 맞게 변화시킵니다.
            conditions.Add(null);
        }
    }
}
