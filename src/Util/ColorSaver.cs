using UnityEngine;

namespace ShadowPlay.Util
{
    // The colours of lights and of their switches, chosen by colorId.
    public static class ColorSaver
    {
        // Translucent, as the light mesh is drawn over the stage.
        private static readonly Color[] colors =
        {
            new Color(1f, 0.9f, 0.5f, 0.5f),
            new Color(0.5f, 0.85f, 1f, 0.5f),
            new Color(1f, 0.6f, 0.8f, 0.5f),
            new Color(0.6f, 1f, 0.6f, 0.5f),
            new Color(1f, 0.7f, 0.4f, 0.5f),
            new Color(0.8f, 0.6f, 1f, 0.5f),
        };

        // Ids past the palette wrap around.
        public static Color GetColor(int colorId)
        {
            return colors[Mathf.Abs(colorId) % colors.Length];
        }
    }
}
