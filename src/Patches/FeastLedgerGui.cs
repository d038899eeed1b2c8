/*
 * Draws a collapsible, draggable and resizable IMGUI window that is either a small pill button or
 * a full panel listing stomach groups, milestone tiers and lifetime eating counts. Draw is the
 * per-frame entry point. It resets the GUI matrix, substitutes its own flipped mouse position, and
 * picks the pill or panel size. It then runs GUI.Window with DrawWindow as the callback and
 * afterwards clamps the window to the screen and saves its position. All state lives in static
 * fields shared across frames. Position and size are read from ConfigManager once in EnsureInit
 * and written back only when a drag or resize has finished.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Fatty.Configuration;
using Fatty.Patches;
using Fatty.Progression;

namespace Fatty.Patches
{
    /// <summary>
    /// In-game imgui panel ("The Feast Ledger") showing the stomach contents,
    /// milestone progress and the lifetime feast log. Collapses again when the
    /// game's menus close.
    /// .NET 4.8 / Unity 2019: no interpolated strings, no expression bodies.
    /// </summary>
    internal static class FeastLedgerGui
    {
        /// <summary>
        /// Fixed id that Unity uses to track this window's position and focus from one frame to the
        /// next.
        /// </summary>
        private const int WindowId = 4880273;
        private const float ToggleButtonWidth = 28f;
        private const float ClosedWidth = 110f;
        private const float ClosedHeight = 30f;
        private const float GripSize = 16f;
        /// <summary>
        /// Bounds applied on load from config, after GUI.Window returns, and during a resize drag,
        /// so a stored size always ends up within 340..900 by 280..700.
        /// </summary>
        private const float MinWidth = 340f;
        private const float MaxWidth = 900f;
        private const float MinHeight = 280f;
        private const float MaxHeight = 700f;

        private static bool _initialized;
        private static bool _open;
        /// <summary>
        /// Whether the inventory or menu was visible on the previous frame; CollapseWhenGameResumes
        /// compares it with the current frame to find the closing edge.
        /// </summary>
        private static bool _menuWasOpen;
        /// <summary>
        /// Holds the open-panel size even while collapsed, because only x and y are copied back
        /// while the pill is shown.
        /// </summary>
        private static Rect _rect;
        /// <summary>
        /// Starts as NaN so the first settled frame always persists, since NaN compares unequal to
        /// every position.
        /// </summary>
        private static Vector2 _committedPos = new Vector2(float.NaN, float.NaN);
        private static bool _resizing;
        /// <summary>
        /// Mouse position and panel size captured at resize start; the drag computes the new size
        /// from these rather than accumulating per-event deltas.
        /// </summary>
        private static Vector2 _resizeStartMouse;
        private static Vector2 _resizeStartSize;

        /// <summary>
        /// Tracks a left press that began inside the pill until its release.
        /// </summary>
        private static bool _pillPressed;
        private static bool _pillHovering;
        private static Vector2 _pillPressPos;
        private const float ClickSlop = 4f;
        private static Vector2 _scroll;
        /// <summary>
        /// Foldout state per multi-item stomach group, keyed by prefab name; a missing key reads as
        /// collapsed and entries persist across frames.
        /// </summary>
        private static readonly Dictionary<string, bool> _stomachExpanded = new Dictionary<string, bool>();
        private static bool _milestonesOpen;
        private static bool _feastLogOpen;
        /// <summary>
        /// Shared builder reused by every line formatter below, so each caller must turn it into a
        /// string before calling another formatter.
        /// </summary>
        private static readonly StringBuilder _sb = new StringBuilder(256);

        // styles
        private static bool _stylesReady;
        private static GUIStyle _windowStyle;
        private static GUIStyle _closedPillStyle;
        private static GUIStyle _toggleBtnStyle;
        private static GUIStyle _pukeBtnStyle;
        private static GUIStyle _pukeArmedStyle;
        private static GUIStyle _foldoutStyle;
        private static GUIStyle _smallLabelStyle;
        private static GUIStyle _feastLogStyle;
        private static GUIStyle _gripStyle;
        private static GUIStyle _wrappingValueStyle;
        private static GUIStyle _wrappingHeaderStyle;

        private const float IconSize = 18f;
        /// <summary>
        /// Map from prefab name to ObjectDB item prefab, built lazily for the feast log's display
        /// names.
        /// </summary>
        private static Dictionary<string, GameObject> _itemPrefabCache;

        /// <summary>
        /// Collapses the panel only on the frame the inventory or menu goes from visible to hidden.
        /// While either stays open, the panel keeps whatever state the user chose.
        /// </summary>
        private static void CollapseWhenGameResumes()
        {
            bool gameMenuOpen = InventoryGui.IsVisible() || Menu.IsVisible();
            if (_menuWasOpen && !gameMenuOpen)
            {
                _open = false;
            }
            _menuWasOpen = gameMenuOpen;
        }

        /// <summary>
        /// Runs EnsureInit first so the rect is loaded from config before the panel can open.
        /// </summary>
        internal static void Toggle()
        {
            EnsureInit();
            _open = !_open;
        }

        internal static void Draw()
        {
            // Nothing is drawn until a local player exists, and style and config setup wait until
            // that point too.
            if (Player.m_localPlayer == null) return;
            EnsureInit();
            EnsureStyles();
            CollapseWhenGameResumes();

            // UIInput.ReScale can leave GUI.matrix scaled (game-bug workaround),
            // which shifts GUILayout's mouse conversion and breaks the close button.
            Matrix4x4 guiMatrix = GUI.matrix;
            GUI.matrix = Matrix4x4.identity;

            // New input system: e.mousePosition / Input.mousePosition never move while the
            // cursor is released, so build a y-flipped mouse position ourselves and drive
            // GUI layout + window dragging with it. Restored in finally.
            Event evt = Event.current;
            Vector2 prevMousePos = evt != null ? evt.mousePosition : Vector2.zero;
            if (evt != null)
            {
                evt.mousePosition = MouseGui();
            }

            try
            {
                // Captured before GUI.Window because DrawWindow can change _open mid-frame, and
                // the size applied after the call must match the rect that was passed in.
                bool wasOpen = _open;
                // The collapsed pill reuses the panel's x/y but has its own fixed size, leaving
                // the stored open width and height untouched.
                Rect pill = wasOpen ? _rect : new Rect(_rect.x, _rect.y, ClosedWidth, ClosedHeight);

                if (!wasOpen)
                {
                    HandleClosedPillClick(pill);
                }

                Rect newRect = GUI.Window(WindowId, pill, DrawWindow, GUIContent.none, _windowStyle);
                // Only the position is copied back unconditionally, so collapsing never overwrites
                // the remembered open size.
                _rect.x = newRect.x;
                _rect.y = newRect.y;
                if (wasOpen)
                {
                    _rect.width = Mathf.Clamp(newRect.width, MinWidth, MaxWidth);
                    _rect.height = Mathf.Clamp(newRect.height, MinHeight, MaxHeight);
                    // The resize grip is handled in screen coordinates, outside the window
                    // callback, after the clamped size is stored.
                    HandleResize();
                }
                ClampWindowToScreen();
                CommitPositionIfSettled();
            }
            finally
            {
                // Restored in finally so an exception while drawing cannot leave the matrix or the
                // event's mouse position changed for other GUI code.
                GUI.matrix = guiMatrix;
                if (evt != null)
                {
                    evt.mousePosition = prevMousePos;
                }
            }
        }

        /// <summary>
        /// Input.mousePosition has its origin at the bottom left, whereas GUI coordinates start at
        /// the top left. For example, with Screen.height 1080 and an input y of 100, this returns y
        /// 980.
        /// </summary>
        private static Vector2 MouseGui()
        {
            Vector3 p = Input.mousePosition;
            return new Vector2(p.x, Screen.height - p.y);
        }

        /// <summary>
        /// Detects a click on the closed pill ourselves (press and release inside it,
        /// without moving further than the click slop) and opens the panel.
        /// </summary>
        private static void HandleClosedPillClick(Rect pill)
        {
            Event e = Event.current;
            if (e == null) return;

            Vector2 mouse = MouseGui();
            bool inside = pill.Contains(mouse);

            // The press position is recorded so the release can check how far the mouse travelled.
            if (e.type == EventType.MouseDown && e.button == 0 && inside)
            {
                _pillPressed = true;
                _pillPressPos = mouse;
            }
            else if (_pillPressed && (e.type == EventType.MouseUp || e.rawType == EventType.MouseUp))
            {
                _pillPressed = false;
                // A release within 4 px of the press counts as a click, since the squared distance
                // is compared against 16. A longer movement is treated as a drag of the pill and
                // does not open it.
                if (inside && (mouse - _pillPressPos).sqrMagnitude <= ClickSlop * ClickSlop)
                {
                    _open = true;
                }
            }

            // Hover changes are logged only on transitions, not every frame.
            if (inside != _pillHovering)
            {
                _pillHovering = inside;
                LogPill(inside ? "hover ENTER" : "hover EXIT", e, pill, inside);
            }
            LogPillEvent(e, pill, inside);
        }

        private static void LogPillEvent(Event e, Rect pill, bool inside)
        {
            if (!ConfigManager.debugMode.Value) return;   // Debug Mode gates the pill logging

            // Only mouse down and up events pass, matched by either type or rawType, which keeps
            // repaint and layout events out of the log.
            if (e.type != EventType.MouseDown && e.type != EventType.MouseUp
                && e.rawType != EventType.MouseDown && e.rawType != EventType.MouseUp)
                return;

            LogPill(string.Format("{0}/{1} btn={2}", e.type, e.rawType, e.button), e, pill, inside);
        }

        private static void LogPill(string what, Event e, Rect pill, bool inside)
        {
            if (!ConfigManager.debugMode.Value) return;   // Debug Mode gates the pill logging

            // Logs the event's mouse position next to the raw and flipped Input position so the
            // two coordinate sources can be compared.
            Vector3 raw = Input.mousePosition;
            Vector2 flipped = new Vector2(raw.x, Screen.height - raw.y);
            FattyPlugin.Instance.Log.LogInfo(
                "Fatty pill [" + what + "]: imgui=" + e.mousePosition + " input=" + (Vector2)raw
                + " flipped=" + flipped + " "
                + "screen=" + Screen.width + "x" + Screen.height + " pill=" + pill + " inside=" + inside + " "
                + "pressed=" + _pillPressed + " cursorVisible=" + Cursor.visible + " lockState=" + Cursor.lockState + " "
                + "hotControl=" + GUIUtility.hotControl + " open=" + _open);
        }

        /// <summary>
        /// Runs once. The stored size is clamped to the allowed range, while the position is
        /// clamped only by ClampWindowToScreen.
        /// </summary>
        private static void EnsureInit()
        {
            if (_initialized) return;
            _initialized = true;
            float w = Mathf.Clamp(ConfigManager.foodBreakdownPanelWidth.Value, MinWidth, MaxWidth);
            float h = Mathf.Clamp(ConfigManager.foodBreakdownPanelHeight.Value, MinHeight, MaxHeight);
            _rect = new Rect(ConfigManager.foodBreakdownPanelX.Value, ConfigManager.foodBreakdownPanelY.Value, w, h);
            ClampWindowToScreen();
        }

        /// <summary>Keep the title and toggle arrow inside the screen (same 72px rule as the HUD).</summary>
        private static void ClampWindowToScreen()
        {
            // Skipped when the screen size reports zero, which would otherwise produce an inverted
            // clamp range.
            if (Screen.width < 1 || Screen.height < 1) return;
            float w = _open ? _rect.width : ClosedWidth;
            float h = _open ? _rect.height : ClosedHeight;
            float grab = 72f;
            float visW = Mathf.Min(grab, w);
            float visH = Mathf.Min(grab, h);
            float minX = visW - w;
            _rect.x = Mathf.Clamp(_rect.x, minX, Mathf.Max(minX, Screen.width - visW));
            _rect.y = Mathf.Clamp(_rect.y, 0f, Mathf.Max(0f, Screen.height - visH));
        }

        /// <summary>
        /// Writes to config only once the left button is released and the position has actually
        /// changed. This avoids saving on every frame of a drag.
        /// </summary>
        private static void CommitPositionIfSettled()
        {
            if (Input.GetMouseButton(0)) return;
            if (_committedPos.x == _rect.x && _committedPos.y == _rect.y) return;
            _committedPos = new Vector2(_rect.x, _rect.y);
            ConfigManager.foodBreakdownPanelX.Value = _rect.x;
            ConfigManager.foodBreakdownPanelY.Value = _rect.y;
        }

        /// <summary>
        /// Runs inside GUI.Window, so every rect here is relative to the window's top-left corner.
        /// </summary>
        private static void DrawWindow(int id)
        {
            if (!_open)
            {
                DrawClosedPill();
                return;
            }

            float w = _rect.width;
            float h = _rect.height;
            Rect panel = new Rect(0f, 0f, w, h);
            GiltFrameTheme.DrawPanelFill(panel);
            GiltFrameTheme.DrawFrame(panel);

            // Title, toggle button, hairline rule
            GiltFrameTheme.DrawShadowed(new Rect(32f, 26f, w - 36f - 14f - ToggleButtonWidth - 10f, 34f),
                "THE FEAST LEDGER", GiltFrameTheme.Title);
            GiltFrameTheme.DrawRule(new Rect(40f, 60f, w - 80f, 1f));
            // Placed at x = w - 52, just right of the drag strip, which ends at w - 56.
            if (GUI.Button(new Rect(w - IconSize - ToggleButtonWidth - 6f, ToggleButtonWidth, ToggleButtonWidth, 34f), "▼", _toggleBtnStyle))
            {
                _open = false;
            }
            // Called after the toggle button so the button gets the click first; the strip stops
            // short of the button's column.
            GUI.DragWindow(new Rect(0f, 0f, w - IconSize - ToggleButtonWidth - 10f, 72f)); // leave toggle button clickable

            // Everything below is auto-laid-out inside the themed body rect and scrolls together.
            GUILayout.BeginArea(GiltFrameTheme.Body(panel));   // gilt body inset, keeps title+toggle pad
            _scroll = GUILayout.BeginScrollView(_scroll);

            DrawStomachSection();
            GUILayout.Space(8f);
            DrawMilestoneSection();
            GUILayout.Space(8f);
            DrawFeastLogSection();
            GUILayout.Space(4f);

            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        /// <summary>
        /// The box paints the background and the button with the same style draws the text.
        /// GUI.DragWindow comes first so it gets the press (a button would take it and the pill
        /// could never be dragged); the click itself is found by HandleClosedPillClick.
        /// </summary>
        private static void DrawClosedPill()
        {
            Rect box = new Rect(0f, 0f, ClosedWidth, ClosedHeight);
            GUI.Box(box, GUIContent.none, _closedPillStyle);
            GUI.DragWindow(box);
            if (GUI.Button(box, "▲ FEAST", _closedPillStyle))
            {
                _open = true;
            }
        }

        private static void DrawStomachSection()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Stomach", GiltFrameTheme.Header);
            // The button appears only when the feature is enabled and the stomach has contents.
            // PukeAction owns the armed state, so the label and style just mirror it.
            if (PukeAction.Enabled && HudPatches.GroupCount > 0)
            {
                GUILayout.FlexibleSpace();
                bool armed = PukeAction.Armed;
                if (GUILayout.Button(armed ? "Really? Click again" : "Puke",
                                     armed ? _pukeArmedStyle : _pukeBtnStyle))
                {
                    PukeAction.Click();
                }
            }
            GUILayout.EndHorizontal();
            if (HudPatches.GroupCount == 0)
            {
                GUILayout.Label("An empty stomach is no way to live.", GiltFrameTheme.Note);
                return;
            }
            for (int gi = 0; gi < HudPatches.GroupCount; gi++)
            {
                HudPatches.FoodGroup g = HudPatches.Groups[gi];
                // Groups that are null, have no representative food, or have no members are
                // skipped silently.
                if (g == null || g.Rep == null || g.Members.Count == 0) continue;
                string displayName = FoodBreakdownUI.ResolveDisplayName(g.Rep);
                Texture2D icon;
                Rect uv;
                // If no icon is found, the texture stays null and DrawIcon still reserves an empty
                // slot, so rows stay aligned.
                TryGetIcon(g.Rep, out icon, out uv);
                if (g.Count <= 1)
                {
                    PlayerPatches.FoodContribution c = g.Members[0];
                    GUILayout.BeginHorizontal();
                    DrawIcon(icon, uv);
                    GUILayout.Label(FormatMemberLine(displayName + "  -  ", c), GiltFrameTheme.Value);
                    GUILayout.EndHorizontal();
                    continue;
                }
                // Multiple of this food: a foldout header chip + the indented rows.
                string key = PlayerPatches.ResolvePrefabName(g.Rep) ?? displayName;
                bool on;
                bool expanded = _stomachExpanded.TryGetValue(key, out on) ? on : false;
                _sb.Clear();
                // The header reads, for example, "▶ Meat x3  -  empties in A,  B banked", with the
                // first time from ActiveTime and the second from TotalTime.
                _sb.Append(expanded ? "\u25bc " : "\u25b6 ").Append(displayName);
                _sb.Append(" x").Append(g.Count);
                _sb.Append("  -  empties in ").Append(FoodBreakdownUI.FormatTime(g.ActiveTime));
                _sb.Append(",  ").Append(FoodBreakdownUI.FormatTime(g.TotalTime));
                _sb.Append(" banked");
                GUILayout.BeginHorizontal();
                DrawIcon(icon, uv);
                // The header text is built into a string before the member loop, because
                // FormatMemberLine clears the shared builder.
                if (GUILayout.Button(_sb.ToString(), _foldoutStyle)) _stomachExpanded[key] = !expanded;
                GUILayout.EndHorizontal();
                if (expanded)
                {
                    for (int i = 0; i < g.Members.Count; i++)
                    {
                        PlayerPatches.FoodContribution c = g.Members[i];
                        // indent and stack index make the cascade visible
                        GUILayout.Label(FormatMemberLine("     " + (i + 1) + ". ", c, c.StackIndex, c.Multiplier), _smallLabelStyle);
                    }
                }
            }
        }

        /// <summary>Pulls the real item icon (sprite), not a generic glyph.</summary>
        private static bool TryGetIcon(Player.Food food, out Texture2D tex, out Rect uv)
        {
            tex = null; uv = default(Rect);
            // A missing food, item or icon makes the method return false with a null texture.
            Sprite sp = food != null && food.m_item != null ? food.m_item.GetIcon() : null;
            if (sp == null || sp.texture == null) return false;
            tex = sp.texture;
            Rect r = sp.rect;
            // Converts the sprite's pixel rect inside its atlas into 0..1 texture coordinates. For
            // example, a 64x64 sprite at (256, 512) in a 1024x1024 atlas gives uv (0.25, 0.5,
            // 0.0625, 0.0625).
            uv = new Rect(r.x / tex.width, r.y / tex.height, r.width / tex.width, r.height / tex.height);
            return true;
        }

        private static void DrawIcon(Texture2D tex, Rect uv)
        {
            // Reserves a fixed 18x18 layout slot whether or not a texture is present.
            Rect r = GUILayoutUtility.GetRect(IconSize, IconSize, GUILayout.Width(IconSize), GUILayout.Height(IconSize));
            if (tex != null) GUI.DrawTextureWithTexCoords(r, tex, uv);
        }

        /// <summary>
        /// A stack index of -1 means the stack and multiplier part is left out.
        /// </summary>
        private static string FormatMemberLine(string prefix, PlayerPatches.FoodContribution c)
        {
            return FormatMemberLine(prefix, c, -1, 0f);
        }

        private static string FormatMemberLine(string prefix, PlayerPatches.FoodContribution c,
                                               int stackIndex, float multiplier)
        {
            _sb.Clear();
            _sb.Append(prefix).Append(FoodBreakdownUI.FormatTime(c.Food.m_time)).Append(" left");
            // The stack index is shown 1-based and the multiplier as a rounded percent: index 0 at
            // 0.75 becomes "(stack 1 @ 75%)".
            if (stackIndex >= 0) _sb.Append("  (stack ").Append(stackIndex + 1).Append(" @ ")
                .Append(Mathf.RoundToInt(multiplier * 100f)).Append("%)");
            // Bonuses of 0.01 or less are omitted. The "0.#" format keeps at most one decimal, so
            // 12.34 becomes "12.3" and 12 becomes "12".
            if (c.Hp > 0.01f) _sb.Append("  +").Append(c.Hp.ToString("0.#")).Append(" HP");
            if (c.Stamina > 0.01f) _sb.Append("  +").Append(c.Stamina.ToString("0.#")).Append(" Sta");
            if (c.Eitr > 0.01f) _sb.Append("  +").Append(c.Eitr.ToString("0.#")).Append(" Eitr");
            return _sb.ToString();
        }

        private static void DrawMilestoneSection()
        {
            if (GUILayout.Button((_milestonesOpen ? "\u25bc " : "\u25b6 ") + "Getting Fat", _foldoutStyle)) _milestonesOpen = !_milestonesOpen;
            if (!_milestonesOpen) return;
            Player p = Player.m_localPlayer;
            if (p == null)
            {
                GUILayout.Label("(no player)", GiltFrameTheme.Note);
                return;
            }
            // Counts are reloaded every frame while the section is open.
            Dictionary<string, int> counts = MilestoneStore.Load(p);
            DrawAlternatingMilestoneLine("Meat", counts, "Meat");
            DrawAlternatingMilestoneLine("Sweet", counts, "Sweet");
            DrawAlternatingMilestoneLine("Eitr", counts, "Eitr");
            DrawAlternatingMilestoneLine("Fish", counts, "Fish");

            int produceEaten = MilestoneStore.Get(counts, "Produce");
            // Produce has its own line because its award is a compounded regen bonus, not the
            // per-tier descriptions used for the other categories.
            int produceTiers = FoodMilestones.TiersEarned(produceEaten);
            _sb.Clear();
            _sb.Append("Produce: ").Append(produceEaten).Append(" eaten");
            if (produceTiers > 0)
            {
                float produceMult = 1f;
                // Multiplies the factors of every earned tier. If tier 1 gave 1.05 and tier 2 gave
                // 1.1, the product would be 1.155, shown as "+15.5%".
                for (int i = 1; i <= produceTiers; i++) produceMult *= FoodMilestones.RegenForTier(i);
                _sb.Append("  -  tier ").Append(produceTiers).Append(", +")
                    .Append(((produceMult - 1f) * 100f).ToString("0.#")).Append("% regen (health/stamina/eitr)");
            }
            GUILayout.Label(_sb.ToString(), _wrappingValueStyle);
            GUILayout.Space(4f);

            int total = 0;
            // The Fatness total sums every stored category, including Produce and Unknown.
            foreach (KeyValuePair<string, int> kv in counts) total += kv.Value;
            int unknown = MilestoneStore.Get(counts, "Unknown");
            if (unknown > 0)
            {
                _sb.Clear();
                _sb.Append("Unclassified: ").Append(unknown).Append(" eaten  -  counts toward Fatness only, no category milestone. Set 'Rebuild Food Data' to re-derive, or edit Fatty_FoodData.json.");
                GUILayout.Label(_sb.ToString(), _wrappingValueStyle);
            }
            // Counts are passed as null because both overrides are set, so the lookup and the
            // default tier calculation are both bypassed.
            DrawAlternatingMilestoneLine("Fatness (all foods)", null, "Fatness", total, FoodMilestones.FatnessTiersEarned(total), true);
        }

        /// <summary>
        /// An override of -1 means the value is read from counts and the tiers are computed with
        /// TiersEarned. Each earned tier from 1 up is listed with its award text, separated by
        /// commas.
        /// </summary>
        private static void DrawAlternatingMilestoneLine(string label, Dictionary<string, int> counts, string category, int totalEatenOverride = -1, int tiersOverride = -1, bool bold = false)
        {
            int eaten = totalEatenOverride >= 0 ? totalEatenOverride : MilestoneStore.Get(counts, category);
            int tiers = tiersOverride >= 0 ? tiersOverride : FoodMilestones.TiersEarned(eaten);
            _sb.Clear();
            _sb.Append(label).Append(": ").Append(eaten).Append(" eaten");
            if (tiers > 0)
            {
                _sb.Append("  -  tier ").Append(tiers).Append(", ");

                for (int t = 1; t <= tiers; t++)
                {
                    if (t > 1) _sb.Append(", ");
                    _sb.Append(FoodMilestones.DescribeTierAward(category, t));
                }
            }

            GUILayout.Label(_sb.ToString(), bold ? _wrappingHeaderStyle : _wrappingValueStyle);
        }

        private static void DrawFeastLogSection()
        {
            if (GUILayout.Button((_feastLogOpen ? "\u25bc " : "\u25b6 ") + "Lifetime Feast Log", _foldoutStyle)) _feastLogOpen = !_feastLogOpen;
            if (!_feastLogOpen) return;
            Player p = Player.m_localPlayer;
            if (p == null)
            {
                GUILayout.Label("(no player)", GiltFrameTheme.Note);
                return;
            }
            // The lifetime log is loaded for the current player every frame while the section is
            // open.
            Dictionary<string, int> counts = FoodLifetimeLog.Load(p);
            if (counts.Count == 0)
            {
                GUILayout.Label("Nothing eaten yet.", GiltFrameTheme.Note);
                return;
            }
            List<KeyValuePair<string, int>> sorted = new List<KeyValuePair<string, int>>(counts);
            // Sorted by count, largest first; List.Sort is not stable, so foods with equal counts
            // can appear in any order.
            sorted.Sort(delegate(KeyValuePair<string, int> a, KeyValuePair<string, int> b) { return b.Value.CompareTo(a.Value); });
            EnsureItemCache();
            foreach (KeyValuePair<string, int> kv in sorted)
            {
                GUILayout.Label(ResolveLifetimeDisplayName(kv.Key) + "   x" + kv.Value, _feastLogStyle);
            }
        }

        /// <summary>
        /// Resolves the localized item name through the cached prefab's ItemDrop data and falls
        /// back to the raw prefab name if any step is missing.
        /// </summary>
        private static string ResolveLifetimeDisplayName(string prefabName)
        {
            GameObject prefab;
            if (_itemPrefabCache != null && _itemPrefabCache.TryGetValue(prefabName, out prefab) && prefab != null)
            {
                ItemDrop d = prefab.GetComponent<ItemDrop>();
                ItemDrop.ItemData itemData = d != null ? d.m_itemData : null;
                if (itemData != null && itemData.m_shared != null)
                    return FoodBreakdownUI.Localize(itemData.m_shared.m_name);
            }
            return prefabName;
        }

        private static void EnsureItemCache()
        {
            // The cache is rebuilt while it is null or empty. If ObjectDB is not ready yet, the
            // method leaves the cache alone and names fall back to prefab names.
            if (_itemPrefabCache != null && _itemPrefabCache.Count > 0) return;
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_items == null) return;
            _itemPrefabCache = new Dictionary<string, GameObject>();
            foreach (GameObject go in db.m_items)
            {
                if (go == null) continue;
                // If two prefabs share a name, the later one replaces the earlier one.
                _itemPrefabCache[go.name] = go;
            }
        }

        private static void HandleResize()
        {
            // The grip sits 18 px in from the panel's bottom-right corner. For a panel at (100,
            // 100) sized 400x300, it covers (466, 366) to (482, 382) in screen coordinates.
            Rect handle = new Rect(_rect.xMax - IconSize - GripSize, _rect.yMax - IconSize - GripSize, GripSize, GripSize);
            GUI.Box(handle, GUIContent.none, _gripStyle);

            Event e = Event.current;
            if (e == null) return;
            Vector2 mouse = MouseGui();
            if (!_resizing && e.type == EventType.MouseDown && e.button == 0 && handle.Contains(mouse))
            {
                _resizing = true;
                _resizeStartMouse = mouse;
                _resizeStartSize = new Vector2(_rect.width, _rect.height);
                // Each handled event is consumed so the window and other controls don't also react
                // to the grip press, drag or release.
                e.Use();
            }
            else if (_resizing && e.type == EventType.MouseDrag && e.button == 0)
            {
                // The size is the start size plus the total offset since the press, clamped to the
                // same bounds as elsewhere.
                Vector2 d = mouse - _resizeStartMouse;
                _rect.width = Mathf.Clamp(_resizeStartSize.x + d.x, MinWidth, MaxWidth);
                _rect.height = Mathf.Clamp(_resizeStartSize.y + d.y, MinHeight, MaxHeight);
                e.Use();
            }
            else if (_resizing && (e.type == EventType.MouseUp || e.rawType == EventType.MouseUp))
            {
                _resizing = false;
                // The size is saved to config only when the drag ends.
                ConfigManager.foodBreakdownPanelWidth.Value = _rect.width;
                ConfigManager.foodBreakdownPanelHeight.Value = _rect.height;
                e.Use();
            }
        }

        /// <summary>
        /// Built on the first Draw call, which runs during GUI drawing, where Unity allows GUI.skin
        /// to be read. The result is then reused for the rest of the session.
        /// </summary>
        private static void EnsureStyles()
        {
            if (_stylesReady) return;

            GiltFrameTheme.EnsureBuilt();

            _windowStyle = new GUIStyle();              // transparent; GiltFrameTheme paints the whole panel

            _closedPillStyle = new GUIStyle(GUI.skin.button) { fontSize = GiltFrameTheme.Header.fontSize, fontStyle = FontStyle.Bold, font = GiltFrameTheme.Header.font, alignment = TextAnchor.MiddleCenter };
            _closedPillStyle.normal.textColor = GiltFrameTheme.Gold;
            _closedPillStyle.normal.background = MakeTex(new Color(0.05f, 0.045f, 0.03f, 0.95f));
            _closedPillStyle.hover.textColor = GiltFrameTheme.GoldBright;
            // The hover background is the same as the normal one, so hovering only brightens the
            // text.
            _closedPillStyle.hover.background = _closedPillStyle.normal.background;

            _toggleBtnStyle = new GUIStyle(GUI.skin.button) { fontSize = GiltFrameTheme.Header.fontSize, fontStyle = FontStyle.Bold, font = GiltFrameTheme.Header.font };
            _toggleBtnStyle.normal.textColor = GiltFrameTheme.Gold;
            _toggleBtnStyle.hover.textColor = GiltFrameTheme.GoldBright;

            // Warm sage rather than the gold chrome: the vomit action reads as
            // distinct from the window furniture. Armed state goes red so it
            // is unmissable.
            _pukeBtnStyle = new GUIStyle(_toggleBtnStyle) { fontSize = Mathf.Max(6, GiltFrameTheme.Value.fontSize), padding = new RectOffset(10, 10, 3, 3) };
            _pukeBtnStyle.normal.textColor = new Color(0.62f, 0.78f, 0.36f);
            _pukeBtnStyle.hover.textColor = new Color(0.78f, 0.95f, 0.45f);
            _pukeArmedStyle = new GUIStyle(_pukeBtnStyle);
            _pukeArmedStyle.normal.textColor = new Color(0.95f, 0.35f, 0.3f);
            _pukeArmedStyle.hover.textColor = new Color(1f, 0.5f, 0.42f);

            _foldoutStyle = new GUIStyle(GiltFrameTheme.Header) { alignment = TextAnchor.MiddleLeft, padding = new RectOffset(2, 2, 2, 2) };
            // Clearing the backgrounds makes foldout headers look like plain clickable text in
            // every state.
            _foldoutStyle.normal.background = null;
            _foldoutStyle.hover.textColor = GiltFrameTheme.GoldBright;
            _foldoutStyle.hover.background = null;
            _foldoutStyle.active.textColor = GiltFrameTheme.GoldBright;
            _foldoutStyle.active.background = null;

            // The font is one size smaller than the value style but never below 6.
            _smallLabelStyle = new GUIStyle(GiltFrameTheme.Value) { fontSize = Mathf.Max(6, GiltFrameTheme.Value.fontSize - 1) };

            _feastLogStyle = new GUIStyle(GiltFrameTheme.Value) { fontSize = Mathf.Max(6, GiltFrameTheme.Value.fontSize - 1) };

            _gripStyle = new GUIStyle(GUI.skin.box) { border = new RectOffset(0, 0, 0, 0) };
            _gripStyle.normal.background = MakeTex(GiltFrameTheme.Gold);

            _wrappingValueStyle = new GUIStyle(GiltFrameTheme.Value)   { wordWrap = true };
            _wrappingHeaderStyle = new GUIStyle(GiltFrameTheme.Header) { wordWrap = true };

            _stylesReady = true;
        }

        internal static Texture2D MakeTex(Color c)
        {
            Texture2D t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            // HideAndDontSave keeps the generated texture out of the hierarchy and from being
            // unloaded on scene change. Apply uploads the single pixel to the GPU.
            t.hideFlags = HideFlags.HideAndDontSave;
            t.SetPixel(0, 0, c);
            t.Apply();
            return t;
        }
    }
}
