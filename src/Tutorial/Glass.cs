using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class Glass : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // A single message with no wait.
            ShowMessage("tut_glass_1");
            // 유리는 빛을 모두 통과시켜 벽처럼 작용하지 않습니다.
            conditions.Add(null);
        }
    }
}
