// Stand-in for Unity's immediate-mode GUI (UnityEngine.IMGUIModule). Nothing is drawn: every control
// drawn in a frame is recorded in GUI.Drawn, and that record is the screen. The frame's click, wheel
// turn and typed text from Host reach the controls the way IMGUI hands them on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>One control as drawn: its kind, screen rect, text or value, and its style's background colour.</summary>
    public record DrawnControl(string Kind, Rect Rect, string Text, Color? Background);

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D? background { get; set; }

        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            onNormal = other.onNormal.Copy();
            onHover = other.onHover.Copy();
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; set; } = new();
        public GUIStyleState hover { get; set; } = new();
        public GUIStyleState active { get; set; } = new();
        public GUIStyleState focused { get; set; } = new();
        public GUIStyleState onNormal { get; set; } = new();
        public GUIStyleState onHover { get; set; } = new();

        /// <summary>The height of the text wrapped to width, taking a glyph as half the font size wide.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            float size = fontSize > 0 ? fontSize : 12f;
            string text = richText ? Regex.Replace(content.text, "<[^>]*>", "") : content.text;
            int perLine = wordWrap ? Math.Max(1, (int)(width / (size * 0.5f))) : int.MaxValue;
            int lines = text.Split('\n').Sum(line => Math.Max(1, (line.Length + perLine - 1) / perLine));
            return lines * size * 1.4f;
        }
    }

    public class GUISkin
    {
        public GUIStyle box { get; } = new();
        public GUIStyle label { get; } = new();
        public GUIStyle button { get; } = new();
        public GUIStyle toggle { get; } = new();
        public GUIStyle textField { get; } = new();
    }

    public static class GUI
    {
        private static readonly Stack<(Vector2 offset, Rect clip)> views = new();
        private static readonly Rect screen = new(0f, 0f, Screen.width, Screen.height);
        private static Vector2 offset;
        private static Rect clip;
        private static bool clickUsed;
        private static bool wheelUsed;
        private static int textFields;
        private static int focusedField;
        private static bool selectAll;

        /// <summary>The screen: every control drawn in the last frame, in drawing order.</summary>
        public static List<DrawnControl> Drawn { get; } = new();

        public static GUISkin skin { get; } = new();
        public static bool enabled { get; set; }
        public static int depth { get; set; }

        internal static void Reset()
        {
            focusedField = -1;
            BeginFrame();
        }

        internal static void BeginFrame()
        {
            Drawn.Clear();
            views.Clear();
            offset = default;
            clip = screen;
            enabled = true;
            clickUsed = false;
            wheelUsed = false;
            textFields = 0;
            // A click anywhere takes the keyboard focus away; a click on a text field gives it back.
            if (Host.click.frame == Time.frameCount)
            {
                focusedField = -1;
            }
        }

        public static void Box(Rect position, string text, GUIStyle style) => Record("Box", Place(position), text, style);

        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", Place(position), text, style);

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Rect at = Place(position);
            Record("Button", at, text, style);
            return Clicked(at);
        }

        public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
        {
            Rect at = Place(position);
            if (Clicked(at))
            {
                value = !value;
            }
            Record("Toggle", at, (value ? "[x]" : "[ ]") + text, style);
            return value;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            Rect at = Place(position);
            if (Clicked(at))
            {
                value = Mathf.Clamp(leftValue + (Host.click.at.x - at.x) / at.width * (rightValue - leftValue), leftValue, rightValue);
            }
            Record("Slider", at, value.ToString("0.####", CultureInfo.InvariantCulture), null);
            return value;
        }

        /// <summary>A click focuses the field with its text selected; typed text replaces the selection, then appends.</summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            Rect at = Place(position);
            int id = textFields++;
            if (Clicked(at))
            {
                focusedField = id;
                selectAll = true;
            }
            if (focusedField == id && enabled && Host.typed.frame == Time.frameCount)
            {
                text = selectAll ? Host.typed.text : text + Host.typed.text;
                selectAll = false;
                if (text.Length > maxLength)
                {
                    text = text.Substring(0, maxLength);
                }
            }
            Record("TextField", at, text, style);
            return text;
        }

        /// <summary>Controls inside are placed relative to viewRect, shifted by the scroll position and clipped to position.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            Rect at = Place(position);
            if (!wheelUsed && Host.wheel.frame == Time.frameCount && at.Contains(Host.wheel.at) && clip.Contains(Host.wheel.at))
            {
                scrollPosition.y += Host.wheel.delta;
                wheelUsed = true;
            }
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, viewRect.height - position.height));
            views.Push((offset, clip));
            offset = new Vector2(at.x - viewRect.x - scrollPosition.x, at.y - viewRect.y - scrollPosition.y);
            clip = at;
            return scrollPosition;
        }

        public static void EndScrollView() => (offset, clip) = views.Pop();

        private static Rect Place(Rect position) => new(position.x + offset.x, position.y + offset.y, position.width, position.height);

        private static void Record(string kind, Rect at, string text, GUIStyle? style)
        {
            if (clip.Overlaps(at))
            {
                Drawn.Add(new DrawnControl(kind, at, text, style?.normal.background?.GetPixel(0, 0)));
            }
        }

        /// <summary>The frame's click, if it falls on this control where it shows and nothing took it first.</summary>
        private static bool Clicked(Rect at)
        {
            if (!enabled || clickUsed || Host.click.frame != Time.frameCount || !at.Contains(Host.click.at) || !clip.Contains(Host.click.at))
            {
                return false;
            }
            return clickUsed = true;
        }
    }
}
