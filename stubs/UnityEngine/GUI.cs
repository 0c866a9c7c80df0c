// Stand-in for Unity: immediate-mode GUI (OnGUI) and GL. Nothing is drawn; every string a GUI call
// draws in the Repaint pass is recorded, so the player can print the last frame's text.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's EventType has many more members and gives Repaint and Layout other numeric values.
    /// </summary>
    public enum EventType { Repaint, Layout }
    public sealed class Event
    {
        public static Event current { get; } = new Event();
        public EventType type { get; set; } = EventType.Layout;
    }

    /// <summary>
    /// Unity's TextAnchor has nine members, so MiddleCenter has a different numeric value there.
    /// </summary>
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum FontStyle { Normal, Bold }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { normal = { textColor = new Color(0.9f, 0.9f, 0.9f) } };
        public GUIStyle button { get; } = new GUIStyle { normal = { textColor = new Color(0.9f, 0.9f, 0.9f) }, alignment = TextAnchor.MiddleCenter };
    }

    public static class GUI
    {
        internal static readonly List<string> text = new List<string>();     // drawn this frame
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; private set; } = new GUISkin();
        internal static void Reset() { text.Clear(); }
        internal static void ResetState() { color = Color.white; skin = new GUISkin(); }
        static void Draw(string s) { if (Event.current.type == EventType.Repaint && !string.IsNullOrEmpty(s)) text.Add(s); }

        public static void Label(Rect position, string text, GUIStyle style) => Draw(text);
        public static void Box(Rect position, string text, GUIStyle style) => Draw(text);
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }
    }
}
