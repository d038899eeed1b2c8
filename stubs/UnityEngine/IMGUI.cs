/*
 * Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUILayoutUtility, GUIStyle, GUISkin,
 * GUIContent, Event, GUIUtility). Nothing is rendered: during a Repaint pass every label, button,
 * box, window and texture draw is recorded with its screen rect (GuiLoop.LastRepaint). Controls
 * react to Event.current as Unity's do (buttons grab hotControl on MouseDown and fire on MouseUp
 * inside their rect, DragWindow moves the current window), windows, areas and scroll views shift
 * the local coordinates and clip, and GUI.matrix maps GUI space to the screen. GUILayout places
 * controls one after another with sizes estimated from the style (about 0.55 x fontSize per
 * character, 1.4 x fontSize per line); a FlexibleSpace takes the room its group had left over
 * in the previous pass, as Unity's Layout pass measures it before the other events.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only these members exist here, while Unity's EventType also has KeyDown (4), KeyUp (5),
    /// ScrollWheel (6) and others, so those numbers are skipped.
    /// </summary>
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        Repaint = 7,
        Layout = 8,
        Ignore = 11,
        Used = 12
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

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

    public class Event
    {
        /// <summary>
        /// Internal, unlike Unity's public Event constructors, so events can only be created by
        /// code in this assembly.
        /// </summary>
        internal Event(EventType type, Vector2 mousePosition, int button, int clickCount)
        {
            this.type = type;
            rawType = type;
            this.mousePosition = mousePosition;
            this.button = button;
            this.clickCount = clickCount;
        }

        /// <summary>The event being processed; set by GuiLoop for each pass, null outside.</summary>
        public static Event current { get; internal set; }

        public EventType type { get; set; }

        /// <summary>The type before Use() (Used never shows here).</summary>
        public EventType rawType { get; }

        /// <summary>In the current GUI space (window, area and scroll offsets and GUI.matrix applied).</summary>
        public Vector2 mousePosition { get; set; }

        public int button { get; set; }
        public int clickCount { get; set; }

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public static class GUIUtility
    {
        /// <summary>Id of the control that owns the mouse (0 = none).</summary>
        public static int hotControl { get; set; }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent() : this("") { }

        public GUIContent(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Unity's GUIContent also carries a tooltip, which this stub lacks.
        /// </summary>
        public string text { get; set; }
        public Texture image { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }

        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    /// <summary>
    /// Only fixed Width and Height options exist in this stub, while Unity's GUILayout also offers
    /// MinWidth, MaxWidth, ExpandWidth and their height counterparts.
    /// </summary>
    public sealed class GUILayoutOption
    {
        internal readonly bool IsWidth;
        internal readonly float Value;

        internal GUILayoutOption(bool isWidth, float value)
        {
            IsWidth = isWidth;
            Value = value;
        }
    }

    public class GUIStyle
    {
        /// <summary>Size used when fontSize is 0 (the default font's size).</summary>
        internal const int DefaultFontSize = 13;

        public GUIStyle() { }

        /// <summary>A full copy: states and offsets are copied, not shared.</summary>
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            font = other.font;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            padding = other.padding.Copy();
            margin = other.margin.Copy();
            border = other.border.Copy();
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();

        internal int EffectiveFontSize => fontSize > 0 ? fontSize : DefaultFontSize;
        internal float CharWidth => 0.55f * EffectiveFontSize;
        internal float LineHeight => 1.4f * EffectiveFontSize;

        /// <summary>Unwrapped size of the text plus padding.</summary>
        internal Vector2 CalcSize(GUIContent content)
        {
            // Unity's GUIStyle.CalcSize is public and measures the font's glyphs, but here it is
            // internal and counts characters. For example, with fontSize 0 (so 13), a 10-character
            // line is 10 x 7.15 = 71.5 wide before padding.
            string[] lines = (content.text ?? "").Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * CharWidth + padding.horizontal, lines.Length * LineHeight + padding.vertical);
        }

        /// <summary>Height at the given width, breaking lines between words when wordWrap is on.</summary>
        internal float CalcHeight(GUIContent content, float width)
        {
            if (!wordWrap) return CalcSize(content).y;
            int perLine = Math.Max(1, (int)Math.Floor((width - padding.horizontal) / CharWidth));
            int lines = 0;
            foreach (string paragraph in (content.text ?? "").Split('\n'))
            {
                lines++;
                int col = 0;
                bool first = true;
                foreach (string word in paragraph.Split(' '))
                {
                    if (first) col = word.Length;
                    else if (col + 1 + word.Length <= perLine) col += 1 + word.Length;
                    else { lines++; col = word.Length; }
                    first = false;
                    while (col > perLine)
                    {
                        lines++;
                        col -= perLine;
                    }
                }
            }
            return lines * LineHeight + padding.vertical;
        }

        /// <summary>
        /// The state a control is drawn with: hover/active only when that state has a background,
        /// otherwise normal (Unity's rule).
        /// </summary>
        internal GUIStyleState StateFor(bool isHover, bool isActive, out string name)
        {
            if (isActive && active.background != null)
            {
                name = "active";
                return active;
            }
            if (isHover && hover.background != null)
            {
                name = "hover";
                return hover;
            }
            name = null;
            return normal;
        }
    }

    public class GUISkin
    {
        public GUIStyle button { get; set; }
        public GUIStyle box { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle window { get; set; }

        /// <summary>A plain dark skin shaped like Unity's built-in one.</summary>
        internal static GUISkin CreateDefault()
        {
            Color text = new Color(0.9f, 0.9f, 0.9f, 1f);
            GUIStyle label = new GUIStyle { padding = new RectOffset(2, 2, 1, 2), margin = new RectOffset(4, 4, 2, 2) };
            label.normal.textColor = text;

            GUIStyle button = new GUIStyle
            {
                padding = new RectOffset(6, 6, 3, 3),
                margin = new RectOffset(4, 4, 2, 2),
                border = new RectOffset(6, 6, 4, 4),
                alignment = TextAnchor.MiddleCenter
            };
            button.normal.textColor = text;
            button.normal.background = Solid(new Color(0.3f, 0.3f, 0.3f, 1f));
            button.hover.textColor = Color.white;
            button.hover.background = Solid(new Color(0.38f, 0.38f, 0.38f, 1f));
            button.active.textColor = Color.white;
            button.active.background = Solid(new Color(0.22f, 0.22f, 0.22f, 1f));

            GUIStyle box = new GUIStyle
            {
                padding = new RectOffset(4, 4, 4, 4),
                margin = new RectOffset(4, 4, 4, 4),
                border = new RectOffset(6, 6, 6, 6),
                alignment = TextAnchor.UpperCenter
            };
            box.normal.textColor = text;
            box.normal.background = Solid(new Color(0.1f, 0.1f, 0.1f, 0.6f));

            GUIStyle window = new GUIStyle
            {
                padding = new RectOffset(8, 8, 20, 8),
                border = new RectOffset(8, 8, 18, 8),
                alignment = TextAnchor.UpperCenter
            };
            window.normal.textColor = text;
            window.normal.background = Solid(new Color(0.15f, 0.15f, 0.15f, 0.9f));

            return new GUISkin { label = label, button = button, box = box, window = window };
        }

        private static Texture2D Solid(Color c)
        {
            Texture2D t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.hideFlags = HideFlags.HideAndDontSave;
            t.SetPixel(0, 0, c);
            t.Apply();
            return t;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>GUI space to screen. Setting it re-expresses Event.current.mousePosition, as Unity does.</summary>
        public static Matrix4x4 matrix
        {
            get => GuiState.Matrix;
            set => GuiState.SetMatrix(value);
        }

        /// <summary>
        /// This is read-only here and is always the dark skin from GUISkin.CreateDefault, built on
        /// first use, whereas Unity's GUI.skin can also be assigned.
        /// </summary>
        public static GUISkin skin => GuiState.Skin;

        /// <summary>Tints everything drawn (text colour and textures).</summary>
        public static Color color { get; set; } = Color.white;

        /// <summary>Calls func at once inside the window's clip; returns the rect, moved if it was dragged.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            // Unity queues the window and calls its function after the surrounding OnGUI code,
            // drawing it above ordinary controls. Here func runs at once, so the window's draws
            // land in the recording in call order, and controls drawn afterwards come after them.
            return GuiState.Window(id, clientRect, func, content, style);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return GuiState.Button(position, new GUIContent(text), style);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            GuiState.Record("label", text, position, style, style.normal, null);
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            GuiState.Record("box", content.text, position, style, style.normal, null);
        }

        public static void DragWindow(Rect position)
        {
            GuiState.DragWindow(position);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            GuiState.RecordTexture(position, image, null);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            GuiState.RecordTexture(position, image, texCoords);
        }
    }

    public static class GUILayout
    {
        /// <summary>A fixed area in the current coordinates; GUILayout fills it top to bottom.</summary>
        public static void BeginArea(Rect screenRect)
        {
            GuiState.BeginArea(screenRect);
        }

        public static void EndArea()
        {
            GuiState.EndArea();
        }

        /// <summary>Fills the rest of the current group; returns the scroll position, clamped to the content.</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            // Unity also draws scrollbars, which take part of the view when the content is larger.
            // None are reserved or recorded here, and with no ScrollWheel event, the position
            // changes only through the value passed in.
            return GuiState.BeginScrollView(scrollPosition, options);
        }

        public static void EndScrollView()
        {
            GuiState.EndScrollView();
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            GuiState.BeginGroup(true, options);
        }

        public static void EndHorizontal()
        {
            GuiState.EndGroup();
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect r = GuiState.LayoutRect(new GUIContent(text), style, options);
            GUI.Label(r, text, style);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIContent content = new GUIContent(text);
            Rect r = GuiState.LayoutRect(content, style, options);
            return GuiState.Button(r, content, style);
        }

        public static void Space(float pixels)
        {
            GuiState.Space(pixels, false);
        }

        public static void FlexibleSpace()
        {
            GuiState.Space(0f, true);
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption(true, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(false, height);
    }

    public static class GUILayoutUtility
    {
        /// <summary>Reserves a width x height slot (Width/Height options override) in the current group.</summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
        {
            return GuiState.ReserveFixed(width, height, options);
        }
    }

    /// <summary>The IMGUI machinery behind GUI/GUILayout: clips, layout groups, controls, recording.</summary>
    internal static class GuiState
    {
        private sealed class Clip
        {
            public Vector2 Origin;   // GUI-space position of the local (0,0)
            public Rect Visible;     // screen rect this clip lets through
        }

        private sealed class Group
        {
            public bool Horizontal;
            public Rect Rect;        // in the local coordinates of its clip; a size may be infinite
            public float Start;      // main-axis start (x for horizontal, y for vertical)
            public float Cursor;     // main-axis position of the next entry
            public float LastMargin; // trailing margin of the previous entry (margins collapse)
            public float Cross;      // largest extent across the main axis
            public int Key;          // n-th group of the pass: finds last pass's measurement
            public int Flex;         // FlexibleSpaces seen
            public float FlexEach;   // room each FlexibleSpace takes (from the last measurement)
        }

        private struct Measure
        {
            public Vector2 Natural;  // size without flexible space
            public int Flex;
        }

        private sealed class WindowContext
        {
            public int Id;
            public Rect Rect;
        }

        private static readonly List<Clip> Clips = new List<Clip>();
        private static readonly List<Group> Groups = new List<Group>();
        private static readonly Stack<WindowContext> Windows = new Stack<WindowContext>();
        private static readonly Dictionary<int, Measure> Measures = new Dictionary<int, Measure>();
        private static readonly RectOffset NoMargin = new RectOffset();
        private static int _nextControlId;
        private static int _nextGroupKey;
        private static Vector2 _dragStartMouse;
        private static Vector2 _dragStartPos;
        private static GUISkin _skin;

        internal static Matrix4x4 Matrix = Matrix4x4.identity;

        /// <summary>Non-null during a Repaint pass: where the draws go.</summary>
        internal static List<GuiLoop.DrawCall> Recording;

        internal static GUISkin Skin => _skin ??= GUISkin.CreateDefault();

        private static Vector2 Origin => Clips.Count > 0 ? Clips[Clips.Count - 1].Origin : Vector2.zero;

        private static Rect Visible => Clips.Count > 0 ? Clips[Clips.Count - 1].Visible : new Rect(0f, 0f, Screen.width, Screen.height);

        private static Group Top => Groups[Groups.Count - 1];

        /// <summary>Resets matrix, colour, clips, layout and control ids for a new pass.</summary>
        internal static void BeginPass(Matrix4x4 start)
        {
            Clips.Clear();
            Groups.Clear();
            Windows.Clear();
            Matrix = start;
            GUI.color = Color.white;
            _nextControlId = 0;
            _nextGroupKey = 0;
            Vector2 min = start.Unapply(Vector2.zero);
            Vector2 max = start.Unapply(new Vector2(Screen.width, Screen.height));
            PushGroup(false, new Rect(0f, 0f, max.x - min.x, max.y - min.y), ++_nextGroupKey);
        }

        internal static void SetMatrix(Matrix4x4 value)
        {
            Event e = Event.current;
            if (e != null)
            {
                Vector2 screen = Matrix.Apply(e.mousePosition + Origin);
                e.mousePosition = value.Unapply(screen) - Origin;
            }
            Matrix = value;
        }

        // ----- coordinates and clipping ------------------------------------------------------

        private static Rect ToScreen(Rect local)
        {
            Vector2 a = Matrix.Apply(new Vector2(local.x, local.y) + Origin);
            Vector2 b = Matrix.Apply(new Vector2(local.xMax, local.yMax) + Origin);
            return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        private static bool Overlaps(Rect a, Rect b)
        {
            return a.x < b.xMax && a.xMax > b.x && a.y < b.yMax && a.yMax > b.y;
        }

        private static Rect Intersect(Rect a, Rect b)
        {
            float x = Math.Max(a.x, b.x);
            float y = Math.Max(a.y, b.y);
            return new Rect(x, y, Math.Max(0f, Math.Min(a.xMax, b.xMax) - x), Math.Max(0f, Math.Min(a.yMax, b.yMax) - y));
        }

        /// <summary>The mouse is over the local rect and not clipped away.</summary>
        private static bool Hit(Rect local)
        {
            Event e = Event.current;
            if (e == null || !local.Contains(e.mousePosition)) return false;
            return Visible.Contains(Matrix.Apply(e.mousePosition + Origin));
        }

        /// <summary>Enters a clip at the local rect; contentShift moves its contents (scrolling).</summary>
        private static void PushClip(Rect local, Vector2 contentShift)
        {
            Vector2 before = Origin;
            Clip clip = new Clip
            {
                Origin = before + new Vector2(local.x, local.y) + contentShift,
                Visible = Intersect(Visible, ToScreen(local))
            };
            Clips.Add(clip);
            if (Event.current != null) Event.current.mousePosition -= clip.Origin - before;
        }

        private static void PopClip()
        {
            Vector2 inner = Origin;
            Clips.RemoveAt(Clips.Count - 1);
            if (Event.current != null) Event.current.mousePosition += inner - Origin;
        }

        // ----- layout -----------------------------------------------------------------------

        private static void PushGroup(bool horizontal, Rect rect, int key)
        {
            Measure m;
            Measures.TryGetValue(key, out m);
            Group g = new Group { Horizontal = horizontal, Rect = rect, Key = key };
            g.Start = g.Cursor = horizontal ? rect.x : rect.y;
            float room = horizontal ? rect.width : rect.height;
            float natural = horizontal ? m.Natural.x : m.Natural.y;
            if (m.Flex > 0 && !float.IsInfinity(room)) g.FlexEach = Math.Max(0f, room - natural) / m.Flex;
            Groups.Add(g);
        }

        /// <summary>Closes the top group, stores its measurement and returns the size it used.</summary>
        private static Vector2 PopGroup()
        {
            Group g = Top;
            Groups.RemoveAt(Groups.Count - 1);
            float used = g.Cursor + g.LastMargin - g.Start;
            float natural = used - g.FlexEach * g.Flex;
            Measures[g.Key] = new Measure
            {
                Natural = g.Horizontal ? new Vector2(natural, g.Cross) : new Vector2(g.Cross, natural),
                Flex = g.Flex
            };
            return g.Horizontal ? new Vector2(used, g.Cross) : new Vector2(g.Cross, used);
        }

        /// <summary>Top-left of the next entry in the group (before its own margins).</summary>
        private static Vector2 NextSlot(Group g)
        {
            return g.Horizontal
                ? new Vector2(g.Cursor + g.LastMargin, g.Rect.y)
                : new Vector2(g.Rect.x, g.Cursor + g.LastMargin);
        }

        /// <summary>Places a w x h entry with the given margins and advances the group.</summary>
        private static Rect Reserve(float w, float h, RectOffset margin)
        {
            Group g = Top;
            Rect r;
            if (g.Horizontal)
            {
                r = new Rect(g.Cursor + Math.Max(g.LastMargin, margin.left), g.Rect.y + margin.top, w, h);
                g.Cursor = r.xMax;
                g.LastMargin = margin.right;
                g.Cross = Math.Max(g.Cross, r.yMax + margin.bottom - g.Rect.y);
            }
            else
            {
                r = new Rect(g.Rect.x + margin.left, g.Cursor + Math.Max(g.LastMargin, margin.top), w, h);
                g.Cursor = r.yMax;
                g.LastMargin = margin.bottom;
                g.Cross = Math.Max(g.Cross, r.xMax + margin.right - g.Rect.x);
            }
            return r;
        }

        private static float? Fixed(GUILayoutOption[] options, bool width)
        {
            float? value = null;
            if (options == null) return value;
            foreach (GUILayoutOption o in options)
            {
                if (o.IsWidth == width) value = o.Value;
            }
            return value;
        }

        /// <summary>
        /// A control's rect: full group width in a vertical group, its text width in a horizontal
        /// one; its height from the style at that width.
        /// </summary>
        internal static Rect LayoutRect(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            Group g = Top;
            RectOffset margin = style.margin;
            float w = Fixed(options, true)
                ?? (g.Horizontal || float.IsInfinity(g.Rect.width) ? style.CalcSize(content).x : g.Rect.width - margin.horizontal);
            float h = Fixed(options, false) ?? style.CalcHeight(content, w);
            return Reserve(w, h, margin);
        }

        internal static Rect ReserveFixed(float width, float height, GUILayoutOption[] options)
        {
            return Reserve(Fixed(options, true) ?? width, Fixed(options, false) ?? height, NoMargin);
        }

        internal static void Space(float pixels, bool flexible)
        {
            Group g = Top;
            if (flexible)
            {
                g.Flex++;
                pixels = g.FlexEach;
            }
            g.Cursor += g.LastMargin + pixels;
            g.LastMargin = 0f;
        }

        /// <summary>
        /// Size of a nested group or scroll view: along the parent's direction its last measured
        /// size, across it the parent's size.
        /// </summary>
        private static Vector2 ChildSize(Group parent, Vector2 natural, GUILayoutOption[] options)
        {
            float w = parent.Horizontal || float.IsInfinity(parent.Rect.width) ? natural.x : parent.Rect.width;
            float h = !parent.Horizontal || float.IsInfinity(parent.Rect.height) ? natural.y : parent.Rect.height;
            return new Vector2(Fixed(options, true) ?? w, Fixed(options, false) ?? h);
        }

        internal static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            Group parent = Top;
            int key = ++_nextGroupKey;
            Measure m;
            Measures.TryGetValue(key, out m);
            Vector2 pos = NextSlot(parent);
            Vector2 size = ChildSize(parent, m.Natural, options);
            PushGroup(horizontal, new Rect(pos.x, pos.y, size.x, size.y), key);
        }

        internal static void EndGroup()
        {
            Group g = Top;
            Vector2 used = PopGroup();
            Group parent = Top;
            // Along the parent's direction the group takes what it used, across it its own rect.
            float w = parent.Horizontal || float.IsInfinity(g.Rect.width) ? used.x : g.Rect.width;
            float h = !parent.Horizontal || float.IsInfinity(g.Rect.height) ? used.y : g.Rect.height;
            Reserve(w, h, NoMargin);
        }

        internal static void BeginArea(Rect rect)
        {
            PushClip(rect, Vector2.zero);
            PushGroup(false, new Rect(0f, 0f, rect.width, rect.height), ++_nextGroupKey);
        }

        internal static void EndArea()
        {
            PopGroup();
            PopClip();
        }

        internal static Vector2 BeginScrollView(Vector2 scroll, GUILayoutOption[] options)
        {
            Group parent = Top;
            int key = ++_nextGroupKey;
            Measure content;
            Measures.TryGetValue(key, out content);
            Vector2 pos = NextSlot(parent);
            Vector2 size = ChildSize(parent, content.Natural, options);
            if (!parent.Horizontal && !float.IsInfinity(parent.Rect.height) && Fixed(options, false) == null)
            {
                size.y = Math.Max(0f, parent.Rect.yMax - pos.y);   // fills the rest of the group
            }
            Rect view = Reserve(size.x, size.y, NoMargin);
            scroll.x = Mathf.Clamp(scroll.x, 0f, Math.Max(0f, content.Natural.x - view.width));
            scroll.y = Mathf.Clamp(scroll.y, 0f, Math.Max(0f, content.Natural.y - view.height));
            PushClip(view, -scroll);
            PushGroup(false, new Rect(0f, 0f, view.width, float.PositiveInfinity), key);
            return scroll;
        }

        internal static void EndScrollView()
        {
            PopGroup();
            PopClip();
        }

        // ----- windows and controls ---------------------------------------------------------

        internal static Rect Window(int id, Rect rect, GUI.WindowFunction func, GUIContent content, GUIStyle style)
        {
            GuiLoop.DrawCall call = Record("window", content.text, rect, style, style.normal, null);
            if (call != null) call.WindowId = id;
            int clipDepth = Clips.Count;
            int groupDepth = Groups.Count;
            WindowContext window = new WindowContext { Id = id, Rect = rect };
            Windows.Push(window);
            PushClip(rect, Vector2.zero);
            RectOffset pad = style.padding;
            PushGroup(false, new Rect(pad.left, pad.top, rect.width - pad.horizontal, rect.height - pad.vertical), ++_nextGroupKey);
            try
            {
                func(id);
            }
            finally
            {
                while (Groups.Count > groupDepth) PopGroup();
                while (Clips.Count > clipDepth) PopClip();
                Windows.Pop();
            }
            return window.Rect;
        }

        internal static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = ++_nextControlId;
            // Unlike Unity's GUI.Button, the result can also become true through GuiLoop.TakeClick
            // for this text, with no mouse event at all.
            bool clicked = GuiLoop.TakeClick(content.text);
            Event e = Event.current;
            if (e == null) return clicked;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (Hit(position))
                    {
                        GUIUtility.hotControl = id;
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id) e.Use();
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                        if (Hit(position)) clicked = true;
                    }
                    break;
                case EventType.Repaint:
                    bool over = Hit(position);
                    int hot = GUIUtility.hotControl;
                    string state;
                    GUIStyleState drawn = style.StateFor(over && (hot == 0 || hot == id), over && hot == id, out state);
                    Record("button", content.text, position, style, drawn, state);
                    break;
            }
            return clicked;
        }

        /// <summary>A press inside the local rect starts dragging the current window; drags move it.</summary>
        internal static void DragWindow(Rect position)
        {
            int id = ++_nextControlId;
            Event e = Event.current;
            if (e == null || Windows.Count == 0) return;
            WindowContext window = Windows.Peek();
            Vector2 mouse = e.mousePosition + Origin;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (Hit(position))
                    {
                        GUIUtility.hotControl = id;
                        _dragStartMouse = mouse;
                        _dragStartPos = new Vector2(window.Rect.x, window.Rect.y);
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id)
                    {
                        window.Rect.x = _dragStartPos.x + mouse.x - _dragStartMouse.x;
                        window.Rect.y = _dragStartPos.y + mouse.y - _dragStartMouse.y;
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                    }
                    break;
            }
        }

        // ----- recording --------------------------------------------------------------------

        internal static GuiLoop.DrawCall Record(string kind, string text, Rect local, GUIStyle style, GUIStyleState state, string stateName)
        {
            if (Recording == null || Event.current == null || Event.current.type != EventType.Repaint) return null;
            Rect screen = ToScreen(local);
            GuiLoop.DrawCall call = new GuiLoop.DrawCall
            {
                Kind = kind,
                Text = text ?? "",
                Rect = screen,
                FontSize = style.EffectiveFontSize,
                FontStyle = style.fontStyle,
                Color = state.textColor * GUI.color,
                State = stateName,
                Texture = state.background,
                Clipped = !Overlaps(screen, Visible)
            };
            Recording.Add(call);
            return call;
        }

        internal static void RecordTexture(Rect local, Texture image, Rect? texCoords)
        {
            if (Recording == null || image == null || Event.current == null || Event.current.type != EventType.Repaint) return;
            Rect screen = ToScreen(local);
            Recording.Add(new GuiLoop.DrawCall
            {
                Kind = "texture",
                Text = "",
                Rect = screen,
                Color = GUI.color,
                Texture = image,
                TexCoords = texCoords,
                Clipped = !Overlaps(screen, Visible)
            });
        }
    }
}
