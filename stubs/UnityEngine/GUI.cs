// Stands in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIContent): nothing is drawn; each
// label, box and button of a frame's OnGUI is recorded for the host (UnityEngineHost.Engine.Drawn), and the host
// clicks a button by its number for the next frame (Engine.Click).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngineHost;

namespace UnityEngine
{
    public static class GUI
    {
        internal static List<GuiItem> drawn = new List<GuiItem>(), lastDrawn = new List<GuiItem>();
        internal static int click, clickNext, number;
        static GUISkin currentSkin;

        internal static void BeginFrame() { drawn = new List<GuiItem>(); number = 0; clickNext = click; click = 0; }
        internal static void EndFrame() { lastDrawn = drawn; clickNext = 0; }
        internal static void ResetState()
        {
            drawn = new List<GuiItem>(); lastDrawn = drawn; click = clickNext = number = 0;
            currentSkin = null; enabled = true; color = contentColor = backgroundColor = Color.white;
        }
        internal static void Draw(string kind, string text) { drawn.Add(new GuiItem { Kind = kind, Text = text ?? "" }); }
        // A clickable control: numbered while enabled; true when the host clicked that number.
        internal static bool Clickable(string kind, string text)
        {
            var item = new GuiItem { Kind = kind, Text = text ?? "", Number = enabled ? ++number : 0 };
            drawn.Add(item);
            return item.Number > 0 && item.Number == clickNext;
        }

        public static GUISkin skin { get { return currentSkin ?? (currentSkin = new GUISkin()); } set { currentSkin = value; } }
        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;

        public static void Label(Rect position, string text) { Draw("Label", text); }
        public static void Label(Rect position, string text, GUIStyle style) { Draw("Label", text); }
        public static void Label(Rect position, GUIContent content) { Draw("Label", content.text); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Draw("Label", content.text); }
        public static void Box(Rect position, string text) { Draw("Box", text); }
        public static void Box(Rect position, string text, GUIStyle style) { Draw("Box", text); }
        public static bool Button(Rect position, string text) { return Clickable("Button", text); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Clickable("Button", text); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Clickable("Button", content.text); }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            return scrollPosition;
        }
        public static void EndScrollView() { }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float value;
        internal GUILayoutOption(float value) { this.value = value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(maxWidth); }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Draw("Label", text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clickable("Button", text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.Clickable("Toggle", (value ? "[x] " : "[ ] ") + text) ? !value : value;
        }
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            int chosen = selected;
            for (int i = 0; i < texts.Length; i++)
                if (GUI.Clickable("Grid", (i == selected ? "(*) " : "( ) ") + texts[i])) chosen = i;
            return chosen;
        }
    }

    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public sealed class GUIStyle
    {
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name; alignment = other.alignment; fontSize = other.fontSize; wordWrap = other.wordWrap;
            contentOffset = other.contentOffset; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
        }
        public static implicit operator GUIStyle(string str) { return GUI.skin.FindStyle(str) ?? new GUIStyle { name = str }; }

        // A text size estimate: half the font size per character, 1.2 font sizes per line (13 when unset).
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13f;
            var lines = (content.text ?? "").Split('\n');
            return new Vector2(fixedWidth > 0f ? fixedWidth : lines.Max(l => l.Length) * size * 0.5f + padding.horizontal,
                fixedHeight > 0f ? fixedHeight : lines.Length * size * 1.2f + padding.vertical);
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle { name = "horizontalscrollbar", fixedHeight = 15f };
        public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle { name = "horizontalscrollbarthumb", fixedHeight = 15f };
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar", fixedWidth = 15f };
        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle { name = "verticalscrollbarthumb", fixedWidth = 15f };

        public GUIStyle FindStyle(string styleName)
        {
            return new[] { box, label, button, textField, toggle, horizontalScrollbar, horizontalScrollbarThumb, verticalScrollbar, verticalScrollbarThumb }
                .FirstOrDefault(s => string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
