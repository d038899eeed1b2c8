using System;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using Fatty.Progression;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Fatty.Patches
{
    // Floating "feast ledger" window: the stomach's food groups with their remaining times and members,
    // the eating milestones, and the lifetime feast log. Drawn with IMGUI and styled via GiltFrameTheme.
    internal static class FeastLedgerGui
    {
        private const int WindowId = 4880273; // arbitrary, unlikely to clash
        // Width of the collapse (▼) button in the header.
        private const float ToggleButtonWidth = 28f;
        // Size of the collapsed pill.
        private const float ClosedWidth = 110f;
        private const float ClosedHeight = 30f;
        // Resize grip near the lower-right corner of the open window.
        private const float GripSize = 16f;
        // Size limits for the resized open window.
        private const float MinWidth = 340f;
        private const float MaxWidth = 900f;
        private const float MinHeight = 280f;
        private const float MaxHeight = 700f;

        private static bool _initialized;
        private static bool _open;
        private static Rect _rect;

        // Click-drag resize state.
        private static bool _resizing;
        private static Vector2 _resizeStartMouse;
        private static Vector2 _resizeStartSize;

        private static Vector2 _scroll;

        // GUIStyles, built once by EnsureStyles() from GUI.skin (only available inside an OnGUI call).
        private static bool _stylesReady;
        private static GUIStyle _windowStyle;
        private static GUIStyle _closedPillStyle;
        private static GUIStyle _toggleBtnStyle;
        private static GUIStyle _foldoutStyle;
        private static GUIStyle _smallLabelStyle;
        private static GUIStyle _feastLogStyle;
        private static GUIStyle _gripStyle;
        private const float IconSize = 18f;

        // Prefab name -> item prefab lookup from the ObjectDB, used to turn the lifetime log's
        // prefab names into display names. Filled once the ObjectDB is available.
        private static Dictionary<string, GameObject> _itemPrefabCache;

        internal static void Toggle()
        {
            EnsureInit();
            _open = !_open;
        }

        internal static void Draw()
        {
            if (Player.m_localPlayer == null) return; // only relevant in-game
            EnsureInit();
            EnsureStyles(); // lazily capture GUIStyles (only available under OnGUI)

            Rect windowRect = _open ? _rect : new Rect(_rect.x, _rect.y, ClosedWidth, ClosedHeight);
            Rect next = GUI.Window(WindowId, windowRect, DrawWindow, GUIContent.none, _windowStyle);
            _rect.x = next.x;
            _rect.y = next.y;
            if (_open)
            {
                _rect.width = next.width;
                _rect.height = next.height;
                HandleResize();
            }
        }

        private static void EnsureInit()
        {
            if (_initialized) return;
            _initialized = true;
            float w = Mathf.Clamp(Fatty.Configuration.ConfigManager.foodBreakdownPanelWidth.Value, MinWidth, MaxWidth);
            float h = Mathf.Clamp(Fatty.Configuration.ConfigManager.foodBreakdownPanelHeight.Value, MinHeight, MaxHeight);
            _rect = new Rect(Fatty.Configuration.ConfigManager.foodBreakdownPanelX.Value,
                             Fatty.Configuration.ConfigManager.foodBreakdownPanelY.Value, w, h);
        }

        // GUI.Window contents-callback: gilt-framed backdrop, then the title, the collapse button and drag
        // handle, and the scrollable ledger sections; or the pill when collapsed.
        private static void DrawWindow(int id)
        {
            if (!_open)
            {
                DrawClosedPill();
                return;
            }
            float w = _rect.width, h = _rect.height;
            Rect area = new Rect(0f, 0f, w, h);
            GiltFrameTheme.DrawPanelFill(area);
            GiltFrameTheme.DrawFrame(area);

            // Shadowed gilt title with a rule beneath it, and the ▼ button that collapses the window.
            GiltFrameTheme.DrawShadowed(
                new Rect(32f, 26f, w - 36f - 14f - ToggleButtonWidth - 10f, 34f),
                "THE FEAST LEDGER", GiltFrameTheme.Title);
            GiltFrameTheme.DrawRule(new Rect(40f, 60f, w - 80f, 1f));
            if (GUI.Button(new Rect(w - IconSize - ToggleButtonWidth - 6f, ToggleButtonWidth, ToggleButtonWidth, 34f), "▼", _toggleBtnStyle))
                _open = false; // clicking ▼ collapses the panel
            // Drag handle confined to the top strip, left of the ▼ button.
            GUI.DragWindow(new Rect(0f, 0f, w - IconSize - ToggleButtonWidth - 10f, 72f));

            // Body inset to clear the gilt border.
            GUILayout.BeginArea(GiltFrameTheme.Body(area));
            _scroll = GUILayout.BeginScrollView(_scroll);

            DrawStomachSection();
            GUILayout.Space(8);
            DrawMilestoneSection();
            GUILayout.Space(8);
            DrawFeastLogSection();
            GUILayout.Space(4);

            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        // Collapsed state: a small dark pill showing "▲ FEAST". The whole pill is clickable to expand
        // the full ledger; it stays draggable when collapsed.
        private static void DrawClosedPill()
        {
            Rect pill = new Rect(0f, 0f, ClosedWidth, ClosedHeight);
            GUI.Box(pill, GUIContent.none, _closedPillStyle);
            if (GUI.Button(pill, "▲ FEAST", _closedPillStyle))
                _open = true; // the whole pill is the expand toggle
            GUI.DragWindow(pill);
        }

        // ----- stomach section -----------------------------------------------------------------

        private static readonly Dictionary<string, bool> _stomachExpanded = new Dictionary<string, bool>();
        private static readonly StringBuilder _sb = new StringBuilder(256);

        private static void DrawStomachSection()
        {
            GUILayout.Label("Stomach", GiltFrameTheme.Header);
            if (HudPatches.GroupCount == 0)
            {
                GUILayout.Label("An empty stomach is no way to live.", GiltFrameTheme.Note);
                return;
            }

            for (int i = 0; i < HudPatches.GroupCount; i++)
            {
                HudPatches.FoodGroup g = HudPatches.Groups[i];
                if (g == null || g.Rep == null || g.Members.Count == 0) continue;

                string display = FoodBreakdownUI.ResolveDisplayName(g.Rep);
                TryGetIcon(g.Rep, out Texture2D icon, out Rect uv);

                if (g.Count <= 1)
                {
                    // Solo food: one compact row (icon + one flowing line), no foldout.
                    PlayerPatches.FoodContribution c = g.Members[0];
                    GUILayout.BeginHorizontal();
                    DrawIcon(icon, uv);
                    GUILayout.Label(FormatMemberLine(display + "  -  ", c), GiltFrameTheme.Value);
                    GUILayout.EndHorizontal();
                    continue;
                }

                // Foldout header: icon + "▼/▶ Name xN   -   empties in ...". The expansion
                // flag is keyed on prefab (not prettied) name so the toggle survives future
                // localization variations of the display string.
                string prefab = PlayerPatches.ResolvePrefabName(g.Rep) ?? display;
                bool expanded = _stomachExpanded.TryGetValue(prefab, out bool v) && v;
                _sb.Clear();
                _sb.Append(expanded ? "▼ " : "▶ ").Append(display).Append(" x").Append(g.Count)
                   .Append("  -  empties in ").Append(FoodBreakdownUI.FormatTime(g.ActiveTime)).Append(",  ")
                   .Append(FoodBreakdownUI.FormatTime(g.TotalTime)).Append(" banked");
                GUILayout.BeginHorizontal();
                DrawIcon(icon, uv);
                if (GUILayout.Button(_sb.ToString(), _foldoutStyle)) _stomachExpanded[prefab] = !expanded;
                GUILayout.EndHorizontal();

                if (expanded)
                    for (int j = 0; j < g.Members.Count; j++)
                    {
                        PlayerPatches.FoodContribution m = g.Members[j];
                        GUILayout.Label(FormatMemberLine("     " + (j + 1) + ". ", m, m.StackIndex, m.Multiplier), _smallLabelStyle);
                    }
            }
        }

        private static bool TryGetIcon(Player.Food food, out Texture2D tex, out Rect uv)
        {
            tex = null;
            uv = new Rect();
            Sprite s = food?.m_item?.GetIcon();
            if (s == null || s.texture == null) return false;
            tex = s.texture;
            Rect r = s.rect; // pixel rect within the sheet (valid for a sliced sub-sprite)
            uv = new Rect(r.x / tex.width, r.y / tex.height, r.width / tex.width, r.height / tex.height);
            return true;
        }

        private static void DrawIcon(Texture2D tex, Rect uv)
        {
            Rect r = GUILayoutUtility.GetRect(IconSize, IconSize, GUILayout.Width(IconSize), GUILayout.Height(IconSize));
            if (tex != null) GUI.DrawTextureWithTexCoords(r, tex, uv);
        }

        // Prefix + remaining time, the stack position and multiplier when given, plus bonuses only when > 0.
        private static string FormatMemberLine(string prefix, PlayerPatches.FoodContribution c)
        {
            return FormatMemberLine(prefix, c, -1, 0f);
        }
        private static string FormatMemberLine(string prefix, PlayerPatches.FoodContribution c, int stackIndex, float multiplier)
        {
            _sb.Clear();
            _sb.Append(prefix).Append(FoodBreakdownUI.FormatTime(c.Food.m_time)).Append(" left");
            if (stackIndex >= 0) _sb.Append("  (stack ").Append(stackIndex + 1).Append(" @ ").Append(Mathf.RoundToInt(multiplier * 100f)).Append("%)");
            if (c.Hp      > 0.01f) _sb.Append("  +").Append(c.Hp.ToString("0.#")).Append(" HP");
            if (c.Stamina > 0.01f) _sb.Append("  +").Append(c.Stamina.ToString("0.#")).Append(" Sta");
            if (c.Eitr    > 0.01f) _sb.Append("  +").Append(c.Eitr.ToString("0.#")).Append(" Eitr");
            return _sb.ToString();
        }

        // ----- getting-fat milestone section ---------------------------------------------------

        // Foldout, collapsed by default so the window opens showing the live stomach first.
        //
        // Layout:
        //   - one row per group (Meat / Sweet / Eitr / Fish): eaten count plus the awards of each tier reached
        //   - vegetables row with the cumulative regen bonus
        //   - spacer, then a bold "Fatness" run-wide total row covering every group
        private static bool _milestonesOpen;
        private static bool _feastLogOpen;

        private static void DrawMilestoneSection()
        {
            // Foldout header — same shape as the stomach section's per-food foldouts.
            if (GUILayout.Button((_milestonesOpen ? "▼ " : "▶ ") + "Getting Fat", _foldoutStyle))
                _milestonesOpen = !_milestonesOpen;
            if (!_milestonesOpen) return;

            Player local = Player.m_localPlayer;
            if (local == null) { GUILayout.Label("(no player)", GiltFrameTheme.Note); return; }
            var counts = MilestoneStore.Load(local);

            // One row per group: "<total eats> eaten" and, once a tier is earned, every tier's award.
            DrawAlternatingMilestoneLine("Meat",   counts, "Meat");
            DrawAlternatingMilestoneLine("Sweet",  counts, "Sweet");
            DrawAlternatingMilestoneLine("Eitr",   counts, "Eitr");
            DrawAlternatingMilestoneLine("Fish",   counts, "Fish");

            // Vegetables get their own line showing the cumulative regen bonus.
            int vegTotal = MilestoneStore.Get(counts, "Vegetable");
            int vegTiers = FoodMilestones.TiersEarned(vegTotal);
            _sb.Clear();
            _sb.Append("Vegetable: ").Append(vegTotal).Append(" eaten");
            if (vegTiers > 0)
            {
                // Cumulative multiplier: each tier scales the prior.
                float regenCumulative = 1f;
                for (int t = 1; t <= vegTiers; t++) regenCumulative *= FoodMilestones.RegenForTier(t);
                _sb.Append("  -  tier ").Append(vegTiers).Append(", +")
                    // (regenCumulative - 1) as a percentage
                   .Append(((regenCumulative - 1f) * 100f).ToString("0.#"))
                   .Append("% regen (health/stamina/eitr)");
            }
            GUILayout.Label(_sb.ToString(), GiltFrameTheme.Value);

            // ---- Fatness: run-total across every group, on its own clearly-separated block ----
            GUILayout.Space(4);

            int fattyTotal = 0;
            foreach (var kv in counts) fattyTotal += kv.Value;
            int fattyTiers = FoodMilestones.FatnessTiersEarned(fattyTotal);
            DrawAlternatingMilestoneLine("Fatness (all foods)", null, // totals are passed in directly
                "Fatness", fattyTotal, fattyTiers, true);
        }

        // Renders one milestone line: the eaten count, then the award of every tier reached so far.
        private static void DrawAlternatingMilestoneLine(string label,
            Dictionary<string, int> counts, string category,
            int totalEatenOverride = -1, int tiersOverride = -1, bool bold = false)
        {
            int total = totalEatenOverride >= 0 ? totalEatenOverride
                                                : MilestoneStore.Get(counts, category);
            int tiers = tiersOverride   >= 0 ? tiersOverride
                                             : FoodMilestones.TiersEarned(total);
            _sb.Clear();
            _sb.Append(label).Append(": ").Append(total).Append(" eaten");
            if (tiers > 0)
            {
                _sb.Append("  -  tier ").Append(tiers).Append(", ");
                for (int t = 1; t <= tiers; t++)
                {
                    if (t > 1) _sb.Append(", ");
                    _sb.Append(FoodMilestones.DescribeTierAward(category, t));
                }
            }
            GUILayout.Label(_sb.ToString(), bold ? GiltFrameTheme.Header : GiltFrameTheme.Value);
        }

        // ----- lifetime feast log --------------------------------------------------------------

        // Lifetime log section, collapsed by default. Loads the character's log on each draw, resolves
        // prefab names to display names through the ObjectDB, sorts by count desc, and lists "Name xN".
        private static void DrawFeastLogSection()
        {
            if (GUILayout.Button((_feastLogOpen ? "▼ " : "▶ ") + "Lifetime Feast Log", _foldoutStyle))
                _feastLogOpen = !_feastLogOpen;
            if (!_feastLogOpen) return;

            Player local = Player.m_localPlayer;
            if (local == null) { GUILayout.Label("(no player)", GiltFrameTheme.Note); return; }
            var log = FoodLifetimeLog.Load(local);
            if (log.Count == 0) { GUILayout.Label("Nothing eaten yet.", GiltFrameTheme.Note); return; }

            // Sort dict by count descending for "what does this character actually live on" readability.
            var sorted = new List<KeyValuePair<string, int>>(log);
            sorted.Sort((a, b) => b.Value.CompareTo(a.Value));

            EnsureItemCache();
            foreach (var kv in sorted)
            {
                string display = ResolveLifetimeDisplayName(kv.Key);
                GUILayout.Label(display + "   x" + kv.Value, _feastLogStyle);
            }
        }

        // Resolves a prefab name to its localized display name via the cached ObjectDB prefabs.
        // Falls back to the raw prefab name if the prefab isn't cached or its shared data is missing.
        private static string ResolveLifetimeDisplayName(string prefabName)
        {
            if (_itemPrefabCache != null && _itemPrefabCache.TryGetValue(prefabName, out GameObject go)
                && go != null)
            {
                ItemDrop.ItemData id = go.GetComponent<ItemDrop>()?.m_itemData;
                if (id?.m_shared != null) return FoodBreakdownUI.Localize(id.m_shared.m_name);
            }
            return prefabName;
        }

        private static void EnsureItemCache()
        {
            if (_itemPrefabCache != null && _itemPrefabCache.Count > 0) return;
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_items == null) return; // not ready — next draw will retry
            _itemPrefabCache = new Dictionary<string, GameObject>();
            foreach (var go in db.m_items)
            {
                if (go == null) continue;
                _itemPrefabCache[go.name] = go;
            }
        }

        // Click-drag resize: a grip near the open window's bottom-right corner. Dragging it grows or
        // shrinks the window, clamped to [Min/Max], and persists the new size on mouse-up.
        private static void HandleResize()
        {
            Rect grip = new Rect(_rect.xMax - IconSize - GripSize, _rect.yMax - IconSize - GripSize, GripSize, GripSize);
            GUI.Box(grip, GUIContent.none, _gripStyle); // drawn after the window, so it renders above the content
            Event e = Event.current;
            if (e == null) return;
            if (!_resizing && e.type == EventType.MouseDown && e.button == 0 && grip.Contains(e.mousePosition))
            {
                _resizing = true;
                _resizeStartMouse = e.mousePosition;
                _resizeStartSize = new Vector2(_rect.width, _rect.height);
                e.Use();
            }
            else if (_resizing && e.type == EventType.MouseDrag && e.button == 0)
            {
                Vector2 delta = e.mousePosition - _resizeStartMouse;
                _rect.width = Mathf.Clamp(_resizeStartSize.x + delta.x, MinWidth, MaxWidth);
                _rect.height = Mathf.Clamp(_resizeStartSize.y + delta.y, MinHeight, MaxHeight);
                e.Use();
            }
            else if (_resizing && (e.type == EventType.MouseUp || e.rawType == EventType.MouseUp))
            {
                _resizing = false;
                Fatty.Configuration.ConfigManager.foodBreakdownPanelWidth.Value = _rect.width;
                Fatty.Configuration.ConfigManager.foodBreakdownPanelHeight.Value = _rect.height;
                e.Use();
            }
            // Keep the panel's last position synced to config so it reopens where the player left it.
            Fatty.Configuration.ConfigManager.foodBreakdownPanelX.Value = _rect.x;
            Fatty.Configuration.ConfigManager.foodBreakdownPanelY.Value = _rect.y;
        }

        // ----- GUIStyle bootstrap --------------------------------------------------------------

        // Build the styles once: a bare window style (the gilt frame is drawn by DrawWindow), gold-on-dark
        // pill and ▼ button, transparent foldout buttons, smaller labels for the lists, and a gold grip.
        private static void EnsureStyles()
        {
            if (_stylesReady) return;
            _stylesReady = true;
            GiltFrameTheme.EnsureBuilt();

            _windowStyle = new GUIStyle();

            // Collapsed pill: flat gilt-on-dark to mirror the open-mode ▼ button's look.
            _closedPillStyle = new GUIStyle(GUI.skin.button)
            {
                fontSize = GiltFrameTheme.Header.fontSize,
                fontStyle = FontStyle.Bold,
                font = GiltFrameTheme.Header.font,
                alignment = TextAnchor.MiddleCenter,
            };
            _closedPillStyle.normal.textColor = GiltFrameTheme.Gold;
            _closedPillStyle.normal.background = MakeTex(new Color(0.05f, 0.045f, 0.03f, 0.95f));
            _closedPillStyle.hover.textColor = GiltFrameTheme.GoldBright;
            _closedPillStyle.hover.background = _closedPillStyle.normal.background;

            // ▼ collapse button: the skin's button with gilt lettering.
            _toggleBtnStyle = new GUIStyle(GUI.skin.button)
            {
                fontSize = GiltFrameTheme.Header.fontSize,
                fontStyle = FontStyle.Bold,
                font = GiltFrameTheme.Header.font,
            };
            _toggleBtnStyle.normal.textColor = GiltFrameTheme.Gold;
            _toggleBtnStyle.hover.textColor = GiltFrameTheme.GoldBright;

            // Foldout button (per-food groups, milestone and log sections): header text with no
            // button background.
            _foldoutStyle = new GUIStyle(GiltFrameTheme.Header)
            {
                alignment = TextAnchor.MiddleLeft,
                padding = new RectOffset(2, 2, 2, 2),
            };
            _foldoutStyle.normal.background = null; _foldoutStyle.hover.background = null;
            _foldoutStyle.hover.textColor = GiltFrameTheme.GoldBright;
            _foldoutStyle.active.textColor = GiltFrameTheme.GoldBright; _foldoutStyle.active.background = null;

            // Nested stomach lines and lifetime log lines, one font size smaller than their base styles.
            _smallLabelStyle = new GUIStyle(GiltFrameTheme.Key) { fontSize = Mathf.Max(6, GiltFrameTheme.Key.fontSize - 1) };
            _feastLogStyle = new GUIStyle(GiltFrameTheme.Value) { fontSize = Mathf.Max(6, GiltFrameTheme.Value.fontSize - 1) };

            // Resize grip: a small gold square. No texture assets shipped, so a flat gold tile.
            _gripStyle = new GUIStyle(GUI.skin.box) { border = new RectOffset(0, 0, 0, 0) };
            _gripStyle.normal.background = MakeTex(GiltFrameTheme.Gold);
        }

        // 1×1 solid color texture used as a GUIStyle background.
        private static Texture2D MakeTex(Color c)
        {
            Texture2D t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.SetPixel(0, 0, c);
            t.Apply();
            return t;
        }

    }

    // HUD food slot extras: a segmented bar along the bottom of each food icon, one cell per food in the
    // slot's group, each tinted by its own remaining time. Also holds shared name/time helpers.
    // Gated by ConfigManager.useSegmentedStackBar (read each frame, so toggling hides the segments on the
    // next sync).
    internal static class FoodBreakdownUI
    {
        private static readonly Color DimSegment  = new Color(0.35f, 0.30f, 0.18f, 0.9f);
        private static readonly Color BrightSegment = new Color(1.00f, 0.86f, 0.35f, 1.00f);
        // Hard ceiling on segments rendered per slot.
        private const int MaxSegments = 8;

        // Per-slot array of segment Images; allocated by BuildSlotExtras.
        private static Image[][] _segments;

        // Builds a segment bar under each food icon. Errors are logged and do not propagate.
        internal static void BuildSlotExtras(Hud hud, Image[] icons, TMP_Text textTemplate)
        {
            try
            {
                if (hud == null || icons == null || icons.Length == 0) return;
                int n = icons.Length;
                _segments = new Image[n][];
                for (int i = 0; i < n; i++)
                {
                    if (icons[i] == null) continue;
                    _segments[i] = BuildSegmentBar(icons[i].transform);
                }
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Segmented Stack Bars. Reason: {ex}");
            }
        }

        // Per-frame sync of each slot's bars (segment count + colors from its FoodGroup), body wrapped in
        // try/catch; on failure the bars are dropped.
        internal static void SyncFrame(int slotCount)
        {
            try
            {
                for (int i = 0; i < slotCount; i++)
                    SyncSegmentBar(i, i < HudPatches.GroupCount ? HudPatches.Groups[i] : null);
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Segmented Stack Bar Sync. Reason: {ex}");
                _segments = null;
            }
        }

        // ----- per-slot rendering -----------------------------------------------------------

        private static void SyncSegmentBar(int slot, HudPatches.FoodGroup g)
        {
            Image[] segs = _segments != null && slot < _segments.Length ? _segments[slot] : null;
            if (segs == null) return;
            int n = Fatty.Configuration.ConfigManager.useSegmentedStackBar.Value ? (g?.Members?.Count ?? 0) : 0;
            for (int i = 0; i < segs.Length; i++)
            {
                Image seg = segs[i];
                if (seg == null) continue;
                if (i >= n) { SetActive(seg.transform, false); continue; }
                SetActive(seg.transform, true);
                PlayerPatches.FoodContribution c = g.Members[i];
                float frac = c.BurnTime > 0f ? Mathf.Clamp01(c.Food.m_time / c.BurnTime) : 0f;
                seg.color = Color.Lerp(DimSegment, BrightSegment, frac);
            }
        }

        // ----- helpers ------------------------------------------------------------------------

        // Localized display name of a food's item. Falls back to the prefab name when the item has no
        // name token.
        internal static string ResolveDisplayName(Player.Food food)
        {
            string token = food?.m_item?.m_shared?.m_name;
            if (string.IsNullOrEmpty(token)) return PlayerPatches.ResolvePrefabName(food);
            return Localize(token);
        }

        // Game's active-language localization lookup with a safe fallback for mid-scene startup.
        internal static string Localize(string token)
        {
            try { return Localization.instance.Localize(token); } catch { return token; }
        }

        // Compact time: whole seconds under a minute ("45s"), otherwise minutes rounded up ("3m").
        internal static string FormatTime(float t)
        {
            if (t <= 0f) return "0s";
            if (t >= 60f) return Mathf.CeilToInt(t / 60f) + "m";
            return Mathf.FloorToInt(t) + "s";
        }

        // ----- segmented stack bar -------------------------------------------------------------

        // One horizontal strip of MaxSegments Image cells along the bottom of the food icon, left to
        // right. Cells are created inactive; SyncSegmentBar activates and colors them per frame, hiding
        // any beyond the current group's member count.
        private static Image[] BuildSegmentBar(Transform iconRoot)
        {
            // Strip parent: full icon width, thin strip just above the icon's bottom edge.
            GameObject stripGo = new GameObject("Fatty_SegmentBar", typeof(RectTransform));
            stripGo.transform.SetParent(iconRoot, false);
            RectTransform stripRt = (RectTransform)stripGo.transform;
            stripRt.anchorMin = new Vector2(0f, 0f);
            stripRt.anchorMax = new Vector2(1f, 0f);
            stripRt.pivot   = new Vector2(0.5f, 0f);
            stripRt.sizeDelta = new Vector2(0f, 4f);
            stripRt.anchoredPosition = new Vector2(0f, 1f);

            Image[] segs = new Image[MaxSegments];
            for (int i = 0; i < MaxSegments; i++)
            {
                GameObject segGo = new GameObject("Seg" + i, typeof(RectTransform));
                segGo.transform.SetParent(stripGo.transform, false);
                RectTransform rt = (RectTransform)segGo.transform;
                // Evenly divided across the strip with 1.5% gutter on each side.
                float gutter = 0.015f;
                rt.anchorMin = new Vector2(i       / (float)MaxSegments + gutter, 0f);
                rt.anchorMax = new Vector2((i + 1) / (float)MaxSegments - gutter, 1f);
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
                Image img = segGo.AddComponent<Image>();
                img.color = DimSegment;
                img.raycastTarget = false;
                segGo.SetActive(false);
                segs[i] = img;
            }
            // Draw the strip above the icon's other children.
            stripGo.transform.SetAsLastSibling();
            return segs;
        }

        // Activate/deactivate a child transform only if the state doesn't already match.
        private static void SetActive(Transform t, bool active)
        {
            if (t != null && t.gameObject.activeSelf != active) t.gameObject.SetActive(active);
        }
    }
}
