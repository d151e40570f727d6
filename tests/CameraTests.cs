/*
 * Drives the camera through a started stage with scripted Host input, read one fixed frame later.
 * It covers zoom by scroll and pinch, clamped between 1 and the size that fits the bound, panning
 * by mouse and touch, following the ball once physics runs, and reset. A second test checks the
 * background textures for each theme.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ShadowPlay.Tests
{
    public class CameraTests : GameTest
    {
        /// <summary>
        /// A touch on the screen's middle row at x that moved dx px this frame; two opposite moves
        /// make a pinch.
        /// </summary>
        static Touch T(float x, float dx) => new Touch { position = new Vector2(x, 540), deltaPosition = new Vector2(dx, 0) };

        [Fact]
        public void CameraFitsTheBoundZoomsPansFollowsTheBallAndResets()
        {
            StartStage(0, 2);
            var cam = Camera.main;
            var bloom = GameObject.FindWithTag("bloomCamera").GetComponent<Camera>();
            var rig = cam.transform.parent;
            Assert.Equal(4.5f, cam.orthographicSize, 3);
            Host.SetScroll(new Vector2(0, 1));
            Host.Step();
            // Scroll: resizeSpeed 8 a notch, over one 0.02 s frame.
            Assert.Equal(4.34f, cam.orthographicSize, 3);
            // Fingers spreading by 100 px count as five notches.
            Host.SetTouches(T(900, -50), T(1100, 50));
            Host.Step();
            Host.SetTouches();
            // Five notches over one frame: 4.34 - 8 * 5 * 0.02 = 3.54.
            Assert.Equal(3.54f, cam.orthographicSize, 3);
            // Scrolling far out clamps at the fitting 4.5 and far in at 1; the bloom camera copies
            // the size.
            Host.SetScroll(new Vector2(0, -100));
            Host.Step();
            Assert.Equal(4.5f, cam.orthographicSize, 3);
            Host.SetScroll(new Vector2(0, 100));
            Host.Step();
            Assert.Equal(1f, cam.orthographicSize, 3);
            Assert.Equal(1f, bloom.orthographicSize, 3);

            // Dragging the mouse 100 px left moves the view 100 px (100 * 2 / 1080 units) right; so does a finger.
            Host.mousePosition = new Vector3(960, 540);
            Host.Step();
            Host.SetKey(KeyCode.Mouse0, true);
            Host.mousePosition = new Vector3(860, 540);
            Host.Step();
            Assert.Equal(0.1852f, rig.position.x, 3);
            // The finger's 100 px pans as the mouse did, so the rig ends at 2 * 0.1852 = 0.3704.
            Host.SetTouches(T(860, -100));
            Host.Step();
            Host.SetTouches();
            Host.SetKey(KeyCode.Mouse0, false);
            Host.Step();
            Assert.Equal(0.3704f, rig.position.x, 3);
            Assert.Equal(0f, rig.position.y, 3);

            // The rig ignores the ball while paused; once Space starts physics it moves to keep
            // the ball on screen.
            Ball.rigid.transform.position = new Vector3(6, 3);
            Host.Step(5);
            Assert.Equal(0.3704f, rig.position.x, 3);
            Press(KeyCode.Space);
            Host.Step();
            var onScreen = cam.WorldToScreenPoint(Ball.rigid.transform.position);
            Assert.True(cam.pixelRect.Contains(onScreen), onScreen.ToString());
            Assert.Equal(4.36f, rig.position.x, 2);

            // Reset is awaited through the second GameStart, after which the rig and size are back
            // at their start values.
            GameObject.Find("reset").GetComponent<Button>().onClick.Invoke();
            Assert.True(Host.RunUntil(() => gameStarts > 1, 3));
            Assert.Equal(Vector3.zero, rig.position);
            Assert.Equal(4.5f, cam.orthographicSize, 3);
        }

        [Fact]
        public void BackgroundsShowTheStageTheme()
        {
            foreach (var (theme, stage) in new[] { (0, 2), (1, 0) })
            {
                // Zeroed so StartStage waits for this pass's own start; theme t uses texture
                // theme_(t+1).
                gameStarts = 0;
                StartStage(theme, stage);
                var backgrounds = Object.FindObjectsOfType<RawImage>().Where(r => r.name.StartsWith("Background")).ToList();
                Assert.Equal(2, backgrounds.Count);
                Assert.All(backgrounds, b => Assert.Equal("theme_" + (theme + 1), b.texture.name));
            }
        }
    }
}
