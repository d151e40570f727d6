using System.Collections.Generic;
using UnityEngine;

namespace ShadowPlay.Util
{
    // The texts of the current language, read from Languages/<language>, one "key=value" a line.
    public static class LanguageManager
    {
        public static Dictionary<string, string> strings { get; private set; } = Load("English");

        public static void SetLanguage(string language)
        {
            strings = Load(language);
        }

        private static Dictionary<string, string> Load(string language)
        {
            var texts = new Dictionary<string, string>();
            foreach (var line in Resources.Load<TextAsset>("Languages/" + language).text.Split('\n'))
            {
                // The first '=' splits key from text; lines without one are skipped.
                int i = line.IndexOf('=');
                if (0 < i)
                    texts[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            return texts;
        }
    }
}
