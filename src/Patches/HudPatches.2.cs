/*
 * Harmony patches on the game's Hud that widen the food display to five slots and take over its
 * per-frame food drawing. After Hud.Awake, the postfix clones the existing icon, bar and time
 * elements to fill up to TargetSlots. It clones either the single elements side by side or whole
 * slot containers when icons sit under different parents, then adds a gold outline and a hidden
 * stack-count label to each icon. Once Awake has set _customDrawReady, the UpdateFood prefix
 * groups the player's foods by resolved prefab name into the shared Groups list, draws one slot
 * per group and skips the original method. If setup or drawing fails, the game's own drawing runs
 * instead. A third patch hides the time bar and cooldown of status icons whose name hash matches a
 * synergy or drink buff.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HarmonyLib;
using Fatty.Configuration;
using Fatty.Compat;
using Fatty.Synergies;

namespace Fatty.Patches
{
    [HarmonyPatch]
    public static class HudPatches
    {
        /// <summary>
        /// Slot count the HUD is widened to; arrays shorter than this are grown in TryExpand, and
        /// longer ones are left as they are.
        /// </summary>
        private const int TargetSlots = 5;

        /// <summary>
        /// Set only at the end of a successful Awake postfix and reset at its start or on error;
        /// while it is false the UpdateFood prefix lets the game draw.
        /// </summary>
        private static bool _customDrawReady = false;
        /// <summary>
        /// Optional stack-count labels, index-aligned with m_foodIcons; an entry stays null where
        /// the icon was null or cloning the label failed.
        /// </summary>
        private static TMP_Text[] _countLabels = null;
        /// <summary>
        /// Number of valid entries in Groups for the current frame; entries at or beyond it are
        /// left over from earlier frames and waiting to be reused.
        /// </summary>
        internal static int GroupCount = 0;

        /// <summary>
        /// One HUD slot, holding the foods that share a resolved prefab name, with Rep set to the
        /// first such food seen in the frame.
        /// </summary>
        internal class FoodGroup
        {
            public Player.Food Rep;
            public int Count;
            /// <summary>
            /// ActiveTime holds the time of the last food added to the group, and TotalTime holds
            /// the sum over all of them.
            /// </summary>
            public float ActiveTime;
            public float TotalTime;
            public readonly List<PlayerPatches.FoodContribution> Members = new List<PlayerPatches.FoodContribution>();
        }

        /// <summary>
        /// Kept across frames so FoodGroup objects are not reallocated on every UpdateFood; only
        /// the first GroupCount entries are meaningful.
        /// </summary>
        internal static readonly List<FoodGroup> Groups = new List<FoodGroup>();
        /// <summary>
        /// Maps a prefab key to its index in Groups for the current frame; cleared at the start of
        /// each draw.
        /// </summary>
        private static readonly Dictionary<string, int> _groupIndex = new Dictionary<string, int>();
        /// <summary>
        /// Handed to ComputeContribution for every food and cleared each frame, so whatever it
        /// tracks restarts with every draw.
        /// </summary>
        private static readonly Dictionary<string, int> _stackSeen = new Dictionary<string, int>();

        internal static readonly UnityEngine.Color GoldTrim = new UnityEngine.Color(0.82f, 0.66f, 0.22f, 1f);
        internal static readonly UnityEngine.Color GoldText = new UnityEngine.Color(1f, 0.86f, 0.35f, 1f);

        private static void Bail(string reason)
        {
            FattyPlugin.Instance.Log.LogWarning("Fatty Mod: Food HUD expansion skipped - " + reason + ".");
        }

        /// <summary>
        /// Copies up to length elements into a new array and leaves the rest at default, which is
        /// null for the component arrays until the expand helpers fill them. For example, 3 icons
        /// grown to 5 give [a, b, c, null, null].
        /// </summary>
        private static T[] Grow<T>(T[] src, int length)
        {
            T[] dst = new T[length];
            for (int i = 0; i < src.Length && i < length; i++) dst[i] = src[i];
            return dst;
        }

        /// <summary>
        /// Returns the first non-null element, or null for a null or all-null array; used to pick a
        /// text template for the count labels.
        /// </summary>
        private static T FirstNonNull<T>(T[] arr) where T : class
        {
            if (arr == null) return null;
            foreach (T v in arr) { if (v != null) return v; }
            return null;
        }

        /// <summary>
        /// Rolls back a partial expansion by destroying every GameObject cloned so far.
        /// </summary>
        private static void DestroyClones(List<GameObject> objs)
        {
            foreach (GameObject g in objs)
                if (g != null) UnityEngine.Object.Destroy(g);
        }

        /// <summary>
        /// Depth-first search that checks the root before its children for a transform with this
        /// exact name that also carries a T; a matching name without a T keeps the search going.
        /// </summary>
        private static T FindComp<T>(Transform root, string name) where T : UnityEngine.Component
        {
            if (root.name == name)
            {
                T c = root.GetComponent<T>();
                if (c != null) return c;
            }
            for (int i = 0; i < root.childCount; i++)
            {
                T f = FindComp<T>(root.GetChild(i), name);
                if (f != null) return f;
            }
            return default(T);
        }

        /// <summary>
        /// Builds the extra slots all-or-nothing. The refs are replaced only after the bars and the
        /// icons/times all succeed; otherwise every clone is destroyed and the HUD keeps its
        /// original slot count.
        /// </summary>
        private static void TryExpand(ref Image[] icons, ref Image[] bars, ref TMP_Text[] times, int existing)
        {
            // Two slots are needed because the spacing between slots is measured as the slot 1
            // position minus the slot 0 position.
            if (existing < 2)
            {
                Bail("need >=2 existing slots to derive the layout spacing; keeping current count");
                return;
            }
            if (icons[0] == null || icons[1] == null || bars[0] == null || bars[1] == null || times[0] == null || times[1] == null)
            {
                Bail("slot 0/1 has a null component; keeping current count");
                return;
            }

            Image[] newIcons = Grow(icons, TargetSlots);
            Image[] newBars = Grow(bars, TargetSlots);
            TMP_Text[] newTimes = Grow(times, TargetSlots);
            List<GameObject> created = new List<GameObject>();

            bool barsOk = ExpandArray(bars, newBars, existing, created);
            // Icons with different parents each live inside their own slot container, so whole
            // containers are cloned instead of single icons.
            bool grouped = icons[0].transform.parent != icons[1].transform.parent;
            bool iconsOk = grouped
                ? ExpandIconGroups(icons, times, newIcons, newTimes, existing, created)
                : ExpandArray(icons, newIcons, existing, created) && ExpandArray(times, newTimes, existing, created);

            if (!barsOk || !iconsOk)
            {
                DestroyClones(created);
                Bail("could not build extra slots (bars ok: " + barsOk + ", icons ok: " + iconsOk + "); keeping " + existing + " slot(s)");
                return;
            }

            icons = newIcons;
            bars = newBars;
            times = newTimes;
            FattyPlugin.Instance.Log.LogInfo("Fatty: expanded food HUD " + existing + " -> " + TargetSlots + " slots (icons " + (grouped ? "grouped" : "parallel") + ").");
        }

        /// <summary>
        /// Fills dst from index existing up to TargetSlots with clones of src[0] placed by the slot
        /// 0 to slot 1 step; stops at the first failed clone and returns false, leaving cleanup to
        /// the caller.
        /// </summary>
        private static bool ExpandArray<T>(T[] src, T[] dst, int existing, List<GameObject> created)
            where T : UnityEngine.Component
        {
            for (int i = existing; i < TargetSlots; i++)
            {
                T clone = CloneComponent<T>(src[0], src[1], i, created);
                if (clone == null) return false;
                dst[i] = clone;
            }
            return true;
        }

        /// <summary>
        /// Clones the template's whole GameObject under the same parent and places it at the
        /// template position plus step × slot, where step is next minus template anchored position.
        /// For example, template at (0,0), next at (40,0) and slot 3 give (120,0). If any of the
        /// three transforms is not a RectTransform, the clone keeps the template's position.
        /// </summary>
        private static T CloneComponent<T>(T template, T next, int slot, List<GameObject> created)
            where T : UnityEngine.Component
        {
            if (template == null) return default(T);
            GameObject clone = UnityEngine.Object.Instantiate<GameObject>(template.gameObject, template.transform.parent);
            clone.name = template.gameObject.name + "_Fatty" + slot;
            // Recorded before the component check, so a clone that lacks a T is still destroyed on
            // rollback.
            created.Add(clone);
            T comp = clone.GetComponent<T>();
            if (comp == null) return default(T);

            RectTransform t = template.transform as RectTransform;
            if (t != null)
            {
                RectTransform n = next.transform as RectTransform;
                if (n != null)
                {
                    RectTransform c = clone.transform as RectTransform;
                    if (c != null)
                    {
                        Vector2 step = n.anchoredPosition - t.anchoredPosition;
                        c.anchoredPosition = t.anchoredPosition + step * slot;
                    }
                }
            }
            return comp;
        }

        /// <summary>
        /// For each missing slot, clones the container of icon 0, then finds the icon inside the
        /// clone by the original name. The time text is found the same way when it lives in that
        /// container.
        /// </summary>
        private static bool ExpandIconGroups(Image[] icons, TMP_Text[] times,
            Image[] newIcons, TMP_Text[] newTimes, int existing, List<GameObject> created)
        {
            Transform a = icons[0].transform.parent;
            Transform b = icons[1].transform.parent;
            if (a == null || b == null) return false;

            string iconName = icons[0].name;
            string timeName = times[0].name;
            // When the time text is outside the icon container, it is cloned separately with
            // ExpandArray after the loop.
            bool timeInA = times[0].transform.IsChildOf(a);

            RectTransform ra = a as RectTransform;
            Vector2 aPos = ra != null ? ra.anchoredPosition : Vector2.zero;
            RectTransform rb = b as RectTransform;
            Vector2 delta = rb != null ? rb.anchoredPosition - aPos : Vector2.zero;
            // Zero spacing would stack every new slot on slot 0, so expansion is refused; parents
            // that are not RectTransforms also end up here.
            if (delta == Vector2.zero) return false;

            for (int i = existing; i < TargetSlots; i++)
            {
                GameObject go = UnityEngine.Object.Instantiate<GameObject>(a.gameObject, a.parent);
                go.name = "Fatty_FoodSlot" + i;
                created.Add(go);
                RectTransform rc = go.transform as RectTransform;
                // Same arithmetic as CloneComponent but measured between containers: slot i sits
                // at aPos + delta × i, so with delta (0,-50), slot 4 lands 200 units below slot 0.
                if (rc != null) rc.anchoredPosition = aPos + delta * i;

                UnityEngine.UI.Image img = FindComp<UnityEngine.UI.Image>(go.transform, iconName);
                if (img == null) return false;
                newIcons[i] = img;

                if (timeInA)
                {
                    TMP_Text txt = FindComp<TMP_Text>(go.transform, timeName);
                    if (txt == null) return false;
                    newTimes[i] = txt;
                }
            }

            if (!timeInA && !ExpandArray(times, newTimes, existing, created)) return false;
            return true;
        }

        /// <summary>
        /// Adds the gold outline only when the icon has no Outline yet, so a second Awake on the
        /// same icon does not stack outlines.
        /// </summary>
        private static void StyleIcon(UnityEngine.UI.Image icon)
        {
            if (icon == null) return;
            if (icon.gameObject.GetComponent<UnityEngine.UI.Outline>() != null) return;
            UnityEngine.UI.Outline ol = icon.gameObject.AddComponent<UnityEngine.UI.Outline>();
            ol.effectColor = GoldTrim;
            ol.effectDistance = new UnityEngine.Vector2(2f, 2f);
        }

        /// <summary>
        /// Clones a text object under parent, clears its text and turns off auto sizing; if the
        /// clone has no TMP_Text, it is destroyed and null is returned.
        /// </summary>
        internal static TMP_Text CloneText(Transform parent, TMP_Text template, string name)
        {
            if (parent == null || template == null) return null;
            GameObject go = UnityEngine.Object.Instantiate<GameObject>(template.gameObject, parent);
            go.name = name;
            TMP_Text t = go.GetComponent<TMP_Text>();
            if (t == null) { UnityEngine.Object.Destroy(go); return null; }
            t.text = string.Empty;
            t.enableAutoSizing = false;
            return t;
        }

        /// <summary>
        /// The label is pinned to the icon's top-right corner, inset by one unit, and made the last
        /// sibling so it draws above the icon. It starts hidden until a group holds more than one
        /// food.
        /// </summary>
        private static TMP_Text CreateCountLabel(Transform iconRoot, TMP_Text template)
        {
            TMP_Text t = HudPatches.CloneText(iconRoot, template, "Fatty_StackCount");
            if (t == null) return null;
            GameObject go = t.gameObject;
            t.color = GoldText;
            t.fontStyle = FontStyles.Bold;
            t.alignment = TextAlignmentOptions.BottomRight;
            t.raycastTarget = false;
            RectTransform rt = go.transform as RectTransform;
            if (rt != null) { rt.anchorMin = new UnityEngine.Vector2(1f, 1f); rt.anchorMax = new UnityEngine.Vector2(1f, 1f); rt.pivot = new UnityEngine.Vector2(1f, 1f); rt.anchoredPosition = new UnityEngine.Vector2(-1f, -1f); }
            go.transform.SetAsLastSibling();
            go.SetActive(false);
            return t;
        }

        /// <summary>
        /// Blocks the breakdown hotkey while chat has focus or the console, text input, menu or
        /// inventory is open, so typing or menu use does not toggle it.
        /// </summary>
        private static bool CanAcceptHotkey()
        {
            if (Chat.instance != null && Chat.instance.HasFocus()) return false;
            if (Console.IsVisible()) return false;
            if (TextInput.IsVisible()) return false;
            if (Menu.IsVisible()) return false;
            if (InventoryGui.IsVisible()) return false;
            return true;
        }

        /// <summary>
        /// Calls SetActive only when the state actually changes.
        /// </summary>
        private static void SetActiveSafe(Transform t, bool active)
        {
            if (t != null && t.gameObject.activeSelf != active) t.gameObject.SetActive(active);
        }

        /// <summary>
        /// Runs after the game sets up its food arrays. The ref parameters let TryExpand swap in
        /// the widened arrays, so the Hud's own fields point to them afterwards. Any exception
        /// leaves the custom draw off, so UpdateFood falls back to the game.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "Awake")]
        [HarmonyPostfix]
        public static void Hud_Awake_Postfix(Hud __instance,
            ref Image[] ___m_foodIcons, ref Image[] ___m_foodBars, ref TMP_Text[] ___m_foodTime, RectTransform ___m_foodBarRoot)
        {
            // Reset first, so a failure partway through never leaves the prefix drawing with
            // labels from an earlier Hud.
            _customDrawReady = false;
            _countLabels = null;
            try
            {
                if (___m_foodIcons == null || ___m_foodBars == null || ___m_foodTime == null)
                {
                    Bail("food icon/bar/time arrays are null");
                    return;
                }
                int existing = ___m_foodIcons.Length;
                // The three arrays must be parallel; a mismatch would pair the wrong icon, bar and
                // time in a slot.
                if (existing < 1 || ___m_foodBars.Length != existing || ___m_foodTime.Length != existing)
                {
                    Bail("food arrays empty or mismatched (icons=" + ___m_foodIcons.Length +
                         ", bars=" + ___m_foodBars.Length + ", time=" + ___m_foodTime.Length + ")");
                    return;
                }

                if (existing < TargetSlots)
                    TryExpand(ref ___m_foodIcons, ref ___m_foodBars, ref ___m_foodTime, existing);

                // Read again after TryExpand: it is TargetSlots when expansion succeeded, and
                // otherwise the original count, which may also exceed TargetSlots.
                int count = ___m_foodIcons.Length;

                TMP_Text[] counts = new TMP_Text[count];
                TMP_Text countTpl = FirstNonNull(___m_foodTime);
                for (int i = 0; i < count; i++)
                {
                    if (___m_foodIcons[i] == null) continue;
                    StyleIcon(___m_foodIcons[i]);
                    counts[i] = CreateCountLabel(___m_foodIcons[i].transform, countTpl);
                }
                _countLabels = counts;
                _customDrawReady = true;
                FattyPlugin.Instance.Log.LogInfo("Fatty: food HUD ready with " + count + " slot(s); custom steady draw active.");

                // A failure here is logged separately and does not undo the custom draw enabled
                // above.
                try { FoodBreakdownUI.BuildSlotExtras(__instance, ___m_foodIcons, countTpl); }
                catch (Exception ex) { FattyPlugin.Instance.Log.LogError("Fatty Mod: Feature Lost - Food Breakdown/Feast Log UI. Reason: " + ex); }
            }
            catch (Exception ex)
            {
                _customDrawReady = false;
                _countLabels = null;
                FattyPlugin.Instance.Log.LogError("Fatty Mod: Feature Lost - Food HUD Setup. Reason: " + ex);
            }
        }

        /// <summary>
        /// Replaces the game's food drawing while _customDrawReady is set. It returns false to skip
        /// the original on success, and true to let the original run when setup failed, inputs are
        /// missing or drawing throws.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "UpdateFood")]
        [HarmonyPrefix]
        public static bool Hud_UpdateFood_Prefix(
            Hud __instance, Player player,
            Image[] ___m_foodIcons, Image[] ___m_foodBars, TMP_Text[] ___m_foodTime,
            RectTransform ___m_foodBarRoot, RectTransform ___m_foodBaseBar)
        {
            if (!_customDrawReady) return true;
            if (player == null) return true;
            if (___m_foodIcons == null || ___m_foodBars == null || ___m_foodTime == null) return true;

            try
            {
                List<Player.Food> foods = player.GetFoods();

                // Groups are rebuilt from scratch each frame in food-list order, so slot order
                // follows each prefab's first appearance.
                GroupCount = 0;
                _groupIndex.Clear();
                _stackSeen.Clear();

                bool decayOff = ConfigManager.noFoodDecay.Value;
                float mult = FoodDuration.GetMultiplier();
                float healthBenefit = FoodDuration.GetHealthBenefit();
                float staminaBenefit = FoodDuration.GetStaminaBenefit();
                float eitrBenefit = FoodDuration.GetEitrBenefit();

                if (foods != null)
                {
                    foreach (Player.Food f in foods)
                    {
                        if (f == null || f.m_item == null || f.m_item.m_shared == null) continue;
                        // Foods with no resolvable name all share the "?" group.
                        string key = PlayerPatches.ResolvePrefabName(f);
                        if (string.IsNullOrEmpty(key)) key = "?";

                        PlayerPatches.FoodContribution c = PlayerPatches.ComputeContribution(
                            f, _stackSeen, decayOff, mult, healthBenefit, staminaBenefit, eitrBenefit);

                        FoodGroup g;
                        int idx;
                        // For example, two foods of the same prefab with times 1200 and 900 give
                        // Count 2, TotalTime 2100 and ActiveTime 900, the last one seen.
                        if (_groupIndex.TryGetValue(key, out idx))
                        {
                            g = Groups[idx];
                            g.Count++;
                            g.TotalTime += f.m_time;
                            g.ActiveTime = f.m_time;
                        }
                        else
                        {
                            idx = GroupCount++;
                            // A reused group must drop last frame's Members; a new group starts
                            // with an empty list.
                            if (idx < Groups.Count) { g = Groups[idx]; g.Members.Clear(); }
                            else { g = new FoodGroup(); Groups.Add(g); }
                            g.Rep = f;
                            g.Count = 1; g.TotalTime = f.m_time; g.ActiveTime = f.m_time;
                            _groupIndex[key] = idx;
                        }
                        g.Members.Add(c);
                    }
                }

                // Base bar width is 32 units per 25 HP, so a base food HP of 75 gives a width of
                // 96.
                if (___m_foodBaseBar != null)
                    ___m_foodBaseBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                        player.GetBaseFoodHP() / 25f * 32f);

                int slots = ___m_foodIcons.Length;
                for (int i = 0; i < slots; i++)
                {
                    Image icon = i < ___m_foodIcons.Length ? ___m_foodIcons[i] : null;
                    Image bar = i < ___m_foodBars.Length ? ___m_foodBars[i] : null;
                    TMP_Text time = i < ___m_foodTime.Length ? ___m_foodTime[i] : null;
                    TMP_Text cnt = (_countLabels != null && i < _countLabels.Length) ? _countLabels[i] : null;

                    // Slots past the group count are hidden; when there are more groups than
                    // slots, the extra groups are not drawn.
                    bool active = i < GroupCount;

                    if (icon != null) SetActiveSafe(icon.transform, active);
                    if (bar != null) SetActiveSafe(bar.transform, active);
                    if (time != null) SetActiveSafe(time.transform, active);

                    if (active)
                    {
                        FoodGroup g = Groups[i];
                        if (icon != null && g.Rep != null && g.Rep.m_item != null)
                        {
                            icon.sprite = g.Rep.m_item.GetIcon();
                            icon.color = Color.white;
                        }
                        if (time != null)
                        {
                            float t = g.ActiveTime;
                            // Minutes are rounded up and seconds down, so 61 s shows "2m" and 59.9
                            // s shows "59s".
                            time.text = (t >= 60f) ? (Mathf.CeilToInt(t / 60f).ToString() + "m") : (Mathf.FloorToInt(t).ToString() + "s");
                            time.color = Color.white;
                        }
                        if (cnt != null)
                        {
                            // The "xN" count shows only for stacks of two or more and only when
                            // the segmented stack bar option is off; otherwise the label is
                            // hidden.
                            if (g.Count > 1 && !ConfigManager.useSegmentedStackBar.Value) { cnt.text = "x" + g.Count; SetActiveSafe(cnt.transform, true); }
                            else SetActiveSafe(cnt.transform, false);
                        }
                    }
                    else
                    {
                        if (cnt != null) SetActiveSafe(cnt.transform, false);
                    }
                }

                // The bar root width uses max health on the same 32-per-25 scale, rounded up, so
                // 110 HP gives 141.
                if (___m_foodBarRoot != null)
                    ___m_foodBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                        Mathf.Ceil(player.GetMaxHealth() / 25f * 32f));

                // The hotkey is polled here because this prefix runs on every HUD food update.
                if (ConfigManager.breakdownToggleKey.Value.IsDown() && CanAcceptHotkey())
                    FeastLedgerGui.Toggle();

                // Passes the number of slots drawn this frame to the breakdown UI.
                FoodBreakdownUI.SyncFrame(slots);
                return false;
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError("Fatty Mod: Feature Lost - Food HUD Draw. Reason: " + ex);
                return true;
            }
        }

        /// <summary>
        /// After the game lays out status effect icons, hides the TimeBar and Cooldown children of
        /// each slot whose effect matches one of the four synergy hashes or any drink buff hash.
        /// Effects and slots are paired by index, up to the shorter list.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "UpdateStatusEffects")]
        [HarmonyPostfix]
        public static void Hud_UpdateStatusEffects_Postfix(List<StatusEffect> statusEffects, List<RectTransform> ___m_statusEffects)
        {
            try
            {
                if (statusEffects == null || ___m_statusEffects == null) return;
                int len = Mathf.Min(statusEffects.Count, ___m_statusEffects.Count);
                for (int i = 0; i < len; i++)
                {
                    StatusEffect se = statusEffects[i];
                    if (se == null) continue;
                    int hash = se.NameHash();

                    bool isSynergy = (hash == SynergyEffects.BalancedDietHash ||
                                      hash == SynergyEffects.SugarRushHash ||
                                      hash == SynergyEffects.FishermanHash ||
                                      hash == SynergyEffects.LumberjackHash);
                    if (!isSynergy)
                    {
                        int[] drinks = DrinkBuffs.AllHashes;
                        for (int d = 0; d < drinks.Length; d++)
                            if (hash == drinks[d]) { isSynergy = true; break; }
                    }
                    if (!isSynergy) continue;

                    RectTransform slot = ___m_statusEffects[i];
                    if (slot == null) continue;

                    Transform timeBar = slot.Find("TimeBar");
                    if (timeBar != null) timeBar.gameObject.SetActive(false);
                    Transform cooldown = slot.Find("Cooldown");
                    if (cooldown != null) cooldown.gameObject.SetActive(false);
                }
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError("Fatty Mod: Feature Lost - Synergy Status Icon Cleanup. Reason: " + ex);
            }
        }
    }
}
