/*
 * Drives the title scene through the Host harness inherited from GameTest. The tests cover the
 * opening wipe, the title animation and quit button, the stage selector's scrolling and theme
 * windows, language switching, the order of played sounds and resetting cleared progress. The
 * small static helpers look objects up by tag or name on each call, so they read whatever scene is
 * current after a load. Each test starts by loading the title or a stage, then steps the host by
 * frames or seconds before checking state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ShadowPlay.Example;
using ShadowPlay.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace ShadowPlay.Tests
{
    public class TitleTests : GameTest
    {
        /// <summary>
        /// Looks the component up again on each call, so it follows the manager of the currently
        /// loaded scene.
        /// </summary>
        static T Manager<T>() where T : Component => GameObject.FindWithTag("manager").GetComponent<T>();
        // A theme window's stage buttons: the label of an unlocked one, "x" for a locked one.
        static string Labels(int theme) => string.Join(",", StageButtons(theme).Select(b => b.interactable ? b.GetComponentInChildren<Text>(true).text : "x"));
        /// <summary>
        /// Includes inactive Text objects, so texts in hidden windows count too.
        /// </summary>
        static List<string> Texts() => GameObject.FindWithTag("ui").GetComponentsInChildren<Text>(true).Select(t => t.text).ToList();
        /// <summary>
        /// Invokes the button's listeners directly, with no pointer event.
        /// </summary>
        static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();
        /// <summary>
        /// Advances one frame so the scene sees the button change.
        /// </summary>
        static void Mouse(bool held)
        {
            Host.SetKey(KeyCode.Mouse0, held);
            Host.Step();
        }

        [Fact]
        public void TitleWipesInMovesOnClickAndExits()
        {
            Host.LoadScene(Scenes.TITLE);
            var title = Manager<TitleBehaviour>();
            // Five frames in, the wipe should be partway, with its fill between 0.1 and 0.9.
            Host.Step(5);
            Assert.InRange(title.stageChangeSprite.fillAmount, 0.1f, 0.9f);
            // After another 0.6 seconds the wipe is hidden and no menu button is shown yet.
            Host.RunSeconds(0.6f);
            Assert.False(title.stageChangeSprite.gameObject.activeSelf);
            Assert.All(title.buttons, b => Assert.False(b.gameObject.activeSelf));
            var light = GameObject.FindWithTag("lightsource").GetComponent<MeshFilter>();
            // A snapshot of the light mesh's vertices, used to detect that the light is rebuilt
            // while the title moves.
            var mesh = light.mesh.vertices;
            // A press then release starts the title's move.
            Mouse(true);
            Mouse(false);
            Host.Step(10);
            Assert.InRange(title.titleCollider.position.y, 0.5f, 2.5f);
            // The first argument is read before the assignment runs, so this compares the old
            // snapshot with a fresh one and keeps the fresh one for the check a second later.
            Assert.NotEqual(mesh, mesh = light.mesh.vertices);
            Host.RunSeconds(1);
            // After a second the title collider sits exactly at the end transform.
            Assert.Equal(title.titleEndTransform.position, title.titleCollider.position);
            Assert.NotEqual(mesh, light.mesh.vertices);
            // Every menu button is shown with fully opaque text.
            Assert.All(title.buttons, b => Assert.True(b.gameObject.activeSelf && b.GetComponentInChildren<Text>().color.a >= 1));
            // The fourth button is expected to ask the host to quit.
            title.buttons[3].onClick.Invoke();
            Assert.True(Host.quitRequested);
        }

        [Fact]
        public void StageSelectListsScrollsOpensAndLoads()
        {
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            var selector = Manager<StageSelector>();
            // Five theme entries exist; theme 0 has three unlocked stages and theme 3 has two,
            // with the last stage locked in each.
            Assert.Equal(5, GameObject.Find("content").transform.childCount);
            Assert.Equal("T1,T2,T3,x", Labels(0));
            Assert.Equal("T1,T2,x", Labels(3));

            // Five themes give scroll stops at 0, 0.25, 0.5, 0.75 and 1; each arrow click moves
            // one stop, and about two seconds per stop lets the move settle.
            var scroll = selector.scrollRect;
            // At the first stop there is no left arrow.
            Assert.False(selector.leftButton.gameObject.activeSelf);
            selector.rightButton.onClick.Invoke();
            Host.RunSeconds(2.1f);
            Assert.Equal(0.25f, scroll.horizontalNormalizedPosition);
            // A released drag snaps to the nearest theme, or to the next one past a fifth of the way.
            foreach (var (to, snap) in new[] { (0.28f, 0.25f), (0.31f, 0.5f) })
            {
                Host.mousePosition = new Vector3(960, 300);
                Mouse(true);
                // 0.28 is 0.03 past the 0.25 stop, under a fifth of the 0.25 spacing (0.05), so it
                // returns to 0.25; 0.31 is 0.06 past, so it moves on to 0.5.
                scroll.horizontalNormalizedPosition = to;
                Mouse(false);
                Host.RunSeconds(2.1f);
                Assert.Equal(snap, scroll.horizontalNormalizedPosition);
            }
            selector.rightButton.onClick.Invoke();
            selector.rightButton.onClick.Invoke();
            Host.RunSeconds(4.1f);
            Assert.Equal(1f, scroll.horizontalNormalizedPosition);
            // At the last stop the right arrow is hidden.
            Assert.False(selector.rightButton.gameObject.activeSelf);
            selector.leftButton.onClick.Invoke();
            Host.RunSeconds(2.1f);
            Assert.Equal(0.75f, scroll.horizontalNormalizedPosition);

            // Inactive windows are included so that their closed state can be checked.
            var windows = GameObject.Find("themeSelect").GetComponentsInChildren<GridLayoutGroup>(true);
            Assert.DoesNotContain(windows, w => w.gameObject.activeInHierarchy);
            // Opening theme 1 shows only the second of the five windows.
            ThemeButton(1).onClick.Invoke();
            Assert.Equal(new[] { false, true, false, false, false }, windows.Select(w => w.gameObject.activeInHierarchy));
            StageButtons(1)[1].onClick.Invoke();
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.STAGE, 1));
            // The second stage of theme 1 is named Stage_2_2, so the name counts themes and stages
            // from one.
            Assert.Equal("Stage_2_2", GameManager.sceneNameToLoad);
            Assert.NotNull(Object.FindObjectOfType<Tutorial.ArcPathCenter>());
        }

        [Fact]
        public void LanguageSwitchChangesShownTexts()
        {
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            var keys = new[] { "credit", "theme_1", "theme_2", "theme_3", "theme_4", "theme_5" };
            // Read before the switch, because LanguageManager.strings is looked up again
            // afterwards and then gives the Korean texts.
            var english = keys.Select(k => LanguageManager.strings[k]).ToList();
            Assert.All(english, s => Assert.Contains(s, Texts()));
            Click("Korean");
            Assert.Contains("할로윈", Texts());
            Assert.All(keys, k => Assert.Contains(LanguageManager.strings[k], Texts()));
            Assert.All(english, s => Assert.DoesNotContain(s, Texts()));

            // The chosen language carries into the stage, and switching there updates the stage
            // name and info text in place.
            StartStage();
            Host.Step();
            var name = GameObject.FindWithTag("ui").GetComponent<GameUIManager>().stageName;
            var info = GameObject.FindWithTag("infoText").GetComponent<Text>();
            Assert.Equal(("할로윈 - 1", "환영합니다! 클릭하면 계속합니다."), (name.text, info.text));
            Click("English");
            Assert.Equal(("Halloween - 1", "Welcome! Click to continue."), (name.text, info.text));
        }

        [Fact]
        public void MusicAndEffectsPlay()
        {
            StartStage(1, 0);
            var ball = GameObject.FindWithTag("ball").GetComponent<Collider2D>();
            // Handlers are invoked by message rather than by physics, each given the ball's
            // collider.
            foreach (var name in new[] { "star", "jumppad", "switch" })
                GameObject.Find(name).SendMessage("OnTriggerEnter2D", ball);
            ball.SendMessage("OnCollisionEnter2D", new Collision2D(GameObject.Find("platform").GetComponent<Collider2D>()));
            Drag(-3, frames: 4);
            // The exact order is the title music and its transitions, then the stage music, then
            // one effect per trigger, the bump and the drag.
            Assert.Equal(new[] { "Title", "StageIn", "ButtonClick", "StageOut", "ButtonClick", "Christmas", "StageIn", "StarGet", "Jumppad", "SwitchPass", "BallBump", "LightsourceDrag" }, Host.sounds);
        }

        [Fact]
        public void ClearClearStateRestoresFirstUnlocks()
        {
            StartStage(0, 2);
            var ball = GameObject.FindWithTag("ball").GetComponent<Collider2D>();
            foreach (var star in GameObject.FindGameObjectsWithTag("star"))
                star.SendMessage("OnTriggerEnter2D", ball);
            // The save file appears once every star in the stage is collected.
            var save = Application.persistentDataPath + "/clearedstate.bin";
            Assert.True(Host.RunUntil(() => File.Exists(save), 2));
            Click("exit");
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.TITLE, 3));
            Host.Step();
            // Clearing the third stage of theme 0 unlocks its fourth.
            Assert.Equal("T1,T2,T3,4", Labels(0));
            var selector = Manager<StageSelector>();
            Click("resetProgress");
            Assert.False(File.Exists(save));
            Host.Step();
            // Unity's == reports a destroyed component as null, so the reset has destroyed the old
            // selector.
            Assert.True(selector == null);
            Assert.Equal("T1,T2,T3,x", Labels(0));
        }
    }
}
