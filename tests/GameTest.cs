using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using ShadowPlay.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShadowPlay.Tests
{
    // Each test starts from a clear world, the game's and the sign-in stand-in's static state as at start-up,
    // the example's scenes and prefabs, and a fresh data folder; it ends with no exception from the scripts.
    public abstract class GameTest : IDisposable
    {
        static readonly List<(FieldInfo field, object value)> initial = new List<(FieldInfo, object)>();
        protected int gameStarts;

        static GameTest()
        {
            foreach (var type in new[] { typeof(GameManager), typeof(GooglePlayGames.PlayGamesPlatform) }.SelectMany(t => t.Assembly.GetTypes()))
            {
                if (type.ContainsGenericParameters) continue;
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly) initial.Add((f, f.GetValue(null)));
            }
        }

        protected GameTest()
        {
            Host.Reset();
            foreach (var (field, value) in initial)
                field.SetValue(null, value is Array a ? a.Clone() : value is ICollection ? Activator.CreateInstance(value.GetType(), value) : value);
            Host.dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shadowplay-test-" + Guid.NewGuid());
            Scenes.Register();
        }

        public void Dispose()
        {
            var errors = Host.exceptions.ToList();
            Host.Reset();
            if (Directory.Exists(Host.dataPath)) Directory.Delete(Host.dataPath, true);
            Assert.Empty(errors);
        }

        protected void OnEvent(EventType eventType, Component sender = null, params object[] param) => gameStarts++;

        // Loads the title, then clicks the theme's button and the stage's button as a player would, and runs
        // until the stage has started (revealed, input enabled).
        protected void StartStage(int theme = 0, int stage = 0)
        {
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            ThemeButton(theme).onClick.Invoke();
            StageButtons(theme)[stage].onClick.Invoke();
            Assert.True(Host.RunUntil(() => GameObject.FindWithTag("ball") != null, 3));
            EventManager.AddListener(EventType.GameStart, OnEvent);
            Assert.True(Host.RunUntil(() => gameStarts > 0, 5));
        }

        protected static Button ThemeButton(int theme) => GameObject.Find("content").transform.GetChild(theme).GetComponent<Button>();
        // The stage buttons, unlocked and locked, of a theme's window, whether shown or not.
        protected static Button[] StageButtons(int theme) =>
            GameObject.Find("themeSelect").GetComponentsInChildren<GridLayoutGroup>(true)[theme].GetComponentsInChildren<Button>(true);

        // Drags the light source toward the world point (x, y), one drag message a frame, until done or for the
        // given frames.
        protected static void Drag(float x, Func<bool> done = null, int frames = 100, float y = 1)
        {
            var source = GameObject.Find("source");
            Host.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y));
            Host.Step();
            for (int i = 0; i < frames && !(done?.Invoke() ?? false); i++)
            {
                source.SendMessage("OnMouseDrag");
                Host.Step();
            }
            source.SendMessage("OnMouseUp");
        }

        protected const string SAVE = "clearedstate.bin";
        protected static byte[] Bytes(int[] state)
        {
            if (state == null) return null;
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, state.ToList());
            return stream.ToArray();
        }
        protected static int[] Read(byte[] data) => ((List<int>)new BinaryFormatter().Deserialize(new MemoryStream(data))).ToArray();
        protected static int[] SaveFile()
        {
            var path = Application.persistentDataPath + "/" + SAVE;
            return File.Exists(path) ? Read(File.ReadAllBytes(path)) : null;
        }
        // The cloud copy of the save, as the signed-in stand-in keeps it.
        protected static int[] Cloud()
        {
            int[] state = null;
            var games = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
            games.OpenWithManualConflictResolution(SAVE, GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, true, null, (s, m) => games.ReadBinaryData(m, (t, d) => state = Read(d)));
            return state;
        }

        // A key held for one frame, then released for one.
        protected static void Press(KeyCode key)
        {
            Host.SetKey(key, true);
            Host.Step();
            Host.SetKey(key, false);
            Host.Step();
        }
    }
}
