// Stand-in for the uGUI visuals: Canvas, CanvasGroup, CanvasRenderer, Sprite, TextAnchor, Graphic, Text, Image and the
// layout components; they hold their state (text, colour, sprite, alignment, alpha) and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class Sprite : Object
    {
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which runs the pending layout and graphic updates of
        /// all canvases.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

    }

    public sealed class CanvasRenderer : Component
    {
        float alphaValue = 1f;

        public void SetAlpha(float alpha) => alphaValue = alpha;

    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => (RectTransform)transform;

    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";

        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; } = 14;

        // No font is rendered: the width is estimated from the text length.
        public float preferredWidth => text.Length * fontSize * 0.5f;

        public float preferredHeight => fontSize * 1.2f * (text.Split('\n').Length);
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }

    }

    public abstract class LayoutGroup : Behaviour
    {
        public TextAnchor childAlignment { get; set; }

        /// <summary>
        /// Lays nothing out here, unlike Unity, which places and sizes the children along this
        /// axis.
        /// </summary>
        public void SetLayoutHorizontal()
        {
        }

        public void SetLayoutVertical()
        {
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }

    public class LayoutElement : Behaviour
    {
        public float preferredHeight { get; set; } = -1f;

        public float preferredWidth { get; set; } = -1f;
    }
}
