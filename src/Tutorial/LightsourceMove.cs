using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class LightsourceMove : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            // A single message with no wait.
            ShowMessage("tut_lightsourceMove_1");
            // 오른쪽 하늘색 수정구 접점을 마우스로 드래그하면 빛의 방향을 회전시킬 수 있습니다.
            conditions.Add(null);
        }
    }
}
