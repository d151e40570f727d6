// Starts the example: registers the host's scenes and prefabs, loads the title and runs the player loop for a few
// seconds of game time (the first argument, 5 by default) or until the game quits.
using System.Globalization;
using UnityEngine;

namespace ShadowPlay.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Scenes.Register();
            Host.LoadScene(Scenes.TITLE);
            Host.RunSeconds(args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f);
        }
    }
}
