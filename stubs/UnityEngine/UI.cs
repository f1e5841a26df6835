// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Holds the canvas reference resolution; nothing is scaled.</summary>
    public class CanvasScaler : MonoBehaviour
    {
        [field: SerializeField]
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    /// <summary>
    /// A scroll view's data: content, viewport, allowed directions and scrollbars. Each frame it
    /// keeps each scrollbar's size at viewport length / content length along its axis (at most 1,
    /// and 1 when the content has no length). Nothing moves.
    /// </summary>
    public class ScrollRect : MonoBehaviour
    {
        [field: SerializeField]
        public RectTransform content { get; set; }

        /// <summary>When null, the ScrollRect's own RectTransform is the viewport.</summary>
        [field: SerializeField]
        public RectTransform viewport { get; set; }

        [field: SerializeField]
        public bool horizontal { get; set; } = true;

        [field: SerializeField]
        public bool vertical { get; set; } = true;

        [field: SerializeField]
        public Scrollbar horizontalScrollbar { get; set; }

        [field: SerializeField]
        public Scrollbar verticalScrollbar { get; set; }

        void Update()
        {
            RectTransform view = viewport != null ? viewport : transform as RectTransform;
            if (content == null || view == null)
            {
                return;
            }
            Vector2 viewSize = view.rect.size;
            Vector2 contentSize = content.rect.size;
            if (horizontalScrollbar != null)
            {
                horizontalScrollbar.size = BarSize(viewSize.x, contentSize.x);
            }
            if (verticalScrollbar != null)
            {
                verticalScrollbar.size = BarSize(viewSize.y, contentSize.y);
            }
        }

        static float BarSize(float viewLength, float contentLength)
        {
            return contentLength <= 0f ? 1f : Mathf.Min(1f, viewLength / contentLength);
        }
    }

    /// <summary>A scrollbar's value and handle size, both within 0..1.</summary>
    public class Scrollbar : MonoBehaviour
    {
        [SerializeField]
        float valueSetting;
        [SerializeField]
        float sizeSetting = 0.2f;

        public float value
        {
            get { return valueSetting; }
            set { valueSetting = Mathf.Clamp01(value); }
        }

        public float size
        {
            get { return sizeSetting; }
            set { sizeSetting = Mathf.Clamp01(value); }
        }
    }

    [Serializable]
    public class RectOffset
    {
        [field: SerializeField]
        public int left { get; set; }

        [field: SerializeField]
        public int right { get; set; }

        [field: SerializeField]
        public int top { get; set; }

        [field: SerializeField]
        public int bottom { get; set; }
    }

    /// <summary>Layout settings only; nothing is laid out.</summary>
    public abstract class LayoutGroup : MonoBehaviour
    {
        [SerializeField]
        RectOffset paddingSetting = new RectOffset();

        /// <summary>Never null.</summary>
        public RectOffset padding
        {
            get { return paddingSetting; }
            set { paddingSetting = value ?? new RectOffset(); }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [field: SerializeField]
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [field: SerializeField]
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        [field: SerializeField]
        public Vector2 spacing { get; set; } = Vector2.zero;
    }

    /// <summary>Size wishes of a layout child; -1 means none.</summary>
    public class LayoutElement : MonoBehaviour
    {
        [field: SerializeField]
        public float minWidth { get; set; } = -1f;

        [field: SerializeField]
        public float minHeight { get; set; } = -1f;
    }

    /// <summary>Base of what would be drawn; nothing is.</summary>
    public abstract class Graphic : MonoBehaviour
    {
    }

    public class Image : Graphic
    {
        [field: SerializeField]
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        [field: SerializeField]
        public string text { get; set; } = "";
    }

    /// <summary>A button; the host presses it by invoking onClick.</summary>
    public class Button : MonoBehaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        ButtonClickedEvent onClickEvent = new ButtonClickedEvent();

        /// <summary>Never null.</summary>
        public ButtonClickedEvent onClick
        {
            get { return onClickEvent; }
            set { onClickEvent = value ?? new ButtonClickedEvent(); }
        }
    }
}
