/*
 * Keeps an object on a circular arc centred on this transform, spread evenly either side of its
 * local right axis, and draws that arc with the LineRenderer. Setup waits for the GameAwake event.
 * Init then sizes the renderer and calls DrawLine. GetClosestPoint projects a point onto the
 * circle and clamps it to the arc's ends. Move snaps an object to that point, while MoveTo
 * advances it toward the point by one step per call, and both then turn the object so its local
 * down faces the centre. MoveTo stores angleSpeed, and Comp reads it.
 */
using UnityEngine;
using System;

namespace ShadowPlay
{
    [RequireComponent(typeof(LineRenderer))]
    public class ArcPath : Path
    {
        /// <summary>
        /// （曲線）何度の輪を描くか。
        /// <para> isLoopがTrueの時無視されます。</para>
        /// </summary>
        [Range(0.1f, 360f)]
        public float angle = 180f;

        /// <summary>
        /// 円弧の半径
        /// </summary>
        public float radius = 3f;

        /// <summary>
        /// 描画の滑らかさ
        /// </summary>
        public int vertCount = 40;

        /// <summary>
        /// ループするパスならTrue
        /// </summary>
        public bool isLoop = false;

        /// <summary>
        /// Set only in Init, so DrawLine must not run before GameAwake has fired.
        /// </summary>
        private LineRenderer renderer;
        /// <summary>
        /// Angular step rate in radians, speed divided by radius; for example, speed 6 on radius 3
        /// gives 2.
        /// </summary>
        private float angleSpeed;

        /// <summary>
        /// 線を描画する
        /// </summary>
        private void Awake()
        {
            EventManager.AddListener(EventType.GameAwake, Init);
        }
        private void Init(EventType eventType, Component sender = null, params object[] param)
        {
            // A loop always covers the whole circle, overriding whatever angle was set.
            if (isLoop)
                angle = 360f;
            renderer = GetComponent<LineRenderer>();
            renderer.widthMultiplier = LineWidth;
            renderer.loop = isLoop;
            // vertCount segments need one more point than segments; for example, 40 segments give
            // 41 points from one end of the arc to the other.
            renderer.positionCount = vertCount + 1;

            DrawLine();
        }

        public override Vector3 GetClosestPoint(Vector3 position)
        {
            //指定したパスに一番近い点を求める
            Vector3 dir = (Vector2)(position - transform.position);
            // Dropping z and scaling the direction to the radius projects the point onto the
            // circle; a point exactly at the centre has no direction and stays at the centre.
            dir = dir.normalized * radius;

            //その角度が描かれた線の範囲外ならば
            float relativeAngle = Vector2.SignedAngle(transform.TransformDirection(Vector2.right), dir);
            // The arc spans plus or minus angle/2; for example, with angle 180 a point at 120
            // degrees is outside, so it is rotated by 90 - 120 = -30 degrees onto the +90 end.
            if (Mathf.Abs(relativeAngle) > angle / 2f)
            {
                //近い点は端っこ
                dir = Quaternion.Euler(0, 0, Mathf.Sign(relativeAngle) * angle / 2f - relativeAngle) * dir;
            }

            dir += transform.position;
            dir.z = 0;

            return dir;
        }
        public override void DrawLine()
        {
            // Starts at -angle/2 in radians; for example, 180 degrees gives -π/2.
            float radian = angle * Mathf.Deg2Rad * -0.5f;
            // The step is the full arc divided by vertCount; 180 degrees over 40 gives π/40, so
            // the last point lands on +π/2.
            float rSpeed = radian * 2 * -1f / vertCount;

            for (int i = 0; i < vertCount + 1; i++)
            {
                Vector3 pos = new Vector3(Mathf.Cos(radian), Mathf.Sin(radian)) * radius;
                // Rotating by this transform makes the drawn arc turn with the path object.
                pos = transform.rotation * pos;
                renderer.SetPosition(i, transform.position + pos);

                radian += rSpeed;
            }
        }

        /// <summary>
        /// 与えられた座標を元に移動
        /// </summary>
        /// <param name="obj">対象</param>
        /// <param name="pos">位置</param>
        public override void Move(Transform obj, Vector3 pos)
        {
            //一番近い位置
            Vector3 dir = GetClosestPoint(pos);
            dir.z = obj.position.z;

            obj.position = dir;

            //それに合わせて再回転
            float relativeAngle = Vector2.SignedAngle(obj.TransformDirection(Vector3.down), transform.position - obj.position);
            obj.Rotate(0, 0, relativeAngle);
        }
        public override void MoveTo(Transform obj, Vector3 pos, float speed)
        {
            //位置はそのまま
            float z = obj.position.z;

            //パスを元にした各速度を計算
            angleSpeed = speed / radius;

            Vector3 dir = GetClosestPoint(pos);

            //まず、現在の角度と最終的な角度を獲得
            float nowAngle = Mathf.Deg2Rad * Vector2.SignedAngle(
            transform.TransformDirection(Vector2.right),
            obj.transform.position - transform.position);

            float newAngle = Mathf.Deg2Rad * Vector2.SignedAngle(
            transform.TransformDirection(Vector2.right),
            dir - transform.position);

            //角度差により符号を確定
            int sign = Math.Sign(newAngle - nowAngle);

            //ループの場合、最短距離を探す（角度差が3.1415以上なら反対向き
            if (isLoop)
            {
                // On a loop the angles wrap at ±π, so a gap larger than π is shorter the other way
                // round; for example, going from 170 to -170 degrees is a 340 degree gap, and
                // flipping the sign moves 20 degrees instead.
                float difference = newAngle - nowAngle;
                if (Mathf.Abs(difference) > Mathf.PI)
                    sign *= -1;
            }

            //次の角度を求める
            float nextAngle = nowAngle + sign * angleSpeed * CONST_DELTATIME;

            //過ぎていたら戻す
            if (!Comp(nextAngle, newAngle, sign))
                nextAngle = newAngle;

            //位置を補正
            Vector3 nextPos = transform.rotation * new Vector3(
            Mathf.Cos(nextAngle), Mathf.Sin(nextAngle)).normalized * radius;

            nextPos += transform.position;
            nextPos.z = z;

            obj.position = nextPos;

            //回転を補正
            float relativeAngle = Vector2.SignedAngle(obj.TransformDirection(Vector3.down), transform.position - obj.position);
            obj.Rotate(0, 0, relativeAngle);
        }

        /// <summary>
        /// 大小比較(右回りも左回りも対応)
        /// </summary>
        private bool Comp(float start, float end, int sign)
        {
            //ループ時は回りくどい方法で確認する
            if (isLoop)
            {
                // The remaining gap is measured in the direction of travel; when the raw gap
                // exceeds π it wraps to 2π minus its size. The result is true only while more than
                // one further step is left.
                float angle = end - start;

                if (Mathf.Abs(angle) > Mathf.PI)
                    angle = sign * (2f * Mathf.PI - Mathf.Abs(angle));

                return angleSpeed * CONST_DELTATIME < sign * angle;
            }
            else
                return sign * start < sign * end;
        }
    }
}
