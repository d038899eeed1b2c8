/*
 * Builds a fixed set of permanent SE_Stats effects once, registers them in the ObjectDB, and turns
 * them on or off for a player from tier counts and flags. Register creates the templates on its
 * first call, loads the current config values into them and adds any that are not yet in the
 * database. Sync reloads the config and then goes through each template. It adds the effect when
 * the player qualifies and removes it when they do not; if the effect is already active, it copies
 * the tunable values onto that instance so config edits reach it. The static template fields are
 * shared by both paths, so a Sync before any Register leaves every template null and changes
 * nothing.
 */
using Fatty.Configuration;
using Fatty.Synergies;
using UnityEngine;

namespace Fatty.Progression
{
    /// <summary>Permanent lifetime-gluttony effects for <see cref="Player"/>.</summary>
    public static class MilestonePerks
    {
        /// <summary>
        /// Keeps Build to a single run across repeated Register calls; it is set only after every
        /// template has been created.
        /// </summary>
        private static bool _built;

        /// <summary>
        /// Each tier is its own effect, and Sync turns on every tier at or below the earned count,
        /// so higher tiers are added alongside lower ones rather than replacing them.
        /// </summary>
        private static SE_Stats _fish1, _fish2, _fish3;
        private static SE_Stats _veg1, _veg2, _veg3;
        private static SE_Stats _meatSkill;
        private static SE_Stats _staminaRegen;
        private static SE_Stats _eitrRegen;
        private static SE_Stats _hpRegen;

        public static void Register(ObjectDB odb)
        {
            if (odb == null || odb.m_StatusEffects == null) return;
            // Templates are built lazily on the first Register and then reused, so every later
            // call works on the same instances.
            if (!_built) Build();
            // Config is reapplied on every Register, so changed settings reach the templates even
            // when they were built earlier.
            ApplyConfigValues();
            // Each add is skipped when an effect with the same name hash already exists, so
            // calling Register again on the same ObjectDB does not duplicate entries.
            AddIfMissing(odb, _fish1);
            AddIfMissing(odb, _fish2);
            AddIfMissing(odb, _fish3);
            AddIfMissing(odb, _veg1);
            AddIfMissing(odb, _veg2);
            AddIfMissing(odb, _veg3);
            AddIfMissing(odb, _meatSkill);
            AddIfMissing(odb, _staminaRegen);
            AddIfMissing(odb, _eitrRegen);
            AddIfMissing(odb, _hpRegen);
        }

        private static void AddIfMissing(ObjectDB odb, StatusEffect se)
        {
            if (se == null) return;
            if (odb.GetStatusEffect(se.NameHash()) == null)
                odb.m_StatusEffects.Add(se);
        }

        /// <summary>
        /// Sets all four multipliers to the neutral value 1, so a template changes only the fields
        /// that ApplyConfigValues later sets on it.
        /// </summary>
        private static SE_Stats CreateBase(string internalName, string displayName, string tooltip)
        {
            var se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name                  = internalName;
            se.m_name                = displayName;
            se.m_tooltip             = tooltip;
            se.m_startMessageType    = MessageHud.MessageType.TopLeft;
            se.m_ttl                 = 0f;
            se.m_healthRegenMultiplier  = 1f;
            se.m_staminaRegenMultiplier = 1f;
            se.m_eitrRegenMultiplier    = 1f;
            se.m_damageModifier         = 1f;
            return se;
        }

        private static void Build()
        {
            // The internal name given here is the source of the name hash that AddIfMissing and
            // ApplyEffect use to find the effect, so each name must stay distinct.
            _fish1 = CreateBase("SE_Fatty_MilestoneFish1", "Sea Legs I",
                "A lifetime of fish.\nSwim speed permanently improved.");
            _fish1.m_icon = SynergyIcons.Resolve("MilestoneFish", SynergyIcons.Fisherman);

            _fish2 = CreateBase("SE_Fatty_MilestoneFish2", "Sea Legs II",
                "Practically part fish by now.\nSwim stamina cost permanently reduced.");
            _fish2.m_icon = SynergyIcons.Resolve("MilestoneFish", SynergyIcons.Fisherman);

            _fish3 = CreateBase("SE_Fatty_MilestoneFish3", "Sea Legs III",
                "The sea knows your name.\nSwim speed permanently improved further.");
            _fish3.m_icon = SynergyIcons.Resolve("MilestoneFish", SynergyIcons.Fisherman);

            _veg1 = CreateBase("SE_Fatty_MilestoneVeg1", "Well Nourished I",
                "A lifetime of greens.\nHealth, stamina and eitr regeneration permanently improved.");
            _veg1.m_icon = SynergyIcons.Resolve("MilestoneVeg", SynergyIcons.BalancedDiet);

            _veg2 = CreateBase("SE_Fatty_MilestoneVeg2", "Well Nourished II",
                "Your diet is the envy of the village.\nRegeneration permanently improved further.");
            _veg2.m_icon = SynergyIcons.Resolve("MilestoneVeg", SynergyIcons.BalancedDiet);

            _veg3 = CreateBase("SE_Fatty_MilestoneVeg3", "Well Nourished III",
                "A truly balanced life.\nRegeneration permanently improved further still.");
            _veg3.m_icon = SynergyIcons.Resolve("MilestoneVeg", SynergyIcons.BalancedDiet);

            _meatSkill = CreateBase("SE_Fatty_MilestoneMeatSkill", "Warrior's Build",
                "A lifetime of meat.\nSword and axe skill permanently improved.");
            _meatSkill.m_icon = SynergyIcons.Resolve("MilestoneMeat", SynergyIcons.WarriorsDraught);

            _staminaRegen = CreateBase("SE_Fatty_MilestoneStaminaRegen", "Boundless Energy",
                "A lifetime of sweets.\nStamina regeneration permanently improved.");
            _staminaRegen.m_icon = SynergyIcons.Resolve("MilestoneSweet", SynergyIcons.RevelersDraught);

            _eitrRegen = CreateBase("SE_Fatty_MilestoneEitrRegen", "Arcane Constitution",
                "A lifetime of eitr food.\nEitr regeneration permanently improved.");
            _eitrRegen.m_icon = SynergyIcons.Resolve("MilestoneEitr", SynergyIcons.ArcaneDraught);

            _hpRegen = CreateBase("SE_Fatty_MilestoneHpRegen", "Iron Constitution",
                "A lifetime of eating well.\nHealth regeneration permanently improved.");
            _hpRegen.m_icon = SynergyIcons.Resolve("MilestoneFatness", SynergyIcons.BalancedDiet);

            _built = true;
        }

        private static void ApplyConfigValues()
        {
            // Swim speed is floored at 0. Swim stamina use is clamped to 0..1 and negated: 0.25
            // gives -0.25, 1.5 gives -1, and -0.2 gives 0.
            if (_fish1 != null) _fish1.m_swimSpeedModifier = Mathf.Max(0f, ConfigManager.milestoneTier1SwimSpeed.Value);
            if (_fish2 != null) _fish2.m_swimStaminaUseModifier = -Mathf.Clamp01(ConfigManager.milestoneTier2FishSwimStamina.Value);
            if (_fish3 != null) _fish3.m_swimSpeedModifier = Mathf.Max(0f, ConfigManager.milestoneTier3SwimSpeed.Value);
            // For the vegetable tiers the config value is the multiplier itself, not a bonus. It
            // is applied to health, stamina and eitr regen alike.
            if (_veg1 != null) SetRegen(_veg1, ConfigManager.milestoneTier1Regen.Value);
            if (_veg2 != null) SetRegen(_veg2, ConfigManager.milestoneTier2Regen.Value);
            if (_veg3 != null) SetRegen(_veg3, ConfigManager.milestoneTier3Regen.Value);
            if (_meatSkill != null)
            {
                // The same unclamped value is applied to both Swords and Axes, through the first
                // and second skill slots.
                float skill = ConfigManager.milestoneTier2MeatSkill.Value;
                _meatSkill.m_skillLevel = Skills.SkillType.Swords;
                _meatSkill.m_skillLevelModifier = skill;
                _meatSkill.m_skillLevel2 = Skills.SkillType.Axes;
                _meatSkill.m_skillLevelModifier2 = skill;
            }
            // These three settings are bonuses added to 1 and floored at 0.01: 0.2 gives 1.2,
            // while -2 gives max(0.01, -1) = 0.01.
            if (_staminaRegen != null) _staminaRegen.m_staminaRegenMultiplier = Mathf.Max(0.01f, 1f + ConfigManager.milestoneTier2StaminaRegen.Value);
            if (_eitrRegen != null) _eitrRegen.m_eitrRegenMultiplier = Mathf.Max(0.01f, 1f + ConfigManager.milestoneTier2EitrRegen.Value);
            if (_hpRegen != null) _hpRegen.m_healthRegenMultiplier = Mathf.Max(0.01f, 1f + ConfigManager.milestoneTier2HpRegen.Value);
        }

        private static void SetRegen(SE_Stats se, float multiplier)
        {
            // The floor keeps the multiplier positive: 1.15 stays 1.15, while 0 or a negative
            // value becomes 0.01.
            float value = Mathf.Max(0.01f, multiplier);
            se.m_healthRegenMultiplier  = value;
            se.m_staminaRegenMultiplier = value;
            se.m_eitrRegenMultiplier    = value;
        }

        /// <summary>Apply or remove each milestone effect based on current eligibility.</summary>
        /// <param name="fishTiers">0–3 fish milestone tiers earned.</param>
        /// <param name="vegTiers">0–3 vegetable milestone tiers earned.</param>
        public static void Sync(Player player, int fishTiers, int vegTiers,
                                bool meatSkillActive, bool staminaRegenActive, bool eitrRegenActive, bool hpRegenActive)
        {
            // A null player or a player without an SEMan ends the call with no change.
            SEMan seman = player?.GetSEMan();
            if (seman == null) return;

            // Templates must hold current config values before ApplyEffect copies them onto
            // effects that are already active.
            ApplyConfigValues();
            // Comparisons use >=, so a tier count above 3 still enables all three tiers, and 0 or
            // a negative count enables none. For example, fishTiers 2 turns on fish1 and fish2 and
            // removes fish3.
            ApplyEffect(seman, _fish1, fishTiers >= 1);
            ApplyEffect(seman, _fish2, fishTiers >= 2);
            ApplyEffect(seman, _fish3, fishTiers >= 3);
            ApplyEffect(seman, _veg1, vegTiers >= 1);
            ApplyEffect(seman, _veg2, vegTiers >= 2);
            ApplyEffect(seman, _veg3, vegTiers >= 3);
            ApplyEffect(seman, _meatSkill, meatSkillActive);
            ApplyEffect(seman, _staminaRegen, staminaRegenActive);
            ApplyEffect(seman, _eitrRegen, eitrRegenActive);
            ApplyEffect(seman, _hpRegen, hpRegenActive);
        }

        private static void ApplyEffect(SEMan seman, SE_Stats template, bool qualified)
        {
            // A template is null only when Build has not run yet.
            if (template == null) return;
            int hash = template.NameHash();
            var existing = seman.GetStatusEffect(hash);
            // Adding happens only when the effect is absent and removing only when it is present,
            // so repeated Syncs with the same inputs do not re-add effects or restart them.
            if (qualified && existing == null)
            {
                // The effect is added by name hash rather than by passing the template object, so
                // the active effect is a separate instance from the template.
                seman.AddStatusEffect(hash, resetTime: true);
            }
            else if (!qualified && existing != null)
            {
                seman.RemoveStatusEffect(hash);
            }
            else if (qualified && existing is SE_Stats existingStats)
            {
                RefreshTunables(template, existingStats);
            }
        }

        private static void RefreshTunables(SE_Stats from, SE_Stats to)
        {
            // Copies only the regen, swim and skill fields. The damage modifier, names, tooltip
            // and icon on the active instance are left as they are.
            to.m_healthRegenMultiplier   = from.m_healthRegenMultiplier;
            to.m_staminaRegenMultiplier  = from.m_staminaRegenMultiplier;
            to.m_eitrRegenMultiplier     = from.m_eitrRegenMultiplier;
            to.m_swimSpeedModifier       = from.m_swimSpeedModifier;
            to.m_swimStaminaUseModifier  = from.m_swimStaminaUseModifier;
            to.m_skillLevel              = from.m_skillLevel;
            to.m_skillLevelModifier      = from.m_skillLevelModifier;
            to.m_skillLevel2             = from.m_skillLevel2;
            to.m_skillLevelModifier2     = from.m_skillLevelModifier2;
        }
    }
}
