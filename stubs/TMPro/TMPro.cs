/*
 * Stand-in for TextMeshPro's text components (TMP_Text, TextMeshProUGUI) and the FontStyles and
 * TextAlignmentOptions enums. Nothing lays out glyphs; the components keep their values so the
 * HUD stand-in can print them.
 */
using System;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public bool enableAutoSizing { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
