/*
 * Builds the 2D light area of one draggable source by raycasting from its position toward every
 * platform vertex and the screen corners. It sorts the hits by angle and fans them into a mesh on
 * the parent MeshFilter. The same rim, scaled to integers, is kept in polygon for ClipperLib light
 * tests. Dragging moves the source along its attached Path, and Update calls UpdateLight whenever
 * the position changes. While physics is paused, UpdateLight bisects between the old and new
 * positions to keep the ball fully lit, and may refuse the move. Init, run on GameAwake, must come
 * first because it creates the comparer, the mesh filter reference and prevPoly.
 */
using System.Collections.Generic;

using UnityEngine;
using ShadowPlay.Util;

namespace ShadowPlay
{
    public class Lightsource : MonoBehaviour
    {
        [HideInInspector]
        public SpriteRenderer sprite;
        [HideInInspector]
        public Color color = Color.white;
        [HideInInspector]
        public LineRenderer outline;
        [HideInInspector]
        public int selectedColorIndex;
        [HideInInspector]
        public int colorId;

        private MeshFilter meshFilter;
        /// <summary>
        /// Hover enlarges the source, a drag marks it selected, and leaving either state restores
        /// firstScale.
        /// </summary>
        private enum MouseState { selected, unselected, hover };
        private MouseState mouseState = MouseState.unselected;
        private LineRenderer lineToArcPath;
        private Mesh lightMesh;

        private Vector3AngleComparer comp;
        private int layerMask;
        /// <summary>
        /// Number of bisection steps in UpdateLight; four halvings narrow the gap between old and
        /// new position to 1/16 of the move.
        /// </summary>
        private const int RECALCULATE_CNT = 4;
        /// <summary>
        /// Ball test points are placed at 90% of its radius.
        /// </summary>
        private const float CLAMP_TOLERANCE = 0.9f;
        /// <summary>
        /// Eight unit vectors at 45-degree steps, sampled around the ball's edge by
        /// CheckBallInLight.
        /// </summary>
        private static Vector2[] directions 
            = new Vector2[]
            {
                Vector2.up,
                new Vector2(1f, 1f).normalized,
                
                Vector2.right,
                new Vector2(1f, -1f).normalized,
                
                Vector2.down,
                new Vector2(-1f, -1f).normalized,
                
                Vector2.left,
                new Vector2(-1f, 1f).normalized,
            };
        private float angularSpeed;
        private Vector3 firstPos, prevPos;
        private Vector3 firstScale;

        private Quaternion firstRot;

        /// <summary>
        /// Polygon from before the latest GetMesh call, used to restore the light area when a move
        /// is refused.
        /// </summary>
        private List<ClipperLib.IntPoint> prevPoly;        
        private bool ballBumpSFXPlayed = false;
        /// <summary>
        /// Sums squared step lengths, so minDistanceToPlaySFX is compared against squared
        /// distances.
        /// </summary>
        private float movedDistance;
        private float lastDragSFXPlayed;

        /// <summary>
        /// Half-width in degrees of the light cone around local down when limitAngle is set; the
        /// cone spans twice this value.
        /// </summary>
        [Range(1, 179)]
        public float angle = 45f;
        public bool limitAngle = true;
        public float speed = 3f;
        public List<ClipperLib.IntPoint> polygon = null;
        public float minDistanceToPlaySFX = 0.01f;
        public float minDurationToPlaySFX = 0.1f;
        public Path attachedTo;

        private void Awake()
        {
            EventManager.AddListener(EventType.GameAwake,       Init);
            EventManager.AddListener(EventType.AfterGameAwake,  AfterInit);
            EventManager.AddListener(EventType.PlatformChange, (EventType eventType, Component sender, object[] param) =>
            {
                UpdateLight();
                LightsourcesManager.RequestToMakeCollision();
            });
        }

        private void Init(EventType eventType, Component sender = null, params object[] param)
        {
            color = ColorSaver.GetColor(colorId);

            outline = GetComponentInChildren<LineRenderer>();
            meshFilter = GetComponentInParent<MeshFilter>();
            comp = new Vector3AngleComparer(transform);
            GetComponentInParent<MeshRenderer>().material.color = color;

            // Rays skip the "Lightsource" and "Ignore Raycast" layers so they pass through the
            // sources themselves.
            layerMask = ~ (LayerMask.GetMask("Lightsource", "Ignore Raycast"));
            
            sprite = GetComponent<SpriteRenderer>();

            if (attachedTo != null)
            {
                var modifiedColor = color;
                // Alpha is forced to 1 so the path line and arc sprite stay opaque even when the
                // light color is translucent.
                modifiedColor.a = 1f;
                attachedTo.GetComponent<LineRenderer>().material.color = modifiedColor;

                // Moving to the current position snaps the source onto its path before the first
                // mesh is built.
                attachedTo.Move (transform, transform.position);
                if (attachedTo is ArcPath)
                {
                     attachedTo.GetComponentInChildren<SpriteRenderer>().color = modifiedColor;
                     // For arc paths, a child line joins the source to the arc centre; Update
                     // keeps its first end on the source.
                     lineToArcPath
                        = Instantiate(ResourcesCacher.GetResource(PrefabType.LineToArcPathCenter), transform)
                          .GetComponent<LineRenderer>();
                    lineToArcPath.SetPosition(0, transform.position);
                    lineToArcPath.SetPosition(1, attachedTo.transform.position);
                }
            }

            firstPos = prevPos = transform.position;
            firstRot = transform.rotation;
            firstScale = transform.localScale;

            prevPoly = new List<ClipperLib.IntPoint>();
        }

        private void AfterInit(EventType eventType, Component sender = null, params object[] param)
        {
            // The first mesh is built on AfterGameAwake, using the meshFilter and comparer set in
            // Init.
            meshFilter.mesh = GetMesh();
        }

        private void Update()
        {
            if (!GameManager.isInitFinished)
            {
                return;
            }

            // Any position change, whether from a drag or from code such as ResetTransform,
            // triggers a rebuild.
            if (prevPos != transform.position)
            {
                UpdateLight();

                if (!(lineToArcPath is null))
                {
                     lineToArcPath.SetPosition(0, transform.position);
                }

                // The drag sound is throttled: accumulated squared movement must exceed
                // minDistanceToPlaySFX and at least minDurationToPlaySFX seconds must have passed
                // since the last one.
                if (movedDistance > minDistanceToPlaySFX &&
                    lastDragSFXPlayed + minDurationToPlaySFX < Time.time)
                {
                    movedDistance = 0f;
                    lastDragSFXPlayed = Time.time;
                    SoundPlayer.PlaySFX(SFX.LightsourceDrag);
                }
            }
        }

        private void OnMouseOver()
        {
            if (!LightsourcesManager.isLightsourceMoveable)
            {
                return;
            }
            
            if (mouseState == MouseState.unselected)
            {
                // The state check makes the 1.2 enlargement happen once instead of compounding
                // every frame.
                transform.localScale = transform.localScale * 1.2f;
                mouseState = MouseState.hover;
            }
        }

        private void OnMouseDrag()
        {
            if (!LightsourcesManager.isLightsourceMoveable)
            {
                return;
            }
            
            // A drag can start without a prior hover, so the enlargement is applied here too.
            if (mouseState == MouseState.unselected)
            {
                transform.localScale = transform.localScale * 1.2f;
            }
            mouseState = MouseState.selected;

            if (attachedTo != null && LightsourcesManager.isLightsourceMoveable)
            {
                CameraMovement.moveable = false;
                var worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                worldPoint.z = 0;

                // The path decides where the source actually ends up; Update notices the change on
                // a later frame.
                attachedTo.MoveTo (transform, worldPoint, speed);
            }
        }

        private void OnMouseUp()
        {
            // The camera is re-enabled even when sources are locked, since a drag may have
            // disabled it.
            CameraMovement.moveable = true;

            if (!LightsourcesManager.isLightsourceMoveable)
            {
                return;
            }
            
            mouseState = MouseState.unselected;
            transform.localScale = firstScale;
        }

        private void OnMouseExit()
        {
            if (!LightsourcesManager.isLightsourceMoveable)
            {
                return;
            }
            
            if (mouseState == MouseState.hover)
            {
                mouseState = MouseState.unselected;
                transform.localScale = firstScale;
            }
        }

        public void UpdateLight()
        {
            var mesh = GetMesh();
            // The ball is tinted with the disabled color while physics is paused and the enabled
            // color otherwise.
            var color = GameManager.IsPhysicsPaused ? GameManager.colorWhenDisabled : GameManager.colorWhenEnabled;
            var needToCheck = true;

            // A source with no path cannot be moved back, so its light is rebuilt as it stands.
            if (attachedTo != null && !CheckBallInLight())
            {
                // The local prevPoly is captured before the loop because each GetMesh call
                // overwrites the field.
                var prev = prevPos;
                var curr = transform.position;
                var prevPoly = this.prevPoly;
                var cnt = 0;

                // prev holds the last lit position and curr the unlit one; each step tests their
                // midpoint and moves one end onto it. A move of 1.6 units ends within 0.1 of the
                // last lit point.
                for (int i = 0; i < RECALCULATE_CNT; i++)
                {
                    var mid = (prev + curr) / 2;
                    attachedTo.Move (transform, mid);
                    mesh = GetMesh();

                    if (!CheckBallInLight())
                    {
                        cnt++;
                        curr = mid;
                    }
                    else
                    {
                        prev = mid;
                    }
                }

                // Every midpoint failed, so the move is undone completely: the old position and
                // polygon come back, the ball turns gray and no LightChange is posted.
                if (cnt == RECALCULATE_CNT)
                {
                    attachedTo.Move (transform, prevPos);
                    mesh = GetMesh();
                    polygon = prevPoly;

                    // The bump sound plays once per streak of refused moves; a partly accepted
                    // move re-arms it.
                    if (!ballBumpSFXPlayed)
                    {
                        SoundPlayer.PlaySFX(SFX.BallBump);
                        ballBumpSFXPlayed = true;
                    }
                    color = new Color(0.3f, 0.3f, 0.3f, 1f);
                    needToCheck = false;
                }
                else
                {
                    // The source goes back to the last midpoint that kept the ball lit.
                    attachedTo.Move (transform, prev);
                    mesh = GetMesh();
                    ballBumpSFXPlayed = false;
                }
            }

            meshFilter.mesh = mesh;
            // Recorded after any bisection, so only the distance actually kept counts toward the
            // drag sound.
            movedDistance += (transform.position - prevPos).sqrMagnitude;
            prevPos = transform.position;

            Ball.sprite.color = color;

            if (needToCheck)
            {
                // Listeners such as GravityChanger re-test their light state only when the move
                // was accepted.
                EventManager.PostNotification(EventType.LightChange, this);
            }
        }

        /// <summary>
        /// Rebuilds the mesh and polygon without the ball check, position rollback or LightChange
        /// event.
        /// </summary>
        public void MakeMeshNonCheck()
        {
            meshFilter.mesh = GetMesh();
        }

        private Mesh GetMesh()
        {
            var points = GetAllPoints();
            points.Sort(comp);
            // The outgoing polygon is saved before being replaced, which is what UpdateLight
            // restores on a refused move.
            prevPoly = polygon;
            polygon = GetPolygon(points);

            if (limitAngle)
            {
                // For a cone, the source position closes the polygon into a wedge.
                var worldPoint = (Vector2)transform.position * LightsourcesManager.accuracy;
                polygon.Add(new ClipperLib.IntPoint(worldPoint.x, worldPoint.y));
            }

            // The source position is appended last as the fan centre. All vertices are made
            // relative to the parent because the mesh lives on the parent's MeshFilter.
            points.Add((Vector2)transform.position);
            var pos = (Vector3)(Vector2)transform.parent.position;
            // One mesh per source is cleared and refilled on every rebuild.
            if (lightMesh == null)
            {
                lightMesh = new Mesh();
            }
            var mesh = lightMesh;
            mesh.Clear();
            var pointArray = points.ToArray();
            for (int i = 0; i < pointArray.Length; i++)
            {
                pointArray[i] -= pos;
            }

            mesh.vertices = pointArray;

            var vertLength = mesh.vertices.Length - 1;
            var indices = new int[vertLength * 3];

            // Each adjacent pair of rim points forms a triangle with the centre; with 5 rim
            // points, vertLength is 5, giving (0,1,5) through (4,0,5).
            for (int i = 0; i < vertLength; i++)
            {
                var curr = i;
                var next = (i + 1) % vertLength;

                // With a cone, the wrap-around triangle is skipped so the wedge is not closed
                // across its back; its slot stays all zeros.
                if (limitAngle && next == 0)
                {
                    continue;
                }

                indices[i * 3] = curr;
                indices[i * 3 + 1] = next;
                indices[i * 3 + 2] = vertLength;
            }
            mesh.vertices[vertLength] = Vector3.zero;
            mesh.triangles = indices;


            return mesh;
        }

        /// <summary>
        /// Position and rotation are restored but not scale; prevPos is left unchanged, so the next
        /// Update sees a move and runs UpdateLight.
        /// </summary>
        public void ResetTransform()
        {
            transform.position = firstPos;
            transform.rotation = firstRot;
            meshFilter.mesh = GetMesh();
        }

        /// <summary>
        /// Scales each rim point by accuracy, keeping the sorted order so the polygon follows the
        /// mesh rim.
        /// </summary>
        private static List<ClipperLib.IntPoint> GetPolygon(List<Vector3> points)
        {
            var polyPoints = new List<ClipperLib.IntPoint>(points.Count);

            foreach (var point in points)
            {
                polyPoints.Add(new ClipperLib.IntPoint(point.x * LightsourcesManager.accuracy, point.y * LightsourcesManager.accuracy));
            }
            return polyPoints;
        }        

        private List<Vector3> GetAllPoints()
        {
            var list = new List<Vector3>();
            foreach (var platform in LightsourcesManager.platforms)
            {
                foreach (var p in platform.points)
                {
                    // Platform-local vertices go to world space by scale, then rotation, then
                    // translation.
                    var point = p;
                    point.x *= platform.transform.localScale.x;
                    point.y *= platform.transform.localScale.y;
                    point = platform.transform.localRotation * point;
                    point += (Vector2)platform.transform.position;

                    list.AddRange(GetIntersections(point));
                }
            }

            var cam = Camera.main;
            var camWidth = cam.pixelWidth;
            var camHeight = cam.pixelHeight;

            // The four screen corners are targeted so light reaches the screen edge where no
            // platform blocks it.
            list.AddRange(GetIntersections(cam.ScreenToWorldPoint(new Vector2(0, 0))));
            list.AddRange(GetIntersections(cam.ScreenToWorldPoint(new Vector2(0, camHeight))));
            list.AddRange(GetIntersections(cam.ScreenToWorldPoint(new Vector2(camWidth, camHeight))));
            list.AddRange(GetIntersections(cam.ScreenToWorldPoint(new Vector2(camWidth, 0))));

            if (limitAngle)
            {
                // Cone edges are cast at plus and minus angle from local down so the wedge border
                // is exact.
                var left = Physics2D.Raycast(transform.position, Quaternion.Euler(0, 0, angle) * transform.TransformDirection(Vector3.down), Mathf.Infinity, layerMask);
                list.Add(left.point);
                var right = Physics2D.Raycast(transform.position, Quaternion.Euler(0, 0, -angle) * transform.TransformDirection(Vector3.down), Mathf.Infinity, layerMask);
                list.Add(right.point);
            }           

            return list;
        }

        private IList<Vector3> GetIntersections(Vector2 worldPoint)
        {
            var direction = worldPoint - (Vector2)transform.position;
            IList<Vector3> points = new List<Vector3>(3);

            for (int i = -1; i <= 1; i++)
            {
                // Three rays at -0.1, 0 and +0.1 degrees let a ray grazing a corner also reach the
                // surface behind it; each reaches at most 100 units.
                var hit = Physics2D.Raycast(transform.position, Quaternion.Euler(0f, 0f, 0.1f * i) * direction, 100, layerMask);
                // With a cone, hits outside it are dropped, so a target yields zero to three
                // points.
                if (limitAngle && !CheckAngleLimit(hit.point))
                {
                    continue;
                }
                else
                {
                    points.Add(hit.point);
                }
            }

            return points;
        }

        private void DrawPointOrderDebug(List<Vector3> points)
        {
            for (int i = 0; i < points.Count; i++)
            {
                // Hue runs across the index range, so the drawn lines show the sort order around
                // the source.
                var color = Color.HSVToRGB(1f / (points.Count - 1) * i, 1f, 1f);
                Debug.Log(string.Format("{0}: {1}", i, color));

                Debug.DrawLine(transform.position, points[i], color);
            }
        }

        private bool CheckAngleLimit(Vector2 point)
        {
            var normal = transform.TransformDirection(Vector2.down);
            var direction = point - (Vector2)transform.position;

            // True when the direction to the point is within angle degrees of local down.
            return Vector2.Angle(normal, direction) <= angle;
        }

        /// <summary>
        /// Sorts points by decreasing signed angle from local down, so the rim runs clockwise
        /// around the source.
        /// </summary>
        private class Vector3AngleComparer : IComparer<Vector3>
        {
            private Transform transform;

            public Vector3AngleComparer(Transform transform)
            {
                this.transform = transform;
            }            

            public int Compare(Vector3 x, Vector3 y)
            {
                var normal = transform.TransformDirection(Vector2.down);
                var a = Vector2.SignedAngle(normal, x - transform.position);
                var b = Vector2.SignedAngle(normal, y - transform.position);
                if (a > b)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }

        private bool CheckBallInLight()
        {
            // While physics runs, the ball never blocks a move.
            if (!GameManager.IsPhysicsPaused)
            {
                return true;
            }

            var ball = Ball.rigid;
            if (ball != null)
            {
                foreach (var dir in directions)
                {
                    // Each test point lies on the ball's edge at 90% of radius times localScale.x;
                    // one unlit point fails the whole check. Without a ball rigidbody the check
                    // passes.
                    var worldPoint = (Vector2)ball.transform.position + dir * ball.transform.localScale.x * Ball.radius * CLAMP_TOLERANCE;
                    worldPoint *= LightsourcesManager.accuracy;

                    if (!LightsourcesManager.IsPointInLight(new ClipperLib.IntPoint(worldPoint.x, worldPoint.y)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
