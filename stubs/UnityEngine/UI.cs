// Stand-in for Unity's UI components (UnityEngine.UI) and button event: plain state, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 a, T1 b);

    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke()
        {
            foreach (var call in calls.ToArray())
                call();
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public RenderMode renderMode;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum OriginHorizontal
        {
            Left,
            Right
        }
        public Sprite sprite;
        public float fillAmount = 1;
        public int fillOrigin;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Material material;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        protected internal override void OnCloned(Component original) => onClick = new ButtonClickedEvent();
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class ScrollRect : Behaviour
    {
        public float horizontalNormalizedPosition;
        public RectTransform content;
    }

    /// <summary>
    /// A struct here, copied by value; Unity's RectOffset is a class in UnityEngine, shared by
    /// reference.
    /// </summary>
    public struct RectOffset
    {
        public int left, right;
    }

    public class LayoutGroup : Behaviour
    {
        public RectOffset padding;
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }
}
