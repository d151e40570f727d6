/*
 * Checks the tutorial messages that stages show by reading the text tagged "infoText" and
 * comparing it with language strings by key, so the checks hold in any language. The tests cover
 * the welcome steps, which pause the game and wait for input, the zoom applied on the camera-move
 * tutorial, and the physics-pause steps, which wait for space or the play button.
 */
using ShadowPlay.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ShadowPlay.Tests
{
    public class TutorialTests : GameTest
    {
        /// <summary>
        /// Looked up again on each access, so it always shows the current message.
        /// </summary>
        static string Info => GameObject.FindWithTag("infoText").GetComponent<Text>().text;
        static string S(string key) => LanguageManager.strings[key];

        [Fact]
        public void WelcomePausesThenWaitsForClickAndSpace()
        {
            StartStage(0, 0);
            Assert.Equal(S("tut_welcome_1"), Info);
            // The camera stays locked until the first message is clicked away.
            Assert.False(CameraMovement.moveable);
            Press(KeyCode.Space);  // the game is paused: no input
            Assert.True(GameManager.IsPhysicsPaused);
            Assert.Equal(S("tut_welcome_1"), Info);
            Press(KeyCode.Mouse0);
            Assert.Equal(S("tut_welcome_2"), Info);
            Assert.True(CameraMovement.moveable);
            Press(KeyCode.Space);
            Assert.False(GameManager.IsPhysicsPaused);
            Assert.Equal(S("tut_welcome_3"), Info);
        }

        [Fact]
        public void CameraMoveZoomsEveryCamera()
        {
            float size = 0;
            // The main camera's size is recorded once the game has woken, before the tutorial
            // zooms; every camera under "cameras" must then be at 0.666 of it, to four decimal
            // places.
            EventManager.AddListener(EventType.AfterGameAwake, (e, s, p) => size = Camera.main.orthographicSize);
            StartStage(1, 2);
            Assert.Equal(S("tut_cameraMove_1"), Info);
            Assert.True(size > 0);
            Assert.All(GameObject.FindWithTag("cameras").GetComponentsInChildren<Camera>(), c => Assert.Equal(size * 0.666f, c.orthographicSize, 4));
        }

        // Message 2 comes after two space releases; a second press held while the first wait ends only ends the
        // not-held wait; a physics button skips the current wait but not the next.
        [Theory, InlineData(false), InlineData(true)]
        public void PhysicsPauseStepsWaitForSpaceOrButton(bool button)
        {
            StartStage(0, 1);
            Assert.Equal(S("tut_physicsPause_1"), Info);
            // In one case the play button is clicked once; in the other, space is pressed twice.
            if (button) GameObject.Find("play").GetComponent<Button>().onClick.Invoke();
            else { Press(KeyCode.Space); Press(KeyCode.Space); }
            Host.RunSeconds(0.5f);
            // Half a second later the first message still shows in both cases.
            Assert.Equal(S("tut_physicsPause_1"), Info);
            Press(KeyCode.Space);
            Assert.Equal(S("tut_physicsPause_2"), Info);
        }
    }
}
