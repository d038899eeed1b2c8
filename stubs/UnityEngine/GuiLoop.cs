/*
 * Stand-in for Unity's IMGUI event dispatch (host driver, no Unity counterpart by this name).
 * Engine.Frame calls Run once a frame: each queued mouse event becomes a MouseDown / MouseDrag /
 * MouseMove / MouseUp pass, then one Layout and one Repaint pass follow. Every pass resets the
 * GUI state and calls OnGUI. The Repaint pass's draws are kept for the host (LastRepaint,
 * Describe). QueueClick lets the host press a button by its text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public static class GuiLoop
    {
        /// <summary>One thing the Repaint pass drew; Rect is in screen (GUI, top-left) coordinates.</summary>
        public sealed class DrawCall
        {
            public string Kind;          // window, label, button, box, texture
            public string Text;
            public Rect Rect;
            public int FontSize;
            public FontStyle FontStyle;
            public Color Color;          // text colour (GUI.color applied); the tint for textures
            public string State;         // "hover" / "active" for buttons drawn in that state
            public int WindowId;
            public Texture Texture;      // the texture drawn, or the style's background
            public Rect? TexCoords;
            public bool Clipped;         // lies wholly outside its window / area / scroll view

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder(Kind);
                if (Kind == "window") sb.Append(" #").Append(WindowId);
                if (Kind == "texture") sb.Append(' ').Append(Texture.width).Append('x').Append(Texture.height);
                if (Text.Length > 0) sb.Append(" '").Append(Text.Replace("\n", "\\n")).Append('\'');
                sb.Append(" @(").Append(Num(Rect.x)).Append(',').Append(Num(Rect.y)).Append(' ')
                    .Append(Num(Rect.width)).Append('x').Append(Num(Rect.height)).Append(')');
                if (Kind == "label" || Kind == "button" || (Kind == "box" && Text.Length > 0))
                {
                    sb.Append(" size=").Append(FontSize);
                    if (FontStyle != FontStyle.Normal) sb.Append(' ').Append(FontStyle.ToString().ToLowerInvariant());
                    sb.Append(" color=").Append(Col(Color));
                }
                if (Kind == "texture")
                {
                    if (TexCoords.HasValue)
                    {
                        Rect uv = TexCoords.Value;
                        sb.Append(" uv=(").Append(Num(uv.x)).Append(',').Append(Num(uv.y)).Append(' ')
                            .Append(Num(uv.width)).Append('x').Append(Num(uv.height)).Append(')');
                    }
                    if (Color != Color.white) sb.Append(" tint=").Append(Col(Color));
                }
                Color? fill = Fill(Texture);
                if (fill.HasValue) sb.Append(Kind == "texture" ? " px=" : " bg=").Append(Col(fill.Value));
                if (State != null) sb.Append(' ').Append(State);
                if (Clipped) sb.Append(" clipped");
                return sb.ToString();
            }

            // A 1x1 texture is a flat colour: show it.
            private static Color? Fill(Texture t)
            {
                Texture2D t2 = t as Texture2D;
                if (t2 == null || t2.width != 1 || t2.height != 1) return null;
                try { return t2.GetPixel(0, 0); } catch (InvalidOperationException) { return null; }
            }

            private static string Num(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

            private static string Col(Color c)
            {
                string s = string.Format(CultureInfo.InvariantCulture, "({0:F2},{1:F2},{2:F2}", c.r, c.g, c.b);
                if (c.a != 1f) s += string.Format(CultureInfo.InvariantCulture, ",{0:F2}", c.a);
                return s + ")";
            }
        }

        private struct QueuedMouse
        {
            public float X;
            public float Y;
            public string Action;
        }

        private static readonly Queue<QueuedMouse> MouseQueue = new Queue<QueuedMouse>();
        private static string _click;
        private static bool _running;

        /// <summary>The draws of the last Repaint pass, in drawing order.</summary>
        public static IReadOnlyList<DrawCall> LastRepaint { get; private set; } = new List<DrawCall>();

        /// <summary>
        /// Host hook: a mouse event at GUI coordinates (top-left origin) for the next frame; action
        /// is "down", "move" or "up" (left button).
        /// </summary>
        public static void QueueMouse(float x, float y, string action)
        {
            if (action != "down" && action != "move" && action != "up")
            {
                throw new ArgumentException("mouse action must be down, move or up: " + action);
            }
            MouseQueue.Enqueue(new QueuedMouse { X = x, Y = y, Action = action });
        }

        /// <summary>Host hook: the first button whose text contains text fires during the next frame.</summary>
        public static void QueueClick(string text)
        {
            _click = text;
        }

        /// <summary>Called by Engine.Frame once a frame; invokeOnGui calls every OnGUI.</summary>
        public static void Run(Action invokeOnGui)
        {
            _running = true;
            try
            {
                while (MouseQueue.Count > 0)
                {
                    QueuedMouse m = MouseQueue.Dequeue();
                    Input.SetMouse(new Vector3(m.X, Screen.height - m.Y, 0f));
                    EventType type;
                    switch (m.Action)
                    {
                        case "down":
                            Input.SetMouseButton(0, true);
                            type = EventType.MouseDown;
                            break;
                        case "up":
                            Input.SetMouseButton(0, false);
                            type = EventType.MouseUp;
                            break;
                        default:
                            type = Input.GetMouseButton(0) ? EventType.MouseDrag : EventType.MouseMove;
                            break;
                    }
                    Pass(type, invokeOnGui);
                    // A control that vanished while it held the mouse must not keep it.
                    if (type == EventType.MouseUp) GUIUtility.hotControl = 0;
                }
                Pass(EventType.Layout, invokeOnGui);
                Pass(EventType.Repaint, invokeOnGui);
            }
            finally
            {
                _running = false;
                _click = null;
            }
        }

        /// <summary>The last Repaint pass as text, one draw a line.</summary>
        public static string Describe()
        {
            return string.Join("\n", LastRepaint);
        }

        /// <summary>Used by buttons: true once for the first button whose text contains the queued text.</summary>
        internal static bool TakeClick(string buttonText)
        {
            if (!_running || _click == null || buttonText == null) return false;
            if (buttonText.IndexOf(_click, StringComparison.Ordinal) < 0) return false;
            _click = null;
            return true;
        }

        private static void Pass(EventType type, Action invokeOnGui)
        {
            Vector3 m = Input.mousePosition;
            Vector2 guiMouse = new Vector2(m.x, Screen.height - m.y);
            GuiState.BeginPass(Matrix4x4.identity);
            int clicks = type == EventType.MouseDown || type == EventType.MouseUp ? 1 : 0;
            Event.current = new Event(type, guiMouse, 0, clicks);
            List<DrawCall> recording = type == EventType.Repaint ? new List<DrawCall>() : null;
            GuiState.Recording = recording;
            try
            {
                invokeOnGui();
            }
            finally
            {
                GuiState.Recording = null;
                Event.current = null;
                if (recording != null) LastRepaint = recording;
            }
        }
    }
}
