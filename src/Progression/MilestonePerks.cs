/*
 * Builds ten permanent stat effects once, writes the current config numbers into them, and adds
 * them to the ObjectDB list so they can be found by name hash. The templates are shared static
 * state. Register builds them on first use, and every Register or Sync call re-reads the config
 * into them. Sync then adds, removes or updates the player's own copy of each effect. Sync adds
 * effects only by the hash that AddIfMissing registers, so Register is expected to run first.
 * Before that, every template is null and Sync changes nothing.
 */
using UnityEngine;

namespace Fatty.Progression;

// Permanent milestone perks — one SE_Stats template per tier. The templates
// are registered into ObjectDB; the player gets them added or removed as
// milestones are reached or lost, and active clones get their tunables
// refreshed from the templates.
public static class MilestonePerks
{
    /// <summary>
    /// Set only at the end of Build. Every later Register call, including one for a new ObjectDB,
    /// reuses the same template instances instead of creating new ones.
    /// </summary>
    private static bool _built;
 
    /// <summary>
    /// All of these stay null until Build runs. That is why ApplyConfigValues and ApplyEffect check
    /// each one for null.
    /// </summary>
    private static SE_Stats _fish1, _fish2, _fish3, _veg1, _veg2, _veg3, _meatSkill, _staminaRegen, _eitrRegen, _hpRegen;
 
    public static void Register(ObjectDB odb)
    {
        // Returning here also skips Build. A Sync call that comes before a successful Register
        // therefore finds only null templates and does nothing.
        if (odb == null || odb.m_StatusEffects is null)
        {
            return;
        }
 
        if (!_built)
        {
            Build();
        }
 
        // Read the live config values into the templates before they join
        // ObjectDB.
        ApplyConfigValues();
 
        // The order does not matter. AddIfMissing skips any effect whose hash is already in the
        // list, so calling Register again on the same ObjectDB adds no duplicates.
        AddIfMissing(odb, _fish1); AddIfMissing(odb, _fish2); AddIfMissing(odb, _fish3);
        AddIfMissing(odb, _veg1); AddIfMissing(odb, _veg2); AddIfMissing(odb, _veg3);
        AddIfMissing(odb, _meatSkill); AddIfMissing(odb, _staminaRegen); AddIfMissing(odb, _eitrRegen);
        AddIfMissing(odb, _hpRegen);
    }
 
    private static void AddIfMissing(ObjectDB odb, StatusEffect? se)
    {
        if (se == null)
        {
            return;
        }

        // The check is by name hash, not by reference. Any effect with the same internal name that
        // is already in the list stops this one from being added.
        if (odb.GetStatusEffect(se.NameHash()) == null)
        {
            odb.m_StatusEffects.Add(se);
        }
    }
 
    /// <summary>
    /// Starts every perk from a neutral base: all regen multipliers and the damage modifier are 1
    /// and the ttl is 0. Each perk then changes only the fields that ApplyConfigValues sets for it.
    /// </summary>
    private static SE_Stats CreateBase(string internalName, string displayName, string tooltip)
    {
        SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
        se.name = internalName;
        se.m_name = displayName;
        se.m_tooltip = tooltip;
        se.m_startMessageType = MessageHud.MessageType.TopLeft;
        se.m_ttl = 0;
        se.m_healthRegenMultiplier = 1f;
        se.m_staminaRegenMultiplier = 1f;
        se.m_eitrRegenMultiplier = 1f;
        se.m_damageModifier = 1f;
        return se;
    }
 
    private static void Build()
    {
        // Icon chosen by what the perk rewards.
        _fish1 = CreateBase(
            "SE_Fatty_MilestoneFish1",
            "Sea Legs I",
            "A lifetime of fish." +
            "\nSwim speed permanently improved.");
        // All three fish tiers pass the same key and fallback icon to Resolve, so they share one
        // icon. The veg tiers below do the same.
        _fish1.m_icon = Synergies.SynergyIcons.Resolve("MilestoneFish", Synergies.SynergyIcons.Fisherman);
 
        _fish2 = CreateBase(
            "SE_Fatty_MilestoneFish2",
            "Sea Legs II",
            "Practically part fish by now." +
            "\nSwim stamina cost permanently reduced.");
        _fish2.m_icon = Synergies.SynergyIcons.Resolve("MilestoneFish", Synergies.SynergyIcons.Fisherman);
 
        _fish3 = CreateBase(
            "SE_Fatty_MilestoneFish3",
            "Sea Legs III",
            "The sea knows your name." +
            "\nSwim speed permanently improved further.");
        _fish3.m_icon = Synergies.SynergyIcons.Resolve("MilestoneFish", Synergies.SynergyIcons.Fisherman);
 
        _veg1 = CreateBase(
            "SE_Fatty_MilestoneVeg1",
            "Well Nourished I",
            "A lifetime of greens and orchard fruit." +
            "\nHealth, stamina and eitr regeneration permanently improved.");
        _veg1.m_icon = Synergies.SynergyIcons.Resolve("MilestoneVeg", Synergies.SynergyIcons.BalancedDiet);
 
        _veg2 = CreateBase(
            "SE_Fatty_MilestoneVeg2",
            "Well Nourished II",
            "Your diet is the envy of the village." +
            "\nRegeneration permanently improved further.");
        _veg2.m_icon = Synergies.SynergyIcons.Resolve("MilestoneVeg", Synergies.SynergyIcons.BalancedDiet);
 
        _veg3 = CreateBase(
            "SE_Fatty_MilestoneVeg3",
            "Well Nourished III",
            "A truly balanced life." +
            "\nRegeneration permanently improved further still.");
        _veg3.m_icon = Synergies.SynergyIcons.Resolve("MilestoneVeg", Synergies.SynergyIcons.BalancedDiet);
 
        _meatSkill = CreateBase(
            "SE_Fatty_MilestoneMeatSkill",
            "Warrior's Build",
            "A lifetime of meat." +
            "\nSword and axe skill permanently improved.");
        _meatSkill.m_icon = Synergies.SynergyIcons.Resolve("MilestoneMeat", Synergies.SynergyIcons.WarriorsDraught);
 
        _staminaRegen = CreateBase(
            "SE_Fatty_MilestoneStaminaRegen",
            "Boundless Energy",
            "A lifetime of sweets." +
            "\nStamina regeneration permanently improved.");
        _staminaRegen.m_icon = Synergies.SynergyIcons.Resolve("MilestoneSweet", Synergies.SynergyIcons.RevelersDraught);
 
        _eitrRegen = CreateBase(
            "SE_Fatty_MilestoneEitrRegen",
            "Arcane Constitution",
            "A lifetime of eitr food." +
            "\nEitr regeneration permanently improved.");
        _eitrRegen.m_icon = Synergies.SynergyIcons.Resolve("MilestoneEitr", Synergies.SynergyIcons.ArcaneDraught);
 
        _hpRegen = CreateBase(
            "SE_Fatty_MilestoneHpRegen",
            "Iron Constitution",
            "A lifetime of eating well." +
            "\nHealth regeneration permanently improved.");
        _hpRegen.m_icon = Synergies.SynergyIcons.Resolve("MilestoneFatness", Synergies.SynergyIcons.BalancedDiet);
 
        // If a CreateBase call throws partway through, this line never runs. The next Register
        // then calls Build again and creates all ten templates from the start.
        _built = true;
    }
 
    private static void ApplyConfigValues()
    {
        if (_fish1 != null)
        {
            // The floor of 0 keeps a negative config value from slowing swimming. A value of 0.1
            // is stored as 0.1.
            _fish1.m_swimSpeedModifier = Mathf.Max(0f, Configuration.ConfigManager.milestoneTier1SwimSpeed.Value);
        }
 
        if (_fish2 != null)
        {
            // The value is clamped and then negated, so the perk is always a reduction. 0.25
            // becomes -0.25, 1.5 becomes -1, and a negative value becomes 0, which means no
            // change.
            _fish2.m_swimStaminaUseModifier = -Mathf.Clamp01(Configuration.ConfigManager.milestoneTier2FishSwimStamina.Value);
        }
 
        if (_fish3 != null)
        {
            _fish3.m_swimSpeedModifier = Mathf.Max(0f, Configuration.ConfigManager.milestoneTier3SwimSpeed.Value);
        }
 
        if (_veg1 != null)
        {
            // The veg tiers use the config value directly as the multiplier. The single-stat perks
            // below use 1 plus the value instead. A value of 1.1 here gives 1.1 on all three
            // regens.
            SetRegen(_veg1, Configuration.ConfigManager.milestoneTier1Regen.Value);
        }
 
        if (_veg2 != null)
        {
            SetRegen(_veg2, Configuration.ConfigManager.milestoneTier2Regen.Value);
        }
 
        if (_veg3 != null)
        {
            SetRegen(_veg3, Configuration.ConfigManager.milestoneTier3Regen.Value);
        }
 
        if (_meatSkill != null)
        {
            float skillBonus = Configuration.ConfigManager.milestoneTier2MeatSkill.Value;
            // Both skill slots are set to the same value on every call. A config change to the
            // meat value therefore applies to swords and axes equally.
            _meatSkill.m_skillLevel = Skills.SkillType.Swords;
            _meatSkill.m_skillLevelModifier = skillBonus;
            _meatSkill.m_skillLevel2 = Skills.SkillType.Axes;
            _meatSkill.m_skillLevelModifier2 = skillBonus;
        }
 
        // (1 + PerkValue) as a multiplier.
        if (_staminaRegen != null)
        {
            // For example, 0.2 gives 1.2, and -2 gives -1, which the floor raises to 0.01.
            _staminaRegen.m_staminaRegenMultiplier = Mathf.Max(0.01f, 1f + Configuration.ConfigManager.milestoneTier2StaminaRegen.Value);
        }
 
        if (_eitrRegen != null)
        {
            _eitrRegen.m_eitrRegenMultiplier = Mathf.Max(0.01f, 1f + Configuration.ConfigManager.milestoneTier2EitrRegen.Value);
        }
 
        if (_hpRegen != null)
        {
            _hpRegen.m_healthRegenMultiplier = Mathf.Max(0.01f, 1f + Configuration.ConfigManager.milestoneTier2HpRegen.Value);
        }
    }
 
    /// <summary>
    /// Sets one value on all three regen stats. The floor of 0.01 keeps them above zero, so a
    /// config value of 0 becomes 0.01.
    /// </summary>
    private static void SetRegen(SE_Stats se, float multiplier)
    {
        float clamped = Mathf.Max(0.01f, multiplier);
        se.m_healthRegenMultiplier = clamped;
        se.m_staminaRegenMultiplier = clamped;
        se.m_eitrRegenMultiplier = clamped;
    }
 
    // Add an active milestone SE to the player; remove it when its milestone is
    // unqualified; for an already-active milestone, refresh the clone's
    // tunables in place so a config change takes effect right away.
    public static void Sync(Player player, int fishTiers, int vegTiers, bool meatSkillActive, bool staminaRegenActive, bool eitrRegenActive, bool hpRegenActive)
    {
        // A null player, or a player without an SEMan, leaves all effects as they are.
        SEMan? seman = player?.GetSEMan();
        if (seman is null)
        {
            return;
        }
 
        // Every recompute bakes in the live config values.
        ApplyConfigValues();
 
        // The tiers add up. With fishTiers 2, tiers 1 and 2 are added or refreshed and tier 3 is
        // removed if present. A value above 3 counts as 3, and 0 or less removes all three.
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
 
    private static void ApplyEffect(SEMan seman, SE_Stats? template, bool qualified)
    {
        if (template == null)
        {
            return;
        }
 
        // The player's active effect is a separate instance found by the template's hash. The
        // template itself is never attached to the player.
        int hash = template.NameHash();
        StatusEffect? active = seman.GetStatusEffect(hash);
 
        // If the effect is neither qualified nor present, nothing happens. If it is present but
        // not an SE_Stats, it is left as it is.
        if (qualified && active == null)
        {
            seman.AddStatusEffect(hash, true);
        }
        else if (!qualified && active != null)
        {
            seman.RemoveStatusEffect(hash);
        }
        else if (qualified && active is SE_Stats existing)
        {
            RefreshTunables(template, existing);
        }
    }
    // Only the tunables are copied — identity fields (name, icon, NameHash)
    // stay the existing clone's.
    private static void RefreshTunables(SE_Stats from, SE_Stats to)
    {
        // Fields are assigned one by one onto the existing instance. Anything not listed here
        // keeps the value the instance got when it was added.
        to.m_healthRegenMultiplier = from.m_healthRegenMultiplier;
        to.m_staminaRegenMultiplier = from.m_staminaRegenMultiplier;
        to.m_eitrRegenMultiplier = from.m_eitrRegenMultiplier;
        to.m_swimSpeedModifier = from.m_swimSpeedModifier;
        to.m_swimStaminaUseModifier = from.m_swimStaminaUseModifier;
        to.m_skillLevel = from.m_skillLevel;
        to.m_skillLevelModifier = from.m_skillLevelModifier;
        to.m_skillLevel2 = from.m_skillLevel2;
        to.m_skillLevelModifier2 = from.m_skillLevelModifier2;
    }

}
