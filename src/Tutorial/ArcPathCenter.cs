/*
 * A single tutorial step shows one message, and because its condition is null the run continues at
 * once.
 */
using ShadowPlay;
using UnityEngine;

namespace ShadowPlay.Tutorial
{
    public class ArcPathCenter : Tutorial
    {
        protected override void OnStart(EventType eventType, Component sender = null, params object[] param)
        {
            ShowMessage("tut_arcPathCenter_1");
            conditions.Add(null);
        }
    }
}
