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
