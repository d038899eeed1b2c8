/*
 * Apply rescales the player's stamina and eitr regen fields on each call and records what it
 * wrote. This lets later calls tell their own value apart from one the game has set since.
 */
using System.Runtime.CompilerServices;
using Fatty.Configuration;
using UnityEngine;

namespace Fatty.Regen
{
    // Pool regen scaling. The player's stamina and eitr regen rates are multiplied by the
    // ratio of the current pool to a reference pool, clamped between 1 and the configured
    // maximum. The unscaled values are remembered per player so they can be restored when
    // the feature is switched off.
    public static class RegenScaling
    {
        /// <summary>
        /// Keyed weakly by Player, so a destroyed player's baseline does not keep that object alive
        /// in the table.
        /// </summary>
        private static readonly ConditionalWeakTable<Player, Baseline> _state =
            new ConditionalWeakTable<Player, Baseline>();

        private class Baseline
        {
            public bool Captured;
            public float StaminaBase;
            public float EitrBase;
            // Values WE wrote last time. If the game later writes different values, the
            // Baseline is re-captured from those.
            public float StaminaWritten;
            public float EitrWritten;
        }

        public static void Apply(Player player, float stamina, float refStamina, float eitr, float refEitr)
        {
            if (player == null) return;
            if (!ConfigManager.scaleRegenWithPool.Value)
            {
                Restore(player);
                return;
            }

            Baseline baseline = _state.GetOrCreateValue(player);
            // A field that no longer holds the last written value was changed by the game, and
            // that value becomes the new base: base 5 written as 7.5, then set by the game to 6,
            // gives base 6.
            if (!baseline.Captured || !Mathf.Approximately(player.m_staminaRegen, baseline.StaminaWritten))
                baseline.StaminaBase = player.m_staminaRegen;
            if (!baseline.Captured || !Mathf.Approximately(player.m_eiterRegen, baseline.EitrWritten))
                baseline.EitrBase = player.m_eiterRegen;
            baseline.Captured = true;

            // A configured maximum below 1 is raised to 1, which turns scaling off rather than
            // shrinking regen.
            float cap = Mathf.Max(1f, ConfigManager.maxRegenScale.Value);
            player.m_staminaRegen = baseline.StaminaBase * Scale(stamina, refStamina, cap);
            player.m_eiterRegen = baseline.EitrBase * Scale(eitr, refEitr, cap);
            baseline.StaminaWritten = player.m_staminaRegen;
            baseline.EitrWritten = player.m_eiterRegen;
        }

        private static float Scale(float pool, float reference, float cap)
        {
            // With reference 100 and cap 2, pool 150 gives 1.5, pool 300 gives 2 and pool 50 gives
            // 1, since regen is never scaled down; a zero or negative pool or reference gives 1.
            if (reference <= 0f || pool <= 0f) return 1f;
            float ratio = pool / reference;
            if (float.IsNaN(ratio) || float.IsInfinity(ratio)) return 1f;
            return Mathf.Clamp(ratio, 1f, cap);
        }

        // Puts back the unscaled values, unless the game has already overwritten ours.
        private static void Restore(Player player)
        {
            if (!_state.TryGetValue(player, out Baseline baseline) || !baseline.Captured) return;
            if (Mathf.Approximately(player.m_staminaRegen, baseline.StaminaWritten))
                player.m_staminaRegen = baseline.StaminaBase;
            if (Mathf.Approximately(player.m_eiterRegen, baseline.EitrWritten))
                player.m_eiterRegen = baseline.EitrBase;
            // The entry is dropped even when the game's values were left alone, so turning the
            // feature back on captures fresh baselines.
            _state.Remove(player);
        }
    }
}
