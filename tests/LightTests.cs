/*
 * Checks the light source, its lit polygon and the shadow built from it in theme 0's third stage,
 * plus ArcPath used on its own outside any stage. Points are compared on Clipper's integer grid,
 * scaled by LightsourcesManager.accuracy, so the lit and shadow checks ask LightsourcesManager and
 * the shadow collider the same question the game does. Drag tests move the source along its arc
 * one fixed frame at a time and read its position, polygon and mesh. Other tests check the gravity
 * changer and switch that react to the light.
 */
using System.Linq;
using ClipperLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ShadowPlay.Tests
{
    public class LightTests : GameTest
    {
        static Lightsource Source => GameObject.Find("source").GetComponent<Lightsource>();
        /// <summary>
        /// Scales world units to the integer grid used by Clipper and LightsourcesManager, so a
        /// point matches polygon vertices scaled the same way.
        /// </summary>
        static IntPoint P(float x, float y) => new IntPoint(x * LightsourcesManager.accuracy, y * LightsourcesManager.accuracy);
        static bool Lit(float x, float y) => LightsourcesManager.IsPointInLight(P(x, y));
        static bool InShadow(float x, float y)
        {
            var s = GameObject.Find("shadow").GetComponent<PolygonCollider2D>();
            // Counts the collider paths that hold the point, edges included because PointInPolygon
            // returns nonzero on an edge; an odd count means inside, so a path nested in another
            // acts as a hole.
            return Enumerable.Range(0, s.pathCount).Count(i => Clipper.PointInPolygon(P(x, y), s.GetPath(i).Select(v => P(v.x, v.y)).ToList()) != 0) % 2 == 1;
        }
        /// <summary>
        /// Vectors agree when less than 0.001 apart, which absorbs float error in the arc math.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");
        // The eight rim points that the drag check samples, at 90% of the ball's radius.
        static bool BallLit()
        {
            var ball = Ball.rigid.transform;
            float r = Ball.radius * ball.localScale.x * 0.9f;
            // Sample i lies at angle i * 45° around the ball's centre.
            return Enumerable.Range(0, 8).All(i => Lit(ball.position.x + r * Mathf.Cos(i * Mathf.PI / 4), ball.position.y + r * Mathf.Sin(i * Mathf.PI / 4)));
        }
        // Drags one frame at a time toward the left end until a move is halved back; returns that move's length.
        static float DragUntilHalvedBack(Lightsource s)
        {
            float step = 1;
            // A free one-frame move is a chord of 0.02 rad on radius 3, 2 * 3 * sin(0.01) ≈
            // 0.05999, so a step under 0.059 means the move was cut back. Step starts at 1 to
            // enter the loop, and 100 frames cap a drag that is never blocked.
            for (int i = 0; i < 100 && step > 0.059f; i++)
            {
                var before = s.transform.position;
                Drag(-3, frames: 1);
                step = (s.transform.position - before).magnitude;
            }
            return step;
        }


        [Fact]
        public void StageStartBuildsOutlinesCountsPausesRevealsAndFocuses()
        {
            StartStage(0, 2);
            var ball = GameObject.FindWithTag("ball");
            // Stage index 2 of theme 0 is Stage_1_3; its bound line runs clockwise from the
            // top-right corner of a 16 by 9 box.
            Assert.StartsWith("Stage_1_3", ball.transform.parent.name);
            var line = GameObject.FindWithTag("bound").GetComponent<LineRenderer>();
            Assert.Equal(new Vector3(8, 4.5f), line.GetPosition(0));
            Assert.Equal(new Vector3(8, -4.5f), line.GetPosition(1));
            Assert.Equal(new Vector3(-8, -4.5f), line.GetPosition(2));
            Assert.Equal(new Vector3(-8, 4.5f), line.GetPosition(3));
            Assert.Equal(2, Star.remainingStarCnt);
            Assert.True(GameManager.IsPhysicsPaused);
            Assert.False(Ball.rigid.simulated);
            // Once the stage is revealed the stage-change cover is hidden and empty; the ring
            // under the ball shows at 0.8 s and is gone by 0.9 s.
            var cover = GameObject.FindWithTag("ui").GetComponent<GameUIManager>().stageChangeSprite;
            Assert.False(cover.gameObject.activeSelf);
            Assert.Equal(0f, cover.fillAmount);
            var ring = ball.transform.GetChild(0).gameObject;
            Host.RunSeconds(0.8f);
            Assert.True(ring.activeSelf);
            Host.RunSeconds(0.1f);
            Assert.False(ring.activeSelf);
            // Space lifts the pause the stage starts in and lets the ball's body simulate.
            Press(KeyCode.Space);
            Assert.False(GameManager.IsPhysicsPaused);
            Assert.True(Ball.rigid.simulated);
        }

        [Fact]
        public void DragMovesSourceAlongArcUntilTheBallWouldBeShadowed()
        {
            StartStage(0, 2);
            var s = Source;
            // The outline's 35 points start at -60° and end at 240° on a circle of radius 0.5
            // around the source.
            Assert.Equal(35, s.outline.positionCount);
            Near(new Vector3(0.25f, -0.4330f), s.outline.GetPosition(0));
            Near(new Vector3(-0.25f, -0.4330f), s.outline.GetPosition(34));
            Drag(-3, frames: 1);
            // One frame at speed 3 on radius 3 turns 0.02 rad toward the left.
            Near(new Vector3(-3 * Mathf.Sin(0.02f), 1 + 3 * Mathf.Cos(0.02f)), s.transform.position);
            // The light polygon ends at the source's own position, and the light mesh's last
            // vertex matches it.
            Assert.Equal(P(s.transform.position.x, s.transform.position.y), s.polygon.Last());
            var filter = s.GetComponentInParent<MeshFilter>();
            var mesh = filter.mesh;
            Near(s.transform.position, mesh.vertices.Last());
            // Dragging on toward the left end is at some frame halved back to a short move,
            // because a full step would shadow the ball.
            Assert.InRange(DragUntilHalvedBack(s), 0.001f, 0.05f);
            // Every rebuild refills the light's one mesh.
            Assert.Same(mesh, filter.mesh);
            Assert.DoesNotContain("BallBump", Host.sounds);
            // Once blocked, a further drag leaves the source in place, greys the ball to 0.3 and
            // plays BallBump, which the halved move did not.
            var stop = s.transform.position;
            Drag(-3, frames: 1);
            Assert.Equal(stop, s.transform.position);
            Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1f), Ball.sprite.color);
            Assert.Contains("BallBump", Host.sounds);
            // No drag while physics runs.
            Press(KeyCode.Space);
            Drag(3, frames: 3);
            Assert.Equal(stop, s.transform.position);
        }

        [Fact]
        public void HalvedBackMoveEndsAtTheLastMidpointThatKeptTheBallLit()
        {
            StartStage(0, 2);
            var s = Source;
            // From 0.012 rad left of the top the last halving step of the blocked move is itself in shadow.
            Drag(-0.072f, frames: 1, y: 7);
            // The halved-back stop must itself keep all eight rim samples lit, and the polygon
            // still ends at the source.
            Assert.InRange(DragUntilHalvedBack(s), 0.001f, 0.05f);
            Assert.Equal(P(s.transform.position.x, s.transform.position.y), s.polygon.Last());
            Assert.True(BallLit());
        }

        [Fact]
        public void ShadowColliderIsTheUnlitBoundAndFollowsTheLight()
        {
            StartStage(0, 2);
            // At start (-2, -3) and (0, 6) are outside the shadow while (6, -1) is both unlit and
            // inside the shadow collider, so the two checks agree.
            Assert.True(InShadow(-7, -3));
            Assert.True(InShadow(0, -3));
            Assert.False(InShadow(-2, -3));
            Assert.False(InShadow(0, 6));
            Assert.True(InShadow(6, -1));
            Assert.False(Lit(6, -1));
            // Past x -2.1 the light reaches (6, -1) and leaves (0, 3) in shadow instead.
            Drag(-3, () => Source.transform.position.x < -2.1f);
            Assert.False(InShadow(6, -1));
            Assert.True(Lit(6, -1));
            Assert.True(InShadow(0, 3));
        }

        [Fact]
        public void GravityChangerFlipsGravityWithItsLight()
        {
            StartStage(0, 2);
            var animator = GameObject.Find("gravityChanger").GetComponent<Animator>();
            // Gravity points down until the changer is lit; dragging left lights it, flips gravity
            // up and sets the animator's isInLight.
            Assert.True(Physics2D.gravity.y < 0);
            Assert.False(animator.GetBool("isInLight"));
            Drag(-3, () => Physics2D.gravity.y > 0);
            Assert.True(animator.GetBool("isInLight"));
            // Five more lit frames add no second GravityChange sound, so it plays once per flip;
            // dragging back flips again and plays the second one.
            Drag(-3, frames: 5);
            Assert.Single(Host.sounds, "GravityChange");
            Drag(3, () => Physics2D.gravity.y < 0);
            Assert.False(animator.GetBool("isInLight"));
            Assert.Equal(2, Host.sounds.Count(n => n == "GravityChange"));
        }

        [Fact]
        public void SwitchOpensItsWallsForTheLightUntilReset()
        {
            StartStage(0, 2);
            Drag(-3, () => Source.transform.position.x < -2.1f);
            var wall = GameObject.Find("wall").GetComponent<PolygonCollider2D>();
            // The corner (7.5, -3.5) behind the wall stays dark until the ball's collider triggers
            // the switch, which disables the wall collider so the next frame's light passes
            // through.
            Assert.False(Lit(7.5f, -3.5f));
            Assert.True(InShadow(7.5f, -3.5f));
            GameObject.Find("switch").SendMessage("OnTriggerEnter2D", Ball.rigid.GetComponent<CircleCollider2D>());
            Host.Step();
            Assert.False(wall.enabled);
            Assert.True(Lit(7.5f, -3.5f));
            Assert.False(InShadow(7.5f, -3.5f));
            // Reset re-enables the wall collider.
            GameObject.Find("reset").GetComponent<Button>().onClick.Invoke();
            Assert.True(Host.RunUntil(() => gameStarts > 1, 3));
            Assert.True(wall.enabled);
            // A light with no path is rebuilt when the walls open, though the ball sits in shadow.
            Drag(-3, () => Source.transform.position.x < -2.1f);
            Source.attachedTo = null;
            Ball.rigid.transform.position = new Vector3(0, 3);
            GameObject.Find("switch").SendMessage("OnTriggerEnter2D", Ball.rigid.GetComponent<CircleCollider2D>());
            Host.Step();
            Assert.False(wall.enabled);
            Assert.True(Lit(7.5f, -3.5f));
        }

        [Fact]
        public void ArcPathClampsToItsSpanAndMoveFacesTheCentre()
        {
            // Built alone, outside any stage; by these results its radius is 3 and, turned 90°,
            // its span runs from (3, 1) through (0, 4) to (-3, 1) around the centre (0, 1).
            var path = new GameObject("path", typeof(ArcPath)).GetComponent<ArcPath>();
            path.transform.position = new Vector3(0, 1);
            path.transform.rotation = Quaternion.Euler(0, 0, 90);
            // Points beyond either end clamp to that end; a point above projects straight down
            // onto the arc.
            Near(new Vector3(-3, 1), path.GetClosestPoint(new Vector3(-5, -3)));
            Near(new Vector3(3, 1), path.GetClosestPoint(new Vector3(5, -3)));
            Near(new Vector3(0, 4), path.GetClosestPoint(new Vector3(0, 9)));
            var obj = new GameObject("obj").transform;
            // Move snaps the object to the closest point and turns it so its local down faces the
            // centre, which from (3, 1) is world left.
            path.Move(obj, new Vector3(5, -3));
            Near(new Vector3(3, 1), obj.position);
            Near(Vector3.left, obj.TransformDirection(Vector3.down));
        }

        [Fact]
        public void LoopPathMovesTheShortWayAcrossTheSeam()
        {
            var path = new GameObject("loop", typeof(ArcPath)).GetComponent<ArcPath>();
            path.isLoop = true;
            path.radius = 1;
            EventManager.PostNotification(EventType.GameAwake);
            var obj = new GameObject("obj").transform;
            // From 179.5° to -170° (190°) the short way is 10.5° counter-clockwise across the
            // ±180° seam. One MoveTo step at speed 1 on radius 1 turns 0.02 rad, about 1.15°,
            // reaching 180.65° where y is negative, while the long way would stay at positive y.
            float from = 179.5f * Mathf.Deg2Rad, to = -170 * Mathf.Deg2Rad;
            obj.position = new Vector3(Mathf.Cos(from), Mathf.Sin(from));
            path.MoveTo(obj, new Vector3(Mathf.Cos(to), Mathf.Sin(to)), 1);
            Near(new Vector3(Mathf.Cos(from + 0.02f), Mathf.Sin(from + 0.02f)), obj.position);
            Assert.True(obj.position.y < 0);
        }

        [Fact]
        public void PointInLightIsTheConeLessPlatformShadowsEdgesIncluded()
        {
            StartStage(0, 2);
            // (-2, -3) is lit while (0, -3) and (-7, -3) are shadowed, and a vertex of the light
            // polygon itself counts as lit, so edges are included.
            Assert.True(Lit(-2, -3));
            Assert.False(Lit(0, -3));
            Assert.False(Lit(-7, -3));
            Assert.True(LightsourcesManager.IsPointInLight(Source.polygon[0]));
        }
    }
}
