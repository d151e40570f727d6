using UnityEngine;

namespace ShadowPlay.Util
{
    // Builds stages inside the Stage scene from the prefabs "Stages/<sceneName>".
    public static class StageSaver
    {
        private static GameObject stage;

        public static void LoadScene(string sceneName)
        {
            // The previous stage goes at once, so it hears no more events.
            if (stage != null)
                Object.DestroyImmediate(stage);
            stage = Object.Instantiate(Resources.Load<GameObject>("Stages/" + sceneName));
        }
    }
}
