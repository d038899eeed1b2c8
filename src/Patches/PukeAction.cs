/*
 * Implements a two-click stomach purge. The first Click arms a three-second window, and a second
 * click inside it empties the local player's food list. Puke checks the setting itself, forces a
 * stat recompute after clearing, then flashes the HUD and shows a count message. The vomiting
 * visuals come from the Pukeberries item's consume status effect, and a coroutine on the plugin
 * removes them later.
 */
using System;
using System.Collections.Generic;
using Fatty.Configuration;
using UnityEngine;

namespace Fatty.Patches
{
    internal static class PukeAction
    {
        // The puke button only works when allowed in the config.
        internal static bool Enabled
        {
            // The null check makes the button read as disabled before the setting is bound.
            get { return ConfigManager.allowPukeButton != null && ConfigManager.allowPukeButton.Value; }
        }

        private const float ArmWindowSeconds = 3f;

        // The vanilla Pukeberries consume effect is played locally and cleaned up afterwards.
        private const string PukeberriesPrefab = "Pukeberries";
        private const float MinFxSeconds = 2f;
        private const float MaxFxSeconds = 6f;

        /// <summary>
        /// -1 means disarmed. Unscaled time never goes below zero, so Armed stays false until the
        /// first click.
        /// </summary>
        private static float _armedUntil = -1f;

        internal static bool Armed
        {
            get { return Time.unscaledTime < _armedUntil; }
        }

        /// <summary>
        /// Example: a click at 10.0 arms until 13.0. A click at 12.5 then disarms and pukes, while
        /// one at 13.5 would only arm again.
        /// </summary>
        internal static void Click()
        {
            if (!Armed)
            {
                _armedUntil = Time.unscaledTime + ArmWindowSeconds;
                return;
            }

            _armedUntil = -1f;
            Puke(Player.m_localPlayer);
        }

        internal static void Puke(Player player)
        {
            if (player == null || player.IsDead())
            {
                return;
            }

            // Defence in depth: the caller may not check the setting.
            if (!Enabled)
            {
                return;
            }

            try
            {
                // The player's list is cleared directly, without going through RemoveOneFood, and
                // the forced UpdateFood then drops the totals immediately.
                List<Player.Food> foods = player.m_foods;
                if (foods == null || foods.Count == 0)
                {
                    player.Message(MessageHud.MessageType.Center, "There is nothing left to give.");
                    return;
                }

                int removed = foods.Count;
                foods.Clear();
                player.UpdateFood(0f, true);

                PlayVanillaPukeEffects(player);

                if (Hud.instance != null) Hud.instance.DamageFlash();

                player.Message(MessageHud.MessageType.Center, removed == 1
                    ? "You puke it back up."
                    : $"You puke up all {removed} of them.");

                if (ConfigManager.debugMode.Value)
                {
                    FattyPlugin.Instance.Log.LogInfo($"Fatty: Puke button emptied {removed} stomach entries.");
                }
            }
            catch (Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Puke Button. Reason: {e}");
            }
        }

        private static void PlayVanillaPukeEffects(Player player)
        {
            try
            {
                GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(PukeberriesPrefab) : null;
                StatusEffect se = (prefab != null ? prefab.GetComponent<ItemDrop>() : null)?.m_itemData?.m_shared?.m_consumeStatusEffect;
                if (se == null || se.m_startEffects == null)
                {
                    return;
                }

                // A fixed hit variant on the effect wins; otherwise the player's model index picks
                // the variant.
                int variant = se.m_hitVariant >= 0 ? se.m_hitVariant : player.GetPlayerModel();
                GameObject[] instances = se.m_startEffects.Create(player.GetCenterPoint(), player.transform.rotation,
                    player.transform, player.GetRadius() * 2f, variant, player.GetZDOID());

                // The effect instances are destroyed after the status effect's duration, clamped to 2-6 seconds.
                if (instances != null && instances.Length > 0)
                {
                    // Example: a ttl of 10 gives 6 s, a ttl of 0 falls back to 6 s, and a ttl of 1
                    // is raised to 2 s.
                    float fxSeconds = Mathf.Clamp(se.m_ttl > 0f ? se.m_ttl : MaxFxSeconds, MinFxSeconds, MaxFxSeconds);
                    FattyPlugin.Instance.StartCoroutine(DestroyAfter(instances, fxSeconds));
                }
            }
            catch (Exception e)
            {
                FattyPlugin.Instance.Log.LogWarning("Fatty: puke effects skipped. Reason: " + e.Message);
            }
        }

        private static System.Collections.IEnumerator DestroyAfter(GameObject[] instances, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            foreach (GameObject go in instances)
            {
                if (go == null)
                {
                    continue;
                }

                // Networked instances are destroyed through their view after claiming ownership,
                // and plain objects through Unity's Destroy. A view that is no longer valid is
                // left alone.
                ZNetView view = go.GetComponent<ZNetView>();
                if (view != null && view.IsValid())
                {
                    view.ClaimOwnership();
                    view.Destroy();
                }
                else if (view == null)
                {
                    UnityEngine.Object.Destroy(go);
                }
            }
        }
    }
}
