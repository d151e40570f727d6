/*
 * Plays theme 0's stages through Host input and component messages and checks gameplay rules.
 * These cover pausing and resuming physics with a limited pause count, resets on a fall out of
 * bound or on running out of pauses, the jump pad's single push, and star collection leading to
 * save, cloud upload, achievement and the next stage. Trigger contacts are sent with SendMessage
 * rather than simulated, so each rule is hit in a known frame. Stage starts and resets are counted
 * through EventManager listeners, and RunUntil waits on those counts.
 */
using System.IO;
using System.Linq;
using GooglePlayGames;
using ShadowPlay.Example;
using ShadowPlay.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace ShadowPlay.Tests
{
    public class PlayTests : GameTest
    {
        int resets;
        /// <summary>
        /// Counts GameReset notifications once the test subscribes it.
        /// </summary>
        void OnReset(EventType e, Component s = null, params object[] p) => resets++;

        static GameUIManager UI => GameObject.FindWithTag("ui").GetComponent<GameUIManager>();
        static Button Btn(string name) => GameObject.Find(name).GetComponent<Button>();
        static Collider2D BallCollider => Ball.rigid.GetComponent<CircleCollider2D>();
        /// <summary>
        /// A physics pause is heard as a low-pass filter on the music.
        /// </summary>
        static bool Muffled => GameObject.Find("BGM").GetComponent<AudioLowPassFilter>().enabled;
        static string SceneName => SceneManager.GetActiveScene().name;
        static void Near(Vector2 expected, Vector2 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");

        [Fact]
        public void SpaceAndPhysicsButtonsTogglePhysics()
        {
            StartStage(0, 2);
            var ui = UI;
            // The stage starts paused, greyed and muffled; Space swaps all three.
            Assert.True(GameManager.IsPhysicsPaused && !Ball.rigid.simulated && Muffled);
            Assert.Equal(GameManager.colorWhenDisabled, Ball.sprite.color);
            Press(KeyCode.Space);
            Assert.True(!GameManager.IsPhysicsPaused && Ball.rigid.simulated && !Muffled);
            Assert.Equal(GameManager.colorWhenEnabled, Ball.sprite.color);
            Assert.True(ui.playPhysics.enabled && !ui.pausePhysics.enabled);
            Host.RunSeconds(0.25f);
            Assert.Equal(0.5f, ui.cntGray.fillAmount);  // one of two pauses used
            Btn("pause").onClick.Invoke();
            Assert.True(GameManager.IsPhysicsPaused && !Ball.rigid.simulated && Muffled);
            Assert.Equal(GameManager.colorWhenDisabled, Ball.sprite.color);
            Host.RunSeconds(0.25f);
            Assert.True(ui.pausePhysics.enabled && !ui.playPhysics.enabled);
            Assert.Equal(0f, ui.cntWhite.fillAmount);
            // The second resume uses the last pause, so cntGray empties.
            Btn("play").onClick.Invoke();
            Host.RunSeconds(0.25f);
            Assert.True(!GameManager.IsPhysicsPaused && Ball.rigid.simulated);
            Assert.Equal(0f, ui.cntGray.fillAmount);
        }

        [Fact]
        public void PauseCountResetsWhenUsedUpAndRefills()
        {
            StartStage(0, 2);
            EventManager.AddListener(EventType.GameReset, OnReset);
            // Started paused: resume, pause, resume uses both pauses.
            for (int i = 0; i < 3; i++) Press(KeyCode.Space);
            Assert.False(GameManager.IsPhysicsPaused);
            Assert.Equal(0, resets);
            // A pause with none left posts GameReset instead; the stage restarts paused with the
            // ball back at (0, -1).
            Press(KeyCode.Space);
            Assert.Equal(1, resets);
            Assert.True(Host.RunUntil(() => gameStarts == 2, 3));
            Assert.True(GameManager.IsPhysicsPaused);
            Near(new Vector2(0, -1), Ball.rigid.transform.position);
            // Refilled: two more resumes without a reset.
            for (int i = 0; i < 3; i++) Press(KeyCode.Space);
            Assert.False(GameManager.IsPhysicsPaused);
            Assert.Equal(1, resets);
            // A reset while physics runs pauses it again.
            Btn("reset").onClick.Invoke();
            Assert.True(Host.RunUntil(() => gameStarts == 3, 3));
            Assert.True(GameManager.IsPhysicsPaused && !Ball.rigid.simulated);
            Near(new Vector2(0, -1), Ball.rigid.transform.position);
        }

        [Fact]
        public void BallOutOfBoundResetsStage()
        {
            StartStage(0, 2);
            var source = GameObject.Find("source");
            var start = source.transform.position;
            // Ten drag frames move the source, and a star and the switch are triggered, so the
            // reset has something to undo.
            Drag(-3, frames: 10);
            Assert.True((source.transform.position - start).magnitude > 0.3f);
            var star = GameObject.FindWithTag("star");
            star.SendMessage("OnTriggerEnter2D", BallCollider);
            var wall = GameObject.Find("wall").GetComponent<PolygonCollider2D>();
            GameObject.Find("switch").SendMessage("OnTriggerEnter2D", BallCollider);
            Assert.False(wall.enabled);
            // A collected star is deactivated by 1.1 s.
            Host.RunSeconds(1.1f);
            Assert.False(star.activeSelf);
            Press(KeyCode.Space);
            // y -6 is below the bound's bottom at -4.5, so the stage resets: ball, star, wall,
            // source and star count return to their start, physics pauses and both pauses are
            // back.
            Ball.rigid.transform.position = new Vector3(0, -6);
            Assert.True(Host.RunUntil(() => gameStarts == 2, 3));
            Near(new Vector2(0, -1), Ball.rigid.transform.position);
            Assert.True(star.activeSelf && wall.enabled && GameManager.IsPhysicsPaused);
            Near(start, source.transform.position);
            Assert.Equal(2, Star.remainingStarCnt);
            Assert.Equal(0.5f, UI.cntWhite.fillAmount);  // paused with both pauses left
        }

        [Fact]
        public void JumppadPushesOnceUntilBallLeaves()
        {
            StartStage(0, 2);
            var pad = GameObject.Find("jumppad");
            pad.transform.rotation = Quaternion.Euler(0, 0, 45);
            // A force of 1000 along the pad's up, applied over one 0.02 s frame and divided by the
            // mass, gives the expected velocity.
            Vector2 push = pad.transform.up * (1000f / Ball.rigid.mass * 0.02f);
            pad.SendMessage("OnTriggerEnter2D", BallCollider);
            Near(push, Ball.rigid.velocity);
            Assert.Equal("Jumppad", Host.sounds.Last());
            // A second enter before the ball leaves adds nothing; after the exit message the next
            // enter pushes again, doubling the velocity.
            pad.SendMessage("OnTriggerEnter2D", BallCollider);
            Near(push, Ball.rigid.velocity);
            Ball.rigid.gameObject.SendMessage("OnTriggerExit2D", pad.GetComponent<Collider2D>());
            pad.SendMessage("OnTriggerEnter2D", BallCollider);
            Near(push * 2, Ball.rigid.velocity);
        }

        [Fact]
        public void LastStarSavesAndBuildsNextStage()
        {
            // Sign-in is on so the save reaches the cloud copy and the achievement.
            PlayGamesPlatform.signInForTests = true;
            StartStage(0, 2);
            var stars = GameObject.FindGameObjectsWithTag("star");
            // A star touched by a collider other than the ball's is not counted.
            stars[0].SendMessage("OnTriggerEnter2D", GameObject.Find("jumppad").GetComponent<Collider2D>());
            Assert.Equal(2, Star.remainingStarCnt);
            stars[0].SendMessage("OnTriggerEnter2D", BallCollider);
            Assert.Equal(1, Star.remainingStarCnt);
            Assert.False(stars[0].GetComponent<SpriteRenderer>().enabled);
            Assert.Equal("StarGet", Host.sounds.Last());
            // The star's sprite hides at once; its object is deactivated between 0.9 s and 1.1 s.
            Host.RunSeconds(0.9f);
            Assert.True(stars[0].activeSelf);
            Host.RunSeconds(0.2f);
            Assert.False(stars[0].activeSelf);
            // The last star saves progress with the first entry at 3, writes the same to the
            // cloud, sets ACHIEVEMENT_ID_HALLOWEEN to 3 steps and builds Stage_1_4 in the same
            // scene.
            stars[1].SendMessage("OnTriggerEnter2D", BallCollider);
            Assert.True(Host.RunUntil(() => gameStarts == 2, 3));
            Assert.Equal(new[] { 3, 2, 2, 1, 1 }, SaveFile());
            Assert.Equal(SaveFile(), Cloud());
            Assert.Equal(3, PlayGamesPlatform.Instance.GetAchievement("ACHIEVEMENT_ID_HALLOWEEN").CurrentSteps);
            Assert.Equal(Scenes.STAGE, SceneName);
            Assert.StartsWith("Stage_1_4", Ball.rigid.transform.root.name);
            Assert.Equal(2, GameObject.FindGameObjectsWithTag("star").Length);
            Assert.Equal(LanguageManager.strings["theme_1"] + " - 4", UI.stageName.text);
        }

        [Fact]
        public void ClearingLastStageReturnsToTitle()
        {
            // A save this far along lets StartStage open theme index 4; its stage index 2,
            // Stage_5_3, has no next stage, so clearing it returns to the title.
            File.WriteAllBytes(Application.persistentDataPath + "/" + SAVE, Bytes(new[] { 3, 3, 3, 2, 2 }));
            StartStage(4, 2);
            foreach (var star in GameObject.FindGameObjectsWithTag("star")) star.SendMessage("OnTriggerEnter2D", BallCollider);
            Assert.True(Host.RunUntil(() => SceneName == Scenes.TITLE, 3));
        }

        [Fact]
        public void StageMenuPausesNavigatesAndExits()
        {
            StartStage(0, 1);
            var ui = UI;
            // The option menu stops the ball's body and turns input off, so Space no longer
            // toggles physics until close restores it.
            Press(KeyCode.Space);
            Btn("option").onClick.Invoke();
            Assert.True(ui.pauseUI.enabled && !Ball.rigid.simulated);
            Press(KeyCode.Space);  // input is off
            Assert.False(GameManager.IsPhysicsPaused);
            Btn("close").onClick.Invoke();
            Assert.True(!ui.pauseUI.enabled && Ball.rigid.simulated);
            Press(KeyCode.Escape);  // presses the option button
            Assert.True(ui.pauseUI.enabled && !Ball.rigid.simulated);
            // From stage 2 both neighbours are open, and next moves on to Stage_1_3.
            Assert.True(ui.nextStage.interactable && ui.prevStage.interactable);
            Btn("next").onClick.Invoke();
            Assert.True(Host.RunUntil(() => gameStarts == 2, 3));
            Assert.StartsWith("Stage_1_3", Ball.rigid.transform.root.name);
            Assert.Equal(LanguageManager.strings["theme_1"] + " - 3", ui.stageName.text);
            Assert.True(!ui.nextStage.interactable && ui.prevStage.interactable);  // stage 4 is locked
            // Exit loads the title scene, which RunUntil waits for by name.
            Btn("exit").onClick.Invoke();
            Assert.True(Host.RunUntil(() => SceneName == Scenes.TITLE, 3));
        }
    }
}
