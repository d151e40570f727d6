/*
 * A one-shot switch. On the first "ball" trigger it disables its linked wall colliders and their
 * highlight sprites, shows its enabled sprite, lets the idle animation finish its current cycle
 * and posts PlatformChange. On GameAwake, Init takes its color from ColorSaver by colorId, tints
 * the switch, the wall sprites and the wall outlines, and fits each outline and sprite to its
 * wall's scale. Reset, registered with GameManager, restores the looping animation and the walls.
 */
using UnityEngine;
using ShadowPlay.Util;


namespace ShadowPlay
{
    public class Switch : MonoBehaviour
    {
        /// <summary>
        /// Overwritten in Init from colorId, so a value set elsewhere does not survive GameAwake.
        /// </summary>
        [HideInInspector]
        public Color switchColor;
        [HideInInspector]
        public int selectedColorIndex;
        [HideInInspector]
        public int colorId;

        /// <summary>
        /// Each wall needs a first child with a LineRenderer, and that child needs a first child
        /// with a SpriteRenderer.
        /// </summary>
        public PolygonCollider2D[] attachedWalls;

        new private Animation animation;
        private SpriteRenderer[] wallEnabledSprites;
        private SpriteRenderer switchEnabledSprite;
        private bool activated = false;

        void Awake()
        {
            EventManager.AddListener(EventType.GameAwake, Init);
           
        }

        void Init(EventType eventType, Component sender = null, params object[] param)
        {
            GameManager.AddResetFunc(this.Reset);

            animation = GetComponent<Animation>();

            switchColor = ColorSaver.GetColor(colorId);

            switchEnabledSprite = transform.GetChild(0).GetComponent<SpriteRenderer>();
            switchEnabledSprite.enabled = false;
            switchEnabledSprite.color = switchColor;
            GetComponent<SpriteRenderer>().color = switchColor;

            wallEnabledSprites = new SpriteRenderer[attachedWalls.Length];
            for (int i = 0; i < attachedWalls.Length; i++)
            {
                // The sprite array must be filled before AdjustWallSize, which indexes it in step
                // with attachedWalls.
                wallEnabledSprites[i] = attachedWalls[i].transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>();
                wallEnabledSprites[i].color = switchColor;
                wallEnabledSprites[i].enabled = true;
                wallEnabledSprites[i].transform.parent.GetComponent<LineRenderer>().startColor = switchColor;
                wallEnabledSprites[i].transform.parent.GetComponent<LineRenderer>().endColor = switchColor;
            }

            AdjustWallSize();
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("ball") && !activated)
            {
                SoundPlayer.PlaySFX(SFX.SwitchPass);
                // Wrapping the time into one cycle and switching to Once lets the current cycle
                // play out and stop instead of looping.
                animation["SwitchIdle"].time %= animation["SwitchIdle"].length;
                animation.wrapMode = WrapMode.Once;
                activated = true;
                switchEnabledSprite.enabled = true;

                foreach (var w in attachedWalls)
                {
                    w.enabled = false;
                }
                foreach (var s in wallEnabledSprites)
                {
                    s.enabled = false;
                }
                EventManager.PostNotification(EventType.PlatformChange, this);
            }
        }

        /// <summary>
        /// The outline child is counter-scaled by the inverse of the wall scale, so its points and
        /// the sprite size can be given in wall units. Corners are inset by half the line width so
        /// the stroke stays inside. Example: scale (4,2) and width 0.2 give x = 1.9 and y = 0.9, so
        /// the corners are (±1.9, ±0.9), and the sprite size is (4,2).
        /// </summary>
        private void AdjustWallSize()
        {
            for (int i = 0; i < attachedWalls.Length; i++)
            {
                var size = attachedWalls[i].transform.localScale;
                var lineRenderer = attachedWalls[i].transform.GetChild(0).GetComponent<LineRenderer>();
                lineRenderer.transform.localScale = new Vector3(1 / size.x, 1 / size.y, 1);
                wallEnabledSprites[i].transform.localScale = new Vector3(1, 1, 1);
                float x = (size.x - lineRenderer.startWidth) / 2;
                float y = (size.y - lineRenderer.startWidth) / 2;
                lineRenderer.SetPosition(0, new Vector3(x, y, 0));
                lineRenderer.SetPosition(1, new Vector3(-x, y, 0));
                lineRenderer.SetPosition(2, new Vector3(-x, -y, 0));
                lineRenderer.SetPosition(3, new Vector3(x, -y, 0));
                wallEnabledSprites[i].size = size;
            }
        }
        /// <summary>
        /// Undoes the trigger: idle loops again, the switch can fire again and the walls and their
        /// sprites return.
        /// </summary>
        private void Reset()
        {
            animation.wrapMode = WrapMode.Loop;
            animation.Play();
            activated = false;
            switchEnabledSprite.enabled = false;

            foreach (var w in attachedWalls)
            {
                w.enabled = true;
            }
            foreach (var s in wallEnabledSprites)
            {
                s.enabled = true;
            }
        }
    }
}
