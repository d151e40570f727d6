using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class CameraMove : Tutorial
    {
        public Camera[] cams;

        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            ShowMessage("tut_cameraMove_1");
            // TAB키를 누르면 카메라가 화면에 많은 정보를 보여줄 수 있도록 거리를 조정합니다.
            conditions.Add(null);

            // This zoom runs in the same step as the message, since a step's action is run before
            // its condition.
            actions.Add(() =>
            {
                foreach(Camera cam in cams)
                {
                    // Shrinks the orthographic size by a third, which zooms every camera in.
                    cam.orthographicSize *= 0.666f;
                }
            });

            conditions.Add(null);
        }

        protected override void Init(EventType eventType, Component sender = null, params object[] param)
        {
            cams = GameObject.FindWithTag("cameras").GetComponentsInChildren<Camera>();
        }
    }
}
