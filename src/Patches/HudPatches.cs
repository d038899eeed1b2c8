/*
 * Takes over the game's food HUD through Harmony patches on Hud. After Hud.Awake, a postfix grows
 * the parallel icon, bar and time arrays to fourteen slots by cloning the first slots along the
 * spacing measured between slot 0 and slot 1. It then adds a hidden gold count label to every
 * icon, records each slot's root, and only after all of that sets the ready flag. While that flag
 * is set, each Hud.UpdateFood call is replaced: the player's foods are merged by resolved name
 * into pooled FoodGroup entries, those groups are painted into the slots, and the breakdown hotkey
 * and per-slot tooltip sync run afterwards. A separate postfix hides the TimeBar and Cooldown
 * children on status icons whose hash matches a synergy effect or a drink buff.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Fatty.Configuration;
using Fatty.Synergies;
using Fatty.Compat;

namespace Fatty.Patches
{
    /// <summary>
    /// Class-level marker so Harmony's patch scan picks up the method-level HarmonyPatch attributes
    /// below; every patch here targets Hud.
    /// </summary>
    [HarmonyPatch]
    public static class HudPatches
    {
        /// <summary>True once the HUD is confirmed bespoke (countLabels, grouped icons and slotRoots all set).</summary>
        private static bool _customDrawReady = false;

        /// <summary>Number of food slots the HUD is expanded to.</summary>
        private static int TargetSlots => 14;

        /// <summary>The extra "xN" stack count labels, one per slot icon.</summary>
        private static TMP_Text[] _countLabels;

        /// <summary>The food slot root each index lives under: the expanded icons don't share a strip, so a
        /// slot can only be switched off by going up to this.</summary>
        private static Transform[] _slotRoots;

        // --- Stack merging -------------------------------------------------------------------------------

        /// <summary>One stack as drawn. <see cref="Rep"/> is the member the graphics follow.</summary>
        internal class FoodGroup
        {
            /// <summary>
            /// The first food that created the group this frame; later members with the same name
            /// never replace it, so the slot's sprite always comes from it.
            /// </summary>
            public Player.Food Rep;
            /// <summary>
            /// Number of foods merged under one name; 1 means no stack, and the xN label only
            /// appears when this is above 1.
            /// </summary>
            public int Count;
            /// <summary>
            /// Remaining time of the last food added to the group, in the order the player's list
            /// is read, which is what the slot's timer shows.
            /// </summary>
            public float ActiveTime;
            /// <summary>
            /// Sum of m_time over all members, e.g. two meals at 300 and 120 seconds give 420.
            /// </summary>
            public float TotalTime;
            /// <summary>
            /// One contribution per merged food, in reading order; cleared only when the pooled
            /// group object is reused for a new name.
            /// </summary>
            public readonly List<PlayerPatches.FoodContribution> Members = new List<PlayerPatches.FoodContribution>();
        }

        /// <summary>
        /// Pool of groups reused across frames: entries at or beyond GroupCount are left over from
        /// earlier frames and must not be read.
        /// </summary>
        internal static readonly List<FoodGroup> Groups = new List<FoodGroup>();
        /// <summary>
        /// Maps a resolved food name to its index in Groups for the current frame only; cleared at
        /// the start of each draw.
        /// </summary>
        private static readonly Dictionary<string, int> _groupIndex = new Dictionary<string, int>();
        /// <summary>
        /// Handed to ComputeContribution for every food and cleared once per draw, so each frame's
        /// contributions start from an empty dictionary.
        /// </summary>
        private static readonly Dictionary<string, int> _stackSeen = new Dictionary<string, int>();

        /// <summary>Number of live slots.</summary>
        internal static int GroupCount = 0;

        /// <summary>Gold for the count suffix.</summary>
        internal static readonly Color GoldText = new Color(1f, 0.86f, 0.35f, 1f);
        /// <summary>
        /// Outline colour that StyleIcon applies to every slot icon, original and cloned alike.
        /// </summary>
        internal static readonly Color GoldTrim = new Color(0.82f, 0.66f, 0.22f, 1f);

        /// <summary>
        /// Hud.Awake builds the food HUD once, then recycles the icons. When the layout allows it (slot
        /// spacing read off the instance, not assumed) we add extra slots. When it does not, the mod keeps
        /// the existing slot count.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "Awake")]
        [HarmonyPostfix]
        public static void Hud_Awake_Postfix(Hud __instance,
            ref Image[] ___m_foodIcons, ref Image[] ___m_foodBars, ref TMP_Text[] ___m_foodTime,
            RectTransform ___m_foodBarRoot)
        {
            // Always reset first: if this pass bails halfway through, a stale "ready" flag from an earlier
            // Hud instance would let Hud.UpdateFood index arrays that no longer line up.
            _customDrawReady = false;
            // Cleared together with the flag so a failed pass never leaves count labels from a
            // previous HUD in use.
            _countLabels = null;

            try
            {
                // Any missing array means the HUD is not in a shape the custom draw can index, so
                // the game keeps drawing on its own.
                if (___m_foodIcons == null || ___m_foodBars == null || ___m_foodTime == null)
                {
                    Bail("food icon/bar/time arrays are null");
                    return;
                }

                int existing = ___m_foodIcons.Length;

                // A disagreement between the three arrays means a layout this mod has never seen.
                // Refuse rather than draw a mismatched set.
                if (existing < 1 || ___m_foodBars.Length != existing || ___m_foodTime.Length != existing)
                {
                    Bail($"food arrays empty or mismatched " +
                         $"(icons={___m_foodIcons.Length}, bars={___m_foodBars.Length}, time={___m_foodTime.Length})");
                    return;
                }

                // Expansion only ever grows the HUD; a layout that already has fourteen or more
                // slots keeps its length.
                if (existing < TargetSlots)
                {
                    // Passed by ref so that a successful expansion replaces Hud's own fields,
                    // since Harmony writes ref field parameters back to the instance; on failure
                    // the arrays are left exactly as they were.
                    TryExpand(ref ___m_foodIcons, ref ___m_foodBars, ref ___m_foodTime, existing);
                }

                // Read after TryExpand, so this is 14 on success or the original count when
                // expansion was skipped.
                int slots = ___m_foodIcons.Length;

                // A mod-owned label next to every icon carries the "xN" suffix for stacked food, so the
                // plain meal timer stays untouched.
                TMP_Text[] countLabels = new TMP_Text[slots];
                // The first non-null time label is the font and style template for every count
                // label; if all of them are null, CloneText returns null and no slot gets a label.
                TMP_Text template = FirstNonNull(___m_foodTime);
                for (int i = 0; i < slots; i++)
                {
                    // Null icons get no styling and no label, so countLabels keeps a null at that
                    // index, which the draw loop checks for.
                    if (___m_foodIcons[i] == null) continue;
                    StyleIcon(___m_foodIcons[i]);
                    countLabels[i] = CreateCountLabel(___m_foodIcons[i].transform, template);
                }
                _countLabels = countLabels;

                // Built from the final icon array so its indices line up with the slots the
                // UpdateFood prefix draws.
                _slotRoots = BuildSlotRoots(___m_foodIcons);

                // Only flip the switch once everything is set up. Until then Hud.UpdateFood falls through
                // to its own drawing.
                _customDrawReady = true;

                FattyPlugin.Instance.Log.LogInfo(
                    $"Fatty: food HUD ready with {slots} slot(s); custom steady draw active.");

                // Companion surfaces. Guarded separately: a failure there must never take the expanded HUD
                // down with it.
                try
                {
                    // Runs after the flag is set, so a failure inside BuildSlotExtras is logged
                    // while the custom draw stays active.
                    FoodBreakdownUI.BuildSlotExtras(__instance, ___m_foodIcons, template);
                }
                catch (Exception exExtras) { FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food Breakdown/Feast Log UI. Reason: {exExtras}"); }
            }
            catch (Exception ex) { _customDrawReady = false; _countLabels = null; FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food HUD Setup. Reason: {ex}"); }
        }

        /// <summary>Grows the three parallel arrays to <see cref="TargetSlots"/> by cloning existing slots.</summary>
        private static void TryExpand(ref Image[] icons, ref Image[] bars, ref TMP_Text[] times, int existing)
        {
            // Spacing is measured as slot 1 minus slot 0, so at least two existing slots are
            // required.
            if (existing < 2)
            {
                Bail("need >=2 existing slots to derive the layout spacing; keeping current count");
                return;
            }
            // Both reference slots are used below as templates and as sources of the step, so any
            // null among them aborts before anything is cloned.
            if (icons[0] == null || icons[1] == null || bars[0] == null || bars[1] == null || times[0] == null || times[1] == null)
            {
                Bail("slot 0/1 has a null component; keeping current count");
                return;
            }

            // The grown arrays hold the original entries at their own indices and nulls from
            // existing upward until clones fill them.
            var newIcons = Grow(icons, TargetSlots);
            var newBars = Grow(bars, TargetSlots);
            var newTimes = Grow(times, TargetSlots);

            // Collects every instantiated GameObject from all three expansions so that a failure
            // anywhere can destroy them together.
            var created = new List<GameObject>();
            // Bars are always cloned one by one next to bar 0, whatever the icon layout.
            bool barsOk = ExpandArray(bars, newBars, existing, created);

            // When each icon sits in its own wrapper, ExpandIconGroups clones that wrapper; otherwise the
            // icons and time labels are cloned in parallel.
            bool grouped = icons[0].transform.parent != icons[1].transform.parent;
            // In the grouped layout, time labels are handled inside ExpandIconGroups; in the
            // parallel layout, times are only tried after the icon clones succeed, because &&
            // short-circuits.
            bool iconsOk = grouped
                ? ExpandIconGroups(icons, times, newIcons, newTimes, existing, created)
                : ExpandArray(icons, newIcons, existing, created) && ExpandArray(times, newTimes, existing, created);

            if (!barsOk || !iconsOk)
            {
                // All-or-nothing: a half-built set would leave some indices drawable and others null, which
                // Hud.UpdateFood cannot follow. Unroll the clones and keep the existing layout.
                DestroyClones(created);
                Bail($"could not build extra slots (bars ok: {barsOk}, icons ok: {iconsOk}); keeping {existing} slot(s)");
                return;
            }

            // Reached only when every clone exists, so the caller's three arrays are swapped
            // together.
            icons = newIcons; bars = newBars; times = newTimes;

            FattyPlugin.Instance.Log.LogInfo(
                $"Fatty: expanded food HUD {existing} -> {TargetSlots} slots (icons {(grouped ? "grouped" : "parallel")}).");
        }

        /// <summary>Fills indices [<paramref name="existing"/>, <see cref="TargetSlots"/>) of
        /// <paramref name="dst"/> with clones of slot 0.</summary>
        private static bool ExpandArray<T>(T[] src, T[] dst, int existing, List<GameObject> created) where T : Component
        {
            // Every new index is a clone of slot 0, moved by its own index times the slot 0 to
            // slot 1 step; the first failed clone stops the loop and returns false, leaving the
            // rest of dst null.
            for (int i = existing; i < TargetSlots; i++)
            {
                T c = CloneComponent(src[0], src[1], i, created);
                if (c == null) return false;
                dst[i] = c;
            }
            return true;
        }

        private static T CloneComponent<T>(T template, T next, int slot, List<GameObject> created) where T : Component
        {
            // A null template yields null, which ExpandArray treats as failure.
            if (template == null) return null;
            // Instantiated under the template's parent so the clone joins the same layout
            // container.
            GameObject go = UnityEngine.Object.Instantiate(template.gameObject, template.transform.parent);
            go.name = template.gameObject.name + "_Fatty" + slot;
            // Registered before the component check, so even a clone rejected on the next lines is
            // destroyed on rollback.
            created.Add(go);

            T c = go.GetComponent<T>();
            if (c == null) return null;

            // Lay the clone on the layout's own running step (slot0 -> slot1), so the spacing is derived from
            // the instance rather than hardcoded.
            if (template.transform is RectTransform tpl)
            {
                var nxt = next.transform as RectTransform;
                var mine = go.transform as RectTransform;
                if (nxt != null && mine != null)
                {
                    // Example: slot 0 at (10, 0) and slot 1 at (50, 0) give a step of (40, 0), so
                    // slot 5 lands at (210, 0). If either transform is not a RectTransform, the
                    // clone keeps slot 0's position.
                    Vector2 step = nxt.anchoredPosition - tpl.anchoredPosition;
                    mine.anchoredPosition = tpl.anchoredPosition + step * slot;
                }
            }
            return c;
        }

        private static bool ExpandIconGroups(Image[] icons, TMP_Text[] times, Image[] newIcons,
            TMP_Text[] newTimes, int existing, List<GameObject> created)
        {
            // Here each slot's wrapper, the icon's parent, is cloned as a whole and carries every
            // child with it.
            var iconGroup = icons[0].transform.parent;
            var next = icons[1].transform.parent;
            if (iconGroup == null || next == null)
            {
                return false;
            }

            // The object names of slot 0's icon and time label are used to find the matching
            // objects inside each cloned wrapper.
            string iconName = icons[0].name;
            string timeName = times[0].name;
            // When the time label lives inside the wrapper, it is cloned along with it and found
            // by name; otherwise time labels are cloned separately afterwards.
            bool reuseTimes = times[0].transform.IsChildOf(iconGroup);
            // Positions are measured on the wrappers, not on the icons; a wrapper that is not a
            // RectTransform counts as the origin.
            var firstPosition = iconGroup is RectTransform parentRect ? parentRect.anchoredPosition : Vector2.zero;
            var step = next is RectTransform nextRect
                ? nextRect.anchoredPosition - firstPosition
                : Vector2.zero;

            // A zero step would stack every clone on top of slot 0, so it counts as failure; this
            // includes the case where the second wrapper is not a RectTransform.
            if (step == Vector2.zero)
            {
                return false;
            }

            for (int i = existing; i < TargetSlots; i++)
            {
                // Each clone goes under the wrapper's own parent at firstPosition + step * i; e.g.
                // index 3 with a step of (0, -40) sits 120 units below slot 0.
                var clone = UnityEngine.Object.Instantiate(iconGroup.gameObject, iconGroup.parent);
                clone.name = "Fatty_FoodSlot" + i;
                created.Add(clone);
                if (clone.transform is RectTransform cloneRect)
                {
                    cloneRect.anchoredPosition = firstPosition + step * i;
                }

                // Searches the clone depth-first, including its root; a missing icon fails the
                // whole expansion, and the caller destroys everything in created.
                var icon = FindComp<Image>(clone.transform, iconName);
                if (icon == null) return false;
                newIcons[i] = icon;

                if (reuseTimes)
                {
                    var time = FindComp<TMP_Text>(clone.transform, timeName);
                    if (time == null) return false;
                    newTimes[i] = time;
                }
            }

            // Only for labels outside the wrapper: they are cloned next to time label 0, using
            // that label's own slot 0 to slot 1 spacing.
            if (!reuseTimes && !ExpandArray(times, newTimes, existing, created))
            {
                return false;
            }

            return true;
        }

        /// <summary>Gold trim on the icon, so cloned slots read as part of the same set.</summary>
        private static void StyleIcon(Image icon)
        {
            if (icon == null) return;
            // Icons that already carry an Outline are skipped, so running Awake again on the same
            // icons does not stack trims.
            if (icon.gameObject.GetComponent<Outline>() != null) return;
            var outline = icon.gameObject.AddComponent<Outline>();
            outline.effectColor = GoldTrim;
            outline.effectDistance = new Vector2(2f, 2f);
        }

        /// <summary>Clones a pooled text component as a fresh, empty label under <paramref name="parent"/>.</summary>
        internal static TMP_Text CloneText(Transform parent, TMP_Text template, string name)
        {
            if (parent == null || template == null) return null;
            // The clone keeps the template's font and material settings; only its text and
            // auto-sizing are reset below.
            GameObject go = UnityEngine.Object.Instantiate(template.gameObject, parent);
            go.name = name;
            var text = go.GetComponent<TMP_Text>();
            if (text == null)
            {
                // Destroys the clone when it has no TMP_Text, so no orphan object is left behind.
                UnityEngine.Object.Destroy(go);
                return null;
            }
            // Start empty and with auto-sizing off.
            text.text = string.Empty;
            text.enableAutoSizing = false;

            return text;
        }

        /// <summary>Small gold count label anchored to the slot icon's top-right, hidden until a stack exists.</summary>
        private static TMP_Text CreateCountLabel(Transform iconRoot, TMP_Text template)
        {
            var text = CloneText(iconRoot, template, "Fatty_StackCount");
            if (text == null) return null;
            var go = text.gameObject;

            text.color = GoldText;
            text.fontStyle = FontStyles.Bold;
            text.alignment = TextAlignmentOptions.TopRight;
            text.raycastTarget = false;

            // The count suffix lands on the icon's corner.
            if (go.transform is RectTransform trt)
            {
                // Anchor and pivot both sit at the parent's top-right corner and are then nudged
                // one unit in and down, so the label hugs the icon corner whatever the icon's
                // size.
                trt.anchorMin = new Vector2(1f, 1f);
                trt.anchorMax = new Vector2(1f, 1f);
                trt.pivot = new Vector2(1f, 1f);
                trt.anchoredPosition = new Vector2(-1f, -1f);
            }

            // As the last sibling, it draws on top of the icon and any other children under it.
            go.transform.SetAsLastSibling();
            // Starts hidden; the UpdateFood prefix shows it only for groups with more than one
            // member.
            go.SetActive(false);
            return text;
        }

        /// <summary>Accepts the breakdown hotkey only when no chat/console/text input/menu/inventory is open.</summary>
        private static bool CanAcceptHotkey()
        {
            // Any open chat, console, text field or menu refuses the key press; the inventory
            // check comes last and decides the result when nothing else is open.
            if (Chat.instance != null && Chat.instance.HasFocus()) return false;
            if (Console.IsVisible()) return false;
            if (TextInput.IsVisible()) return false;
            if (Menu.IsVisible()) return false;
            return !InventoryGui.IsVisible();
        }

        /// <summary>
        /// The food HUD lane each slot is built under. When each icon sits in its own wrapper, a slot can
        /// only be switched off by going up to that wrapper — dimming the icon alone would leave the time
        /// label behind.
        /// </summary>
        private static Transform[] BuildSlotRoots(Image[] icons)
        {
            var roots = new Transform[icons.Length];
            // Whether the layout is grouped is decided once, from slots 0 and 1, with the same
            // test TryExpand uses, and then applied to every slot.
            bool grouped = icons.Length > 1 && icons[0] != null && icons[1] != null
                && icons[0].transform.parent != icons[1].transform.parent;
            for (int i = 0; i < icons.Length; i++)
            {
                if (icons[i] == null) continue;
                // In the grouped layout the wrapper is the root; otherwise, or when an icon has no
                // parent, the icon itself is the root.
                roots[i] = grouped && icons[i].transform.parent != null ? icons[i].transform.parent : icons[i].transform;
            }
            return roots;
        }

        /// <summary>Switches a slot on or off without writing when the state already matches.</summary>
        private static void SetActiveSafe(Transform t, bool active)
        {
            if (t == null) return;
            // Compares against activeSelf, the object's own flag, so the result does not depend on
            // whether a parent is active.
            if (t.gameObject.activeSelf != active) t.gameObject.SetActive(active);
        }

        /// <summary>Logs why the slot expansion was skipped.</summary>
        private static void Bail(string reason)
        {
            FattyPlugin.Instance.Log.LogWarning($"Fatty Mod: Food HUD expansion skipped - {reason}.");
        }

        /// <summary>Copies <paramref name="src"/> into a new array of <paramref name="length"/>, leaving the rest null.</summary>
        private static T[] Grow<T>(T[] src, int length)
        {
            T[] dst = new T[length];
            // Copies min(src.Length, length) entries, so a shorter length truncates the array.
            for (int i = 0; i < src.Length && i < length; i++) dst[i] = src[i];
            return dst;
        }

        private static T FirstNonNull<T>(T[] arr) where T : class
        {
            if (arr == null) return null;
            // Returns null both for a null array and for an array whose entries are all null.
            foreach (T t in arr) if (t != null) return t;
            return null;
        }

        private static void DestroyClones(List<GameObject> objs)
        {
            foreach (var go in objs)
                if (go != null) UnityEngine.Object.Destroy(go);
        }

        /// <summary>Depth-first find of a component by exact GameObject name within <paramref name="root"/>.</summary>
        private static T FindComp<T>(Transform root, string name) where T : Component
        {
            // A name match without the requested component does not end the search; that object's
            // children are still searched.
            if (root.name == name)
            {
                var c = root.GetComponent<T>();
                if (c != null) return c;
            }
            for (int i = 0; i < root.childCount; i++)
            {
                var found = FindComp<T>(root.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        [HarmonyPatch(typeof(Hud), "UpdateFood")]
        [HarmonyPrefix]
        public static bool Hud_UpdateFood_Prefix(Hud __instance, Player player,
            Image[] ___m_foodIcons, Image[] ___m_foodBars, TMP_Text[] ___m_foodTime,
            RectTransform ___m_foodBarRoot, RectTransform ___m_foodBaseBar)
        {
            // Returning true lets the game's own UpdateFood run; this happens until the Awake
            // postfix has finished, and whenever any array is missing.
            if (!_customDrawReady || player == null) return true;
            if (___m_foodIcons == null || ___m_foodBars == null || ___m_foodTime == null) return true;
            try
            {
                var foods = player.GetFoods();

                // --- Gather + group ---------------------------------------------------------------
                GroupCount = 0;
                // Resetting GroupCount and the index marks every pooled group as free without
                // allocating anything.
                _groupIndex.Clear();
                _stackSeen.Clear();

                // Every stat number below comes from PlayerPatches.ComputeContribution.
                bool noDecay = ConfigManager.noFoodDecay.Value;
                // Read once per frame and passed to every ComputeContribution call, so all foods
                // in a frame use the same settings.
                float multiplier = FoodDuration.GetMultiplier();
                float healthBenefit = FoodDuration.GetHealthBenefit();
                float staminaBenefit = FoodDuration.GetStaminaBenefit();
                float eitrBenefit = FoodDuration.GetEitrBenefit();

                if (foods != null)
                {
                    foreach (var food in foods)
                    {
                        // Foods without item data are skipped entirely and never form a group.
                        if (food == null || food.m_item == null || food.m_item.m_shared == null) continue;

                        // Entries with no resolvable name are grouped under "?".
                        string name = PlayerPatches.ResolvePrefabName(food);
                        if (string.IsNullOrEmpty(name)) name = "?";

                        // Computed for every food, including those merged into an existing group,
                        // and appended to that group's Members below.
                        var contribution = PlayerPatches.ComputeContribution(food, _stackSeen,
                            noDecay, multiplier, healthBenefit, staminaBenefit, eitrBenefit);

                        FoodGroup group;
                        // Example: foods A, B, A give two groups, A with Count 2 at index 0 and B
                        // at index 1, and A's slot shows the time of the second A.
                        if (_groupIndex.TryGetValue(name, out int idx))
                        {
                            group = Groups[idx];
                            group.Count++;
                            group.TotalTime += food.m_time;
                            // Display shows the time of the latest member.
                            group.ActiveTime = food.m_time;
                        }
                        else
                        {
                            idx = GroupCount++;
                            // Reuses a pooled group when one exists at this index, clearing the
                            // previous frame's members; otherwise the pool grows by one.
                            if (idx < Groups.Count)
                            {
                                group = Groups[idx];
                                group.Members.Clear();
                            }
                            else
                            {
                                group = new FoodGroup();
                                Groups.Add(group);
                            }
                            group.Rep = food;
                            group.Count = 1;
                            group.TotalTime = food.m_time;
                            group.ActiveTime = food.m_time;
                            _groupIndex[name] = idx;
                        }

                        group.Members.Add(contribution);
                    }
                }

                // --- Draw (all-or-nothing; never fall through once we've started writing) ------------
                if (___m_foodBaseBar != null)
                {
                    // The base bar width scales at 32 units per 25 base food HP, e.g. 50 HP gives
                    // 64.
                    ___m_foodBaseBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                        player.GetBaseFoodHP() / 25f * 32f);
                }

                // The slot roots shown floor at the configured food + drink slot count, so slots still
                // reserve their space even when fewer groups exist.
                int arrayCount = ___m_foodIcons.Length;
                // Example: 3 food slots and 2 drink slots give a floor of 5; with no drink slots
                // the floor is the food slot count alone.
                int totalFoodBuffs = PlayerPatches.MaxDrinkSlots == 0
                    ? PlayerPatches.MaxFoodSlots
                    : PlayerPatches.MaxFoodSlots + PlayerPatches.MaxDrinkSlots;

                // Visible slots only grow beyond that floor when a player actually accumulates more groups.
                int visibleCount = Mathf.Min(arrayCount, Mathf.Max(GroupCount, totalFoodBuffs));

                // Example: 14 array slots, 2 groups and a floor of 5 give visibleCount 5, so slots
                // 0 and 1 show food, the roots of slots 2 to 4 stay active but their icon, bar and
                // time are off, and slots 5 to 13 are switched off.
                for (int i = 0; i < arrayCount; i++)
                {
                    // Roots are toggled first. In the parallel layout the root is the icon itself,
                    // and the used test below sets it again; because used implies visible, the
                    // icon always ends up matching used.
                    var slotRoot = (_slotRoots != null && i < _slotRoots.Length) ? _slotRoots[i] : null;
                    if (slotRoot != null) SetActiveSafe(slotRoot, i < visibleCount);

                    // Each array is bounds-checked on its own, since _countLabels and _slotRoots
                    // can differ in length from the HUD arrays.
                    var icon = i < ___m_foodIcons.Length ? ___m_foodIcons[i] : null;
                    var bar = i < ___m_foodBars.Length ? ___m_foodBars[i] : null;
                    var time = i < ___m_foodTime.Length ? ___m_foodTime[i] : null;
                    var countLabel = _countLabels != null && i < _countLabels.Length ? _countLabels[i] : null;

                    // Only the first arrayCount groups ever get a slot; any groups beyond that are
                    // not drawn.
                    bool used = i < GroupCount;

                    // The icon paints the group's representative, the time label the group's active time.
                    if (icon != null) SetActiveSafe(icon.transform, used);
                    if (bar != null) SetActiveSafe(bar.transform, used);
                    if (time != null) SetActiveSafe(time.transform, used);

                    if (used)
                    {
                        var group = Groups[i];
                        // The icon keeps its previous sprite when the group's representative has
                        // no item.
                        if (icon != null && group.Rep != null && group.Rep.m_item != null)
                        {
                            icon.sprite = group.Rep.m_item.GetIcon();
                            icon.color = Color.white;
                        }

                        if (time != null)
                        {
                            float t = group.ActiveTime;
                            // Example: 125 seconds rounds up to "3m" and 59.7 seconds rounds down
                            // to "59s"; anything from 60 seconds upward shows whole minutes.
                            time.text = t >= 60f
                                ? Mathf.CeilToInt(t / 60f).ToString() + "m"
                                : Mathf.FloorToInt(t).ToString() + "s";
                            time.color = Color.white;
                        }

                        if (countLabel != null)
                        {
                            // Stack size is shown whenever the player stacks and the segmented stack bar is off.
                            if (group.Count > 1 && !ConfigManager.useSegmentedStackBar.Value)
                            {
                                countLabel.text = "x" + group.Count;
                                SetActiveSafe(countLabel.transform, true);
                            }
                            else
                            {
                                SetActiveSafe(countLabel.transform, false);
                            }
                        }
                    }
                    else if (countLabel != null)
                    {
                        SetActiveSafe(countLabel.transform, false);
                    }
                }

                if (___m_foodBarRoot != null)
                {
                    // The bar root is sized from max health on the same 32-per-25 scale, rounded
                    // up, e.g. 110 health gives ceil(140.8) = 141.
                    ___m_foodBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                        Mathf.Ceil(player.GetMaxHealth() / 25f * 32f));
                }

                // --- Feast Breakdown toggle (UpdateFood ticks each frame while the buff HUD is shown) -------
                if (ConfigManager.breakdownToggleKey.Value.IsDown() && CanAcceptHotkey())
                    FeastLedgerGui.Toggle();

                // Per-slot cursor watch — runs after this frame's icons/bars are painted, so the tooltip
                // always describes what is actually on screen.
                FoodBreakdownUI.SyncFrame(arrayCount);

                // Returning false skips the game's UpdateFood for this frame; the catch below
                // returns true, so a failed frame falls back to the game's own drawing.
                return false;
            }
            catch (Exception ex) { FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food HUD Draw. Reason: {ex}"); return true; }
        }

        // ---- Synergy buff status icons: suppress all timebar / cooldown UI ------------
        // Fires after Hud.UpdateStatusEffects so child objects (TimeBar, Cooldown) already exist.
        // Covers the 4 synergy effects and every drink buff.
        [HarmonyPatch(typeof(Hud), "UpdateStatusEffects")]
        [HarmonyPostfix]
        public static void Hud_UpdateStatusEffects_Postfix(
            List<StatusEffect> statusEffects,
            List<RectTransform> ___m_statusEffects)
        {
            try
            {
                if (statusEffects == null || ___m_statusEffects == null) return;

                // Effects and icon rects are paired by index, and only the range both lists cover
                // is walked.
                int count = Mathf.Min(statusEffects.Count, ___m_statusEffects.Count);
                for (int i = 0; i < count; i++)
                {
                    var se = statusEffects[i];
                    if (se == null) continue;

                    // Icons are identified by name hash: the four synergy hashes are tested first,
                    // then every drink buff hash in turn.
                    int hash = se.NameHash();
                    bool isOurIcon = hash == SynergyEffects.BalancedDietHash ||
                                     hash == SynergyEffects.SugarRushHash ||
                                     hash == SynergyEffects.FishermanHash ||
                                     hash == SynergyEffects.LumberjackHash;
                    if (!isOurIcon)
                    {
                        foreach (int drinkHash in DrinkBuffs.AllHashes)
                        {
                            if (hash == drinkHash) { isOurIcon = true; break; }
                        }
                    }
                    if (!isOurIcon) continue;

                    var rt = ___m_statusEffects[i];
                    if (rt == null) continue;

                    // Transform.Find with a plain name looks only at direct children, so an icon
                    // without a TimeBar or Cooldown child is simply skipped.
                    var timeBar = rt.Find("TimeBar");
                    if (timeBar != null) timeBar.gameObject.SetActive(false);

                    // Cooldown child — just hide it.
                    var cooldownChild = rt.Find("Cooldown");
                    // Because this postfix runs on every UpdateStatusEffects call, both children
                    // are switched off again on each update.
                    if (cooldownChild != null) cooldownChild.gameObject.SetActive(false);
                }
            }
            catch (Exception ex) { FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Synergy Status Icon Cleanup. Reason: {ex}"); }
        }
    }
}
