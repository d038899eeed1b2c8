/*
 * The Feast Ledger's gilded look: a dark panel fill inside a double gold frame, gold title text
 * over a drop shadow, thin gold rules, and the text styles the ledger lays its body out with.
 * EnsureBuilt builds the styles once, during an OnGUI call; every font size adds the Feast Ledger
 * Font Size Delta setting. The fills are plain 1x1 textures stretched by GUI.DrawTexture.
 */
using UnityEngine;
using Fatty.Configuration;

namespace Fatty.Patches
{
    /// <summary>
    /// Styles, colours and drawing helpers shared by the Feast Ledger window.
    /// </summary>
    internal static class GiltFrameTheme
    {
        public static readonly Color Gold = new Color(0.83f, 0.66f, 0.29f, 1f);
        public static readonly Color GoldBright = new Color(1f, 0.86f, 0.45f, 1f);
        private static readonly Color GoldDim = new Color(0.52f, 0.40f, 0.17f, 1f);
        private static readonly Color PanelColor = new Color(0.07f, 0.055f, 0.035f, 0.94f);
        private static readonly Color ShadowColor = new Color(0f, 0f, 0f, 0.85f);
        private static readonly Color TextColor = new Color(0.92f, 0.87f, 0.74f, 1f);
        private static readonly Color NoteColor = new Color(0.66f, 0.60f, 0.48f, 1f);

        // Base font sizes; the Feast Ledger Font Size Delta is added to each, never going below 6.
        private const int TitleSize = 20;
        private const int HeaderSize = 15;
        private const int ValueSize = 13;
        private const int NoteSize = 12;
        private const int MinFontSize = 6;

        // The body starts below the title, its rule and the ▼ button (which ends at y = 62), keeps
        // clear of the frame at the sides, and ends above the resize grip (18..34 px from the bottom).
        private const float BodyTop = 72f;
        private const float BodySide = 20f;
        private const float BodyBottom = 38f;

        public static GUIStyle Title { get; private set; }
        public static GUIStyle Header { get; private set; }
        public static GUIStyle Value { get; private set; }
        public static GUIStyle Note { get; private set; }

        private static bool _built;
        private static Texture2D _fillTex;
        private static Texture2D _goldTex;
        private static Texture2D _goldDimTex;
        private static Texture2D _goldBrightTex;

        /// <summary>Builds the styles and textures on the first call.</summary>
        public static void EnsureBuilt()
        {
            if (_built) return;
            int delta = ConfigManager.feastLedgerFontSizeDelta.Value;

            _fillTex = FeastLedgerGui.MakeTex(PanelColor);
            _goldTex = FeastLedgerGui.MakeTex(Gold);
            _goldDimTex = FeastLedgerGui.MakeTex(GoldDim);
            _goldBrightTex = FeastLedgerGui.MakeTex(GoldBright);

            Title = MakeStyle(TitleSize + delta, Gold, true);
            Title.alignment = TextAnchor.MiddleLeft;
            Header = MakeStyle(HeaderSize + delta, Gold, true);
            Value = MakeStyle(ValueSize + delta, TextColor, false);
            Note = MakeStyle(NoteSize + delta, NoteColor, false);

            _built = true;
        }

        /// <summary>Paints the panel's dark fill over the whole rect.</summary>
        public static void DrawPanelFill(Rect r)
        {
            EnsureBuilt();
            GUI.DrawTexture(r, _fillTex);
        }

        /// <summary>
        /// A 2 px gold border 4 px in from the edge, a 1 px dim gold line inside it, and bright
        /// gold corner studs.
        /// </summary>
        public static void DrawFrame(Rect r)
        {
            EnsureBuilt();
            DrawBorder(r, 4f, 2f, _goldTex);
            DrawBorder(r, 9f, 1f, _goldDimTex);
            float s = 6f;
            GUI.DrawTexture(new Rect(r.x + 2f, r.y + 2f, s, s), _goldBrightTex);
            GUI.DrawTexture(new Rect(r.xMax - 2f - s, r.y + 2f, s, s), _goldBrightTex);
            GUI.DrawTexture(new Rect(r.x + 2f, r.yMax - 2f - s, s, s), _goldBrightTex);
            GUI.DrawTexture(new Rect(r.xMax - 2f - s, r.yMax - 2f - s, s, s), _goldBrightTex);
        }

        /// <summary>
        /// Draws the text twice: a dark copy offset by 1 px down and right, then the text itself in
        /// the style's own colour.
        /// </summary>
        public static void DrawShadowed(Rect r, string text, GUIStyle style)
        {
            Color textColor = style.normal.textColor;
            style.normal.textColor = ShadowColor;
            GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), text, style);
            style.normal.textColor = textColor;
            GUI.Label(r, text, style);
        }

        /// <summary>A thin gold rule filling the rect.</summary>
        public static void DrawRule(Rect r)
        {
            EnsureBuilt();
            GUI.DrawTexture(r, _goldTex);
        }

        /// <summary>The inset area of the panel, below the title, in which the body is laid out.</summary>
        public static Rect Body(Rect panel)
        {
            return new Rect(panel.x + BodySide, panel.y + BodyTop,
                            panel.width - 2f * BodySide, panel.height - BodyTop - BodyBottom);
        }

        // Four edges of thickness t, inset from the rect's border.
        private static void DrawBorder(Rect r, float inset, float t, Texture2D tex)
        {
            float x = r.x + inset, y = r.y + inset;
            float w = r.width - 2f * inset, h = r.height - 2f * inset;
            GUI.DrawTexture(new Rect(x, y, w, t), tex);
            GUI.DrawTexture(new Rect(x, y + h - t, w, t), tex);
            GUI.DrawTexture(new Rect(x, y, t, h), tex);
            GUI.DrawTexture(new Rect(x + w - t, y, t, h), tex);
        }

        private static GUIStyle MakeStyle(int fontSize, Color color, bool bold)
        {
            GUIStyle style = new GUIStyle
            {
                fontSize = Mathf.Max(MinFontSize, fontSize),
                padding = new RectOffset(2, 2, 2, 2),
            };
            if (bold) style.fontStyle = FontStyle.Bold;
            style.normal.textColor = color;
            return style;
        }
    }
}
