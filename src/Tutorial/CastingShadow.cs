using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class CastingShadow : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // Shows a single message and moves on straight away.
            ShowMessage("tut_castingShadow_1");
            // 물체가 둥근 파란색이 아닌 각진 파란색으로 보이는 이유는 빛이 내리 쬐고 (물체의) 그림자가 생기기 때문입니다.
            conditions.Add(null);
        }
    }
}
