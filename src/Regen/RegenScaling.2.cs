/*
 * Scales each player's stamina and eitr regen by how far the current pool exceeds a reference. The
 * unscaled rates are kept per player in a weak table, so repeated calls never compound and turning
 * the option off restores them. When a regen value no longer matches what was last written,
 * another writer changed it, so it becomes the new base.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Fatty.Regen
{
    public static class RegenScaling
    {
        private static readonly ConditionalWeakTable<Player, Baseline> _state =
            new ConditionalWeakTable<Player, Baseline>();

        private class Baseline
        {
            public bool Has;
            public float StaminaBase;
            public float EitrBase;
            public float StaminaWritten;
            public float EitrWritten;
        }

        public static void Apply(Player player, float stamina, float refStamina, float eitr, float refEitr)
        {
            if (player == null) return;
            if (!Configuration.ConfigManager.scaleRegenWithPool.Value)
            {
                Restore(player);
                return;
            }

            Baseline b = _state.GetOrCreateValue(player);
            if (!b.Has || !Mathf.Approximately(player.m_staminaRegen, b.StaminaWritten))
                b.StaminaBase = player.m_staminaRegen;
            if (!b.Has || !Mathf.Approximately(player.m_eiterRegen, b.EitrWritten))
                b.EitrBase = player.m_eiterRegen;
            b.Has = true;

            // A cap below 1 is raised to 1, so scaling can never slow regen.
            float cap = Mathf.Max(1f, Configuration.ConfigManager.maxRegenScale.Value);
            player.m_staminaRegen = b.StaminaBase * Scale(stamina, refStamina, cap);
            player.m_eiterRegen = b.EitrBase * Scale(eitr, refEitr, cap);
            b.StaminaWritten = player.m_staminaRegen;
            b.EitrWritten = player.m_eiterRegen;
        }

        private static float Scale(float pool, float reference, float cap)
        {
            // Example: a pool of 150 against a reference of 100 gives 1.5, a pool of 400 with cap
            // 3 gives 3, and a pool below the reference clamps up to 1.
            if (reference <= 0f || pool <= 0f) return 1f;
            float ratio = pool / reference;
            if (float.IsNaN(ratio) || float.IsInfinity(ratio)) return 1f;
            return Mathf.Clamp(ratio, 1f, cap);
        }

        private static void Restore(Player player)
        {
            Baseline b;
            if (!_state.TryGetValue(player, out b) || !b.Has) return;
            // Only values still equal to what was last written are reset, so changes made
            // elsewhere since then are kept.
            if (Mathf.Approximately(player.m_staminaRegen, b.StaminaWritten))
                player.m_staminaRegen = b.StaminaBase;
            if (Mathf.Approximately(player.m_eiterRegen, b.EitrWritten))
                player.m_eiterRegen = b.EitrBase;
            _state.Remove(player);
        }
    }
}
