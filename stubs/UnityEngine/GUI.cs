// Stand-in for Unity's engine (UnityEngine.GUI, GUILayout, GUIStyle, TextGenerator and their
// types): immediate-mode GUI calls draw nothing; a button is pressed only when a host or test has
// pressed its label (StandInPress), the next time it is drawn; styles hold their settings. A TextGenerator has no font to measure with, so it breaks lines only where the text
// has line breaks.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    public static partial class GUILayout
    {
        public static void Label(string text)
        {
        }

        static readonly List<string> s_pressed = new List<string>();

        /// <summary>
        /// Stand-in only: presses the button of the given label the next time it is drawn.
        /// </summary>
        public static void StandInPress(string text)
        {
            s_pressed.Add(text);
        }

        public static bool Button(string text)
        {
            return s_pressed.Remove(text);
        }

        public static void BeginVertical()
        {
        }

        public static void EndVertical()
        {
        }

        public static void Space(float pixels)
        {
        }
    }

    public sealed partial class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public sealed partial class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            richText = other.richText;
            normal.textColor = other.normal.textColor;
        }

        public GUIStyleState normal { get; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
    }

    public sealed partial class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleCenter = 4
    }

    /// <summary>
    /// What a UI text hands to a TextGenerator: the area to fit the text in.
    /// </summary>
    public partial struct TextGenerationSettings
    {
        public Vector2 generationExtents;
    }

    public partial struct UILineInfo
    {
        public int startCharIdx;
    }

    public sealed partial class TextGenerator
    {
        readonly List<UILineInfo> m_lines = new List<UILineInfo>();

        public int lineCount
        {
            get { return m_lines.Count; }
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_lines.Clear();
            m_lines.Add(new UILineInfo { startCharIdx = 0 });
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n')
                {
                    m_lines.Add(new UILineInfo { startCharIdx = i + 1 });
                }
            }
            return true;
        }

        public UILineInfo[] GetLinesArray()
        {
            return m_lines.ToArray();
        }
    }
}
