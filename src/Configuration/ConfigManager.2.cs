/*
 * Declares every setting the mod reads, binds each to a BepInEx config file, and registers most of
 * them with a ServerSync ConfigSync so that a server's values apply to connected clients. Init
 * must run once, with the plugin's ConfigFile, before any field is read; until then every
 * ConfigEntry field is null and reading its Value throws. The BindSynced and BindRanged helpers
 * bind an entry and then add it to configSync. The BindLocal helpers only bind, and a few entries
 * call config.Bind directly, so those settings stay per player. The ranged overloads attach an
 * AcceptableValueRange, which BepInEx uses to clamp values that fall outside the bounds.
 */
using System;
using BepInEx.Configuration;
using ServerSync;
using UnityEngine;

namespace Fatty.Configuration
{
    public static class ConfigManager
    {
        /// <summary>
        /// Master switch for the sync. Init binds it and hands it to configSync as the locking
        /// entry, not as an ordinary synced value.
        /// </summary>
        public static ConfigEntry<bool> serverConfigLocked;
        public static ConfigEntry<bool> noFoodDecay;
        public static ConfigEntry<int> maxFoodStacks;
        /// <summary>
        /// Bound directly rather than through a synced helper, so it lives only in each player's
        /// own file. Nothing here resets it; the switch-off its description promises happens
        /// elsewhere.
        /// </summary>
        public static ConfigEntry<bool> rebuildFoodData;
        public static ConfigEntry<bool> debugMode;

        /// <summary>
        /// The three step fields hold fractions for the 2nd, 3rd and 4th-and-later stacks. Each is
        /// clamped to 0..1 on its own, so a later step may still be set higher than an earlier one.
        /// </summary>
        public static ConfigEntry<float> stackDiminishingReturnStep1;
        public static ConfigEntry<float> stackDiminishingReturnStep2;
        public static ConfigEntry<float> stackDiminishingReturnStep3;

        public static ConfigEntry<bool> scaleRegenWithPool;
        public static ConfigEntry<float> maxRegenScale;

        /// <summary>
        /// FoodDuration.GetMultiplier reads this value only when the FoodDurationMultiplier path is
        /// not taken, and it replaces a non-positive value with 1. The 0.1 lower bound set in Init
        /// keeps it positive, so that replacement does not come into play for a clamped value.
        /// </summary>
        public static ConfigEntry<float> foodDurationMultiplier;

        public static ConfigEntry<bool> enableMilestones;
        public static ConfigEntry<int> milestoneTier1Count;
        public static ConfigEntry<int> milestoneTier2Count;
        public static ConfigEntry<int> milestoneTier3Count;
        public static ConfigEntry<float> milestoneTier1Hp;
        public static ConfigEntry<float> milestoneTier2HpRegen;
        public static ConfigEntry<float> milestoneTier3Hp;
        public static ConfigEntry<float> milestoneTotalCap;
        public static ConfigEntry<float> milestoneTier1CarryWeight;
        public static ConfigEntry<float> milestoneTier2MeatSkill;
        public static ConfigEntry<float> milestoneTier3CarryWeight;
        public static ConfigEntry<float> milestoneCarryWeightCap;
        public static ConfigEntry<float> milestoneTier1Stamina;
        public static ConfigEntry<float> milestoneTier2StaminaRegen;
        public static ConfigEntry<float> milestoneTier3Stamina;
        public static ConfigEntry<float> milestoneStaminaCap;
        public static ConfigEntry<float> milestoneTier1Eitr;
        public static ConfigEntry<float> milestoneTier2EitrRegen;
        public static ConfigEntry<float> milestoneTier3Eitr;
        public static ConfigEntry<float> milestoneEitrCap;
        public static ConfigEntry<float> milestoneTier1SwimSpeed;
        public static ConfigEntry<float> milestoneTier2FishSwimStamina;
        public static ConfigEntry<float> milestoneTier3SwimSpeed;
        public static ConfigEntry<float> milestoneTier1Regen;
        public static ConfigEntry<float> milestoneTier2Regen;
        public static ConfigEntry<float> milestoneTier3Regen;
        public static ConfigEntry<int> fatnessTier1Count;
        public static ConfigEntry<int> fatnessTier2Count;
        public static ConfigEntry<int> fatnessTier3Count;

        public static ConfigEntry<bool> enableDrinkBuffs;
        public static ConfigEntry<float> drinkBuffSkillLevels;
        public static ConfigEntry<float> drinkBuffEitrRegen;
        public static ConfigEntry<float> drinkBuffStaminaRegen;
        public static ConfigEntry<float> drinkBuffMaxHealth;
        /// <summary>
        /// Holds seconds, clamped in Init to 10..7200, which is 10 seconds to 2 hours.
        /// </summary>
        public static ConfigEntry<float> drinkSlotDefaultDuration;

        public static ConfigEntry<bool> enableDrunk;
        /// <summary>
        /// An int entry bound with a 1..20 range, the same bounds as maxFoodStacks.
        /// </summary>
        public static ConfigEntry<int> drunkStacksRequired;
        public static ConfigEntry<float> drunkDamageBonus;
        public static ConfigEntry<float> drunkStaggerResist;
        public static ConfigEntry<float> drunkBlockingPenalty;
        public static ConfigEntry<float> drunkBlockStaminaPenalty;

        public static ConfigEntry<bool> enableSynergies;
        public static ConfigEntry<float> balancedDietRegen;
        public static ConfigEntry<float> sugarRushSpeedBonus;
        public static ConfigEntry<float> fishermanSwimStaminaReduction;
        public static ConfigEntry<float> lumberjackCarryWeight;
        public static ConfigEntry<float> lumberjackWoodcuttingDamage;

        /// <summary>
        /// The four panel geometry fields are per-player values. Only width and height carry a
        /// range; X and Y accept any float.
        /// </summary>
        public static ConfigEntry<float> foodBreakdownPanelX;
        public static ConfigEntry<float> foodBreakdownPanelY;
        public static ConfigEntry<float> foodBreakdownPanelWidth;
        public static ConfigEntry<float> foodBreakdownPanelHeight;
        public static ConfigEntry<bool> useSegmentedStackBar;
        /// <summary>
        /// A KeyboardShortcut entry with no range, not synced.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> breakdownToggleKey;
        /// <summary>
        /// An int with its own -6..12 range, bound directly in Init.
        /// </summary>
        public static ConfigEntry<int> feastLedgerFontSizeDelta;

        /// <summary>
        /// The field initializer builds the sync object before Init runs, so every helper can
        /// register into it. CurrentVersion and MinimumRequiredVersion are set to the same string.
        /// </summary>
        private static readonly ConfigSync configSync = new ConfigSync("com.weldevex.fatty")
        {
            DisplayName = "Fatty", CurrentVersion = "1.1.5", MinimumRequiredVersion = "1.1.5"
        };

        /// <summary>
        /// Binds in a fixed order: the lock entry first, then the synced gameplay settings, then
        /// the local settings. Every field assignment happens here, so a setting added to the class
        /// stays null until it is bound in this method.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            // Uses plain config.Bind rather than BindSynced, so this entry is not added through
            // AddConfigEntry.
            serverConfigLocked = config.Bind("1 - General", "Lock Configuration", true,
                "If on, the configuration is locked and can be changed by server admins only.");
            // ServerSync consults this entry when deciding whether server values override client
            // edits. It is registered before any synced entry is added.
            configSync.AddLockingConfigEntry(serverConfigLocked);

            // --- Core and stacking ---
            noFoodDecay = BindSynced(config, "2 - Core", "No Food Decay", true,
                "Vanilla fades a food's stats to nothing as its timer runs down. ON = you keep 100% of a food's " +
                "stats until its timer expires, then lose them all at once. OFF = vanilla's gradual decay curve.");
            // An int default with int bounds resolves to the int BindSynced overload. A value of
            // 25 typed into the file is clamped to 20, and 0 is clamped to 1.
            maxFoodStacks = BindSynced(config, "2 - Core", "Max Food Stacks", 4,
                "How many times the same food can be eaten at once. Vanilla = 1 (no stacking), 4 = default. " +
                "Each extra stack is worth less - see section 3.", 1, 20);
            // A float default with float bounds goes through the float overload and then
            // BindRanged. Here, 1.5 in the file becomes 1.0.
            stackDiminishingReturnStep1 = BindSynced(config, "3 - Stacking", "Stack 2 Multiplier", 0.3f,
                "Fraction of a food's stats granted by its 2nd stack. 1.0 = full value, 0.3 = 30% (default), 0.0 = nothing. " +
                "The 1st stack is always 100%.", 0f, 1f);
            stackDiminishingReturnStep2 = BindSynced(config, "3 - Stacking", "Stack 3 Multiplier", 0.2f,
                "Fraction of a food's stats granted by its 3rd stack. 0.2 = 20% (default).", 0f, 1f);
            stackDiminishingReturnStep3 = BindSynced(config, "3 - Stacking", "Stack 4+ Multiplier", 0.1f,
                "Fraction of a food's stats granted by the 4th and every further stack. 0.1 = 10% (default).", 0f, 1f);

            // --- Synergies ---
            enableSynergies = BindSynced(config, "4 - Synergies", "Enable Synergies", true,
                "Enables the dietary synergy status effects (Balanced Diet, Sugar Rush, Fisherman's Friend, " +
                "Lumberjack's Feast).");
            // The lower bound of 1 means a value below vanilla, such as 0.5, is clamped back to
            // 1.0.
            balancedDietRegen = BindSynced(config, "4 - Synergies", "Balanced Diet Regen Multiplier", 2.0f,
                "Balanced Diet (1 Meat + 1 Veggie): MULTIPLIER on vanilla health & stamina regen. " +
                "1.0 = vanilla, 2.0 = 2x vanilla / +100% (default).", 1f, 10f);
            sugarRushSpeedBonus = BindSynced(config, "4 - Synergies", "Sugar Rush Speed Multiplier", 2.0f,
                "Sugar Rush (3 Sweets + 1 Drink): MULTIPLIER on vanilla movement speed. " +
                "1.0 = vanilla, 2.0 = 2x / +100% (default).", 1f, 5f);
            fishermanSwimStaminaReduction = BindSynced(config, "4 - Synergies", "Fisherman Swim Stamina Reduction", 0.8f,
                "Fisherman's Friend (2 Fish + 1 Veggie): FRACTION of vanilla swim stamina drain removed. " +
                "0.0 = vanilla drain, 0.80 = 80% of the drain gone (default), 1.0 = free swimming.", 0f, 1f);
            lumberjackCarryWeight = BindSynced(config, "4 - Synergies", "Lumberjack Carry Weight Bonus", 175f,
                "Lumberjack's Feast (3 Meat + 1 Drink): FLAT carry weight added on top of vanilla. " +
                "0 = vanilla, 175 = +175 units (default).", 0f, 1000f);
            lumberjackWoodcuttingDamage = BindSynced(config, "4 - Synergies", "Lumberjack Woodcutting Damage", 0.45f,
                "Lumberjack's Feast (3 Meat + 1 Drink): FRACTION added to vanilla woodcutting damage. " +
                "0.0 = vanilla, 0.45 = +45% (default).", 0f, 5f);

            // --- Regen ---
            scaleRegenWithPool = BindSynced(config, "6 - Regen", "Scale Regen With Pool", true,
                "Vanilla regenerates stamina & eitr at a FLAT rate that ignores bar size, so any mod that " +
                "enlarges your pools makes them refill slower. ON = Fatty scales the rate with the pool, " +
                "holding refill TIME at vanilla parity. OFF = vanilla's flat rate.");
            // The range of 1..20 backs the description's promise of never scaling below vanilla at
            // the config level, since 0.5 is clamped to 1.0.
            maxRegenScale = BindSynced(config, "6 - Regen", "Max Regen Scale", 2.0f,
                "Safety cap on the above, as a MULTIPLIER of vanilla's regen rate. 1.0 = never speed up at all, " +
                "2.0 = at most 2x vanilla (default). Fatty never scales BELOW 1.0, so regen can never end up " +
                "worse than vanilla.", 1f, 20f);

            // This is the value FoodDuration.GetMultiplier falls back on. The range 0.1..10 allows
            // shortening food duration to a tenth as well as lengthening it.
            foodDurationMultiplier = BindSynced(config, "7 - Duration", "Food Duration Multiplier", 2f,
                "MULTIPLIER on how long food lasts. 1.0 = vanilla duration, 2.0 = food lasts twice as long " +
                "(default). IGNORED while the FoodDurationMultiplier mod is installed - that mod's value is " +
                "used instead, so the two can never multiply together.", 0.1f, 10f);

            // --- Stat milestones ---
            enableMilestones = BindSynced(config, "8 - Milestones", "Enable Milestones", true,
                "Eating a lot of a food category over the life of your character permanently raises a stat " +
                "matched to that category's flavour: Meat->carry weight, Sweet->stamina, Eitr->eitr, Fish->swim " +
                "speed, Vegetable->all-round regen. Total food eaten across EVERY category (a separate 'Fatness' " +
                "tally) raises base max health. Small, infrequent awards that reward a broad diet.");
            // Each tier count is clamped alone to 1..100000. The order between tiers that the
            // descriptions ask for is not checked here.
            milestoneTier1Count = BindSynced(config, "8 - Milestones", "Tier 1 Count", 50,
                "Items of a SINGLE category that must be eaten to earn that category's 1st milestone. Default 50.", 1, 100000);
            milestoneTier2Count = BindSynced(config, "8 - Milestones", "Tier 2 Count", 200,
                "Items of a single category needed for its 2nd milestone. Default 200. Should be higher than Tier 1 Count.", 1, 100000);
            milestoneTier3Count = BindSynced(config, "8 - Milestones", "Tier 3 Count", 500,
                "Items of a single category needed for its 3rd milestone. Default 500. Should be higher than Tier 2 Count.", 1, 100000);
            // The Fatness counts use a wider range, 1..500000, than the per-category counts.
            fatnessTier1Count = BindSynced(config, "8 - Milestones", "Fatness Tier 1 Count", 150,
                "TOTAL items eaten across EVERY category (including unrecognized food) for Fatness tier 1. " +
                "Separate from the per-category thresholds above since this accumulates ~5x faster. Default 150.", 1, 500000);
            fatnessTier2Count = BindSynced(config, "8 - Milestones", "Fatness Tier 2 Count", 600,
                "Total items eaten across every category for Fatness tier 2. Default 600.", 1, 500000);
            fatnessTier3Count = BindSynced(config, "8 - Milestones", "Fatness Tier 3 Count", 1500,
                "Total items eaten across every category for Fatness tier 3. Default 1500.", 1, 500000);
            // Tier 1 and tier 3 health are each clamped to 0..500, while their combined cap is a
            // separate entry with its own 0..1000 range.
            milestoneTier1Hp = BindSynced(config, "8 - Milestones", "Fatness Tier 1 Health", 5f,
                "FLAT base max health added by Fatness tier 1 (total food eaten, all categories). " +
                "5 = +5 on top of vanilla's 25 base (default).", 0f, 500f);
            milestoneTier2HpRegen = BindSynced(config, "8 - Milestones", "Fatness Tier 2 Health Regen", 0.05f,
                "Fatness tier 2 ALTERNATES to a permanent, always-on health regen MULTIPLIER instead of flat " +
                "health. 1.0 = vanilla, so this value is added to 1.0 - 0.05 = +5% (default).", 0f, 1f);
            milestoneTier3Hp = BindSynced(config, "8 - Milestones", "Fatness Tier 3 Health", 10f,
                "Flat base max health added by Fatness tier 3 (back to the flat reward). Default +10.", 0f, 500f);
            // A cap below the tier sum lowers the total. For example, with a cap of 12 and tiers
            // of 5 and 10, the description's clipping would give 12 rather than 15.
            milestoneTotalCap = BindSynced(config, "8 - Milestones", "Fatness Health Cap", 50f,
                "Hard cap on total base health from the Fatness axis' flat tiers (1 and 3 only - tier 2 is a " +
                "regen multiplier, uncapped separately). 50 at the defaults (5+10=15 short of it).", 0f, 1000f);
            milestoneTier1CarryWeight = BindSynced(config, "8 - Milestones", "Meat Tier 1 Carry Weight", 10f,
                "FLAT carry weight added by Meat's 1st milestone. Default +10.", 0f, 500f);
            milestoneTier2MeatSkill = BindSynced(config, "8 - Milestones", "Meat Tier 2 Skill Bonus", 10f,
                "Meat tier 2 ALTERNATES to a permanent, always-on Swords + Axes skill level bonus instead of " +
                "carry weight, matching Warrior's Draught's own flavour. Default +10 levels.", 0f, 100f);
            milestoneTier3CarryWeight = BindSynced(config, "8 - Milestones", "Meat Tier 3 Carry Weight", 20f,
                "Flat carry weight added by Meat's 3rd milestone (back to the flat reward). Default +20.", 0f, 500f);
            // Set to 25 with tiers of 10 and 20, this cap would hold Meat's flat carry weight at
            // 25 instead of 30.
            milestoneCarryWeightCap = BindSynced(config, "8 - Milestones", "Meat Carry Weight Cap", 40f,
                "Hard cap on total carry weight from Meat's flat tiers (1 and 3 only). " +
                "Default 40, which leaves 10 of headroom over the 30 those tiers actually grant (10+20) - " +
                "raise a tier's value without also raising this and the extra is silently clipped.", 0f, 1000f);
            milestoneTier1Stamina = BindSynced(config, "8 - Milestones", "Sweet Tier 1 Stamina", 5f,
                "FLAT base stamina added by Sweet's 1st milestone. Default +5.", 0f, 200f);
            milestoneTier2StaminaRegen = BindSynced(config, "8 - Milestones", "Sweet Tier 2 Stamina Regen", 0.05f,
                "Sweet tier 2 ALTERNATES to a permanent, always-on stamina regen MULTIPLIER instead of flat " +
                "stamina. Added to 1.0, so 0.05 = +5% (default).", 0f, 1f);
            milestoneTier3Stamina = BindSynced(config, "8 - Milestones", "Sweet Tier 3 Stamina", 10f,
                "Flat base stamina added by Sweet's 3rd milestone (back to the flat reward). Default +10.", 0f, 200f);
            milestoneStaminaCap = BindSynced(config, "8 - Milestones", "Sweet Stamina Cap", 20f,
                "Hard cap on total base stamina from Sweet's flat tiers (1 and 3 only). " +
                "Default 20, which leaves 5 of headroom over the 15 those tiers actually grant (5+10).", 0f, 500f);
            milestoneTier1Eitr = BindSynced(config, "8 - Milestones", "Eitr Tier 1 Eitr", 5f,
                "FLAT max eitr added by Eitr's 1st milestone. Vanilla has no base eitr at all outside food, " +
                "so this is meaningful even at low values. Default +5.", 0f, 200f);
            milestoneTier2EitrRegen = BindSynced(config, "8 - Milestones", "Eitr Tier 2 Eitr Regen", 0.05f,
                "Eitr tier 2 ALTERNATES to a permanent, always-on eitr regen MULTIPLIER instead of flat eitr. " +
                "Added to 1.0, so 0.05 = +5% (default).", 0f, 1f);
            milestoneTier3Eitr = BindSynced(config, "8 - Milestones", "Eitr Tier 3 Eitr", 10f,
                "Flat max eitr added by Eitr's 3rd milestone (back to the flat reward). Default +10.", 0f, 200f);
            milestoneEitrCap = BindSynced(config, "8 - Milestones", "Eitr Eitr Cap", 20f,
                "Hard cap on total max eitr from Eitr's flat tiers (1 and 3 only). " +
                "Default 20, which leaves 5 of headroom over the 15 those tiers actually grant (5+10).", 0f, 500f);
            milestoneTier1SwimSpeed = BindSynced(config, "8 - Milestones", "Fish Tier 1 Swim Speed", 0.02f,
                "Fish's 1st milestone: permanent, always-on swim speed bonus (additive, like Seafarer's Draught's " +
                "own modifier). 0.02 = +2% (default).", 0f, 1f);
            milestoneTier2FishSwimStamina = BindSynced(config, "8 - Milestones", "Fish Tier 2 Swim Stamina Reduction", 0.1f,
                "Fish tier 2 ALTERNATES to a permanent, always-on FRACTION of swim stamina drain removed " +
                "instead of more swim speed, matching Seafarer's/Fisherman's Friend's own flavour. " +
                "0.10 = 10% less drain (default).", 0f, 1f);
            milestoneTier3SwimSpeed = BindSynced(config, "8 - Milestones", "Fish Tier 3 Swim Speed", 0.06f,
                "Fish's 3rd milestone swim speed bonus (back to the flat reward, adds to tier 1's). Default +6%.", 0f, 1f);
            // The range of 1..2 keeps every Vegetable tier at or above vanilla. At the defaults,
            // compounding gives 1.02 × 1.04 × 1.06 ≈ 1.1245, which is about +12.5%.
            milestoneTier1Regen = BindSynced(config, "8 - Milestones", "Vegetable Tier 1 Regen Multiplier", 1.02f,
                "Vegetable's 1st milestone: permanent, always-on MULTIPLIER on health, stamina AND eitr regen " +
                "together. 1.0 = vanilla, 1.02 = +2% (default). Each tier is its own always-on effect and " +
                "multipliers compound, so earning tiers 1-3 at the defaults gives roughly +12% overall.", 1f, 2f);
            milestoneTier2Regen = BindSynced(config, "8 - Milestones", "Vegetable Tier 2 Regen Multiplier", 1.04f,
                "Vegetable's 2nd milestone regen multiplier. Default 1.04 (+4%).", 1f, 2f);
            milestoneTier3Regen = BindSynced(config, "8 - Milestones", "Vegetable Tier 3 Regen Multiplier", 1.06f,
                "Vegetable's 3rd milestone regen multiplier. Default 1.06 (+6%).", 1f, 2f);

            // --- Drink-slot buffs ---
            // Whatever holds your drink slot grants a buff matching its food category for as long as the
            // drink is in your slot.
            enableDrinkBuffs = BindSynced(config, "9 - Drink Buffs", "Enable Drink Buffs", true,
                "Whatever holds your drink slot grants a buff chosen by its food category, lasting exactly as " +
                "long as the drink does.");
            drinkBuffSkillLevels = BindSynced(config, "9 - Drink Buffs", "Skill Level Bonus", 15f,
                "FLAT temporary skill levels granted by a drink buff (each buff boosts two related skills). " +
                "0 = vanilla, 15 = +15 levels (default).", 0f, 100f);
            drinkBuffEitrRegen = BindSynced(config, "9 - Drink Buffs", "Arcane Eitr Regen Multiplier", 1.5f,
                "Arcane Draught (eitr drinks): MULTIPLIER on vanilla eitr regen. 1.0 = vanilla, 1.5 = +50% (default).", 1f, 10f);
            drinkBuffStaminaRegen = BindSynced(config, "9 - Drink Buffs", "Reveler Stamina Regen Multiplier", 1.5f,
                "Reveler's Draught (sweet drinks): MULTIPLIER on vanilla stamina regen. 1.0 = vanilla, 1.5 = +50% (default).", 1f, 10f);
            drinkBuffMaxHealth = BindSynced(config, "9 - Drink Buffs", "Max Health Per Drink", 5f,
                "FLAT bonus max health while a buffing drink is active. 0 = none, 5 = +5 (default). " +
                "Follows the same stacking diminishing returns as food, so extra stacks add less.", 0f, 200f);
            // Clamped to 10..7200 seconds. A value of 5 is read back as 10.
            drinkSlotDefaultDuration = BindSynced(config, "9 - Drink Buffs", "Default Drink Duration", 600f,
                "MINIMUM seconds a drink holds the drink slot. A health or stamina mead's own effect is " +
                "over in seconds, which would leave its draught blinking on and off, so drinks are held for at " +
                "least this long. Drinks that already last longer (the resistance meads) keep their own timer, " +
                "and food with a real burn time is unaffected. This does NOT let you drink more often - vanilla's " +
                "cooldown between meads is untouched. 600 = 10 minutes (default). Scaled by the Food Duration " +
                "Multiplier like everything else.", 10f, 7200f);

            enableDrunk = BindSynced(config, "9 - Drink Buffs", "Enable Drunk", true,
                "Drinking several Tasty Meads at once makes you Drunk: harder hitting and harder to stagger, " +
                "but your guard suffers. See 'Drunk Stacks Required' for how many.");
            // Ranged 1..20 here. The cap against maxFoodStacks in its description is not applied
            // in this method; with the defaults of 6 and 4, that cap would give 4.
            drunkStacksRequired = BindSynced(config, "9 - Drink Buffs", "Drunk Stacks Required", 6,
                "How many Tasty Meads must be in your drink slot at once to get Drunk. Capped by Max Food " +
                "Stacks, so it can never ask for more meads than your stomach can hold. 6 = default, which sits " +
                "deliberately ABOVE the default Max Food Stacks of 4 - the cap pulls it back down, so Drunk means " +
                "'fill your drink slot with mead' at any stack setting rather than a fixed count that gets easy once " +
                "you raise the stack limit.", 1, 20);
            drunkDamageBonus = BindSynced(config, "9 - Drink Buffs", "Drunk Damage Bonus", 0.15f,
                "Drunk: FRACTION added to vanilla damage on all attacks. 0.0 = vanilla, 0.15 = +15% (default).", 0f, 2f);
            drunkStaggerResist = BindSynced(config, "9 - Drink Buffs", "Drunk Stagger Resistance", 0.25f,
                "Drunk: FRACTION of incoming stagger ignored. 0.0 = vanilla, 0.25 = 25% less stagger (default), " +
                "1.0 = unstaggerable.", 0f, 1f);
            drunkBlockingPenalty = BindSynced(config, "9 - Drink Buffs", "Drunk Blocking Penalty", 20f,
                "Drunk: FLAT blocking skill levels LOST. 0 = no penalty, 20 = -20 levels (default).", 0f, 100f);
            drunkBlockStaminaPenalty = BindSynced(config, "9 - Drink Buffs", "Drunk Block Stamina Penalty", 0.5f,
                "Drunk: FRACTION added to the stamina cost of blocking. 0.0 = vanilla, 0.5 = +50% (default).", 0f, 5f);

            // Uses a ConfigDescription with no acceptable-value range, and the entry is not
            // registered with configSync.
            rebuildFoodData = config.Bind("2 - Core", "Rebuild Food Data", false, new ConfigDescription(
                "One-shot repair switch. ON = re-derive every food's category and drink flag from scratch on the next " +
                "launch, then turn itself back off. Your existing Fatty_FoodData.json is backed up to " +
                "Fatty_FoodData.json.bak first, and ANY hand-edited categories in it are overwritten. Use this when a " +
                "food is filed under the wrong category."));

            // Local, so each player can turn on verbose logging without server permission.
            debugMode = config.Bind("5 - Debug", "Enable Debug Mode", false,
                "Verbose logging: what each food was categorized as, what you ate, and milestone awards. " +
                "Slot-block reasons are always logged regardless of this setting.");

            // Local (not synced) - this is per-player UI preference, not server policy.
            foodBreakdownPanelX = BindLocal(config, "10 - HUD Panels", "Food Breakdown Panel X", 1f,
                "Saved screen X position (pixels from the left edge) of the Feast Ledger panel. Updated automatically " +
                "when you drag it. Defaults to the top-left corner - drag it wherever you like, it remembers.");
            // Goes through the float BindLocal overload, with no range. A default of 2f selects
            // the float overload over the bool one.
            foodBreakdownPanelY = BindLocal(config, "10 - HUD Panels", "Food Breakdown Panel Y", 2f,
                "Saved screen Y position (pixels from the top edge) of the Feast Ledger panel. Updated automatically " +
                "when you drag it.");
            // Ranged: the bounds match the panel frame's own minimum/maximum size.
            foodBreakdownPanelWidth = BindLocalRanged(config, "10 - HUD Panels", "Food Breakdown Panel Width", 622f,
                "Saved width of the Feast Ledger panel. Updated automatically when you resize it. Range matches the " +
                "gilt frame's own minimum/maximum - below the minimum the corner ornaments would overlap.", 340f, 900f);
            // The default of 700 equals the upper bound, so the panel starts at its tallest
            // allowed height.
            foodBreakdownPanelHeight = BindLocalRanged(config, "10 - HUD Panels", "Food Breakdown Panel Height", 700f,
                "Saved height of the Feast Ledger panel. Updated automatically when you resize it.", 280f, 700f);
            // A bool default selects the bool BindLocal overload.
            useSegmentedStackBar = BindLocal(config, "10 - HUD Panels", "Use Segmented Stack Bar", false,
                "How a stacked food slot shows its individual items. ON = a thin segmented bar under the icon, one " +
                "segment per stacked item, dimming as each expires. OFF = a simple 'xN' count badge instead (default). " +
                "Only one shows at a time.");
            // Bound directly with a KeyboardShortcut default, since none of the helpers accepts
            // that type.
            breakdownToggleKey = config.Bind("10 - HUD Panels", "Breakdown Panel Hotkey",
                new KeyboardShortcut(KeyCode.F8),
                "Opens/closes the Feast Ledger panel from the keyboard, alongside its own on-screen toggle button. " +
                "Default F8.");
            // Bound directly because BindLocalRanged only takes floats. A setting of 20 is clamped
            // to 12, and -10 is clamped to -6.
            feastLedgerFontSizeDelta = config.Bind("10 - HUD Panels", "Feast Ledger Font Size Delta", 2,
                new ConfigDescription(
                    "FLAT points added to every Feast Ledger text size. 0 = the theme's own base sizes, " +
                    "2 = +2pt (default, easier to read), negative = smaller. Takes effect on the next panel open " +
                    "(styles are built once).",
                    new AcceptableValueRange<int>(-6, 12)));
        }

        /// <summary>
        /// The generic overload takes no range, so the synced bool entries go through it. Overload
        /// resolution picks the int or float overload instead whenever min and max arguments are
        /// given.
        /// </summary>
        private static ConfigEntry<T> BindSynced<T>(ConfigFile config, string section, string key, T defaultValue, string description)
        {
            // Binds first, so the entry exists in the local file with its default before
            // ServerSync sees it.
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, description);
            // Registration lets a server's value replace the local one. Entries bound through
            // BindLocal or direct Bind calls skip this step.
            configSync.AddConfigEntry(entry);
            return entry;
        }

        // Local-only bind (no ServerSync registration).
        private static ConfigEntry<float> BindLocal(ConfigFile config, string section, string key, float defaultValue, string description)
        {
            // The float local overload has no bounds, so any float read from the file is kept as
            // is.
            return config.Bind(section, key, defaultValue, description);
        }

        /// <summary>
        /// The bool local overload is used for the segmented-bar toggle.
        /// </summary>
        private static ConfigEntry<bool> BindLocal(ConfigFile config, string section, string key, bool defaultValue, string description)
        {
            return config.Bind(section, key, defaultValue, description);
        }

        // Local-only but ranged.
        private static ConfigEntry<float> BindLocalRanged(ConfigFile config, string section, string key, float defaultValue, string description, float min, float max)
        {
            // Wraps the description in a ConfigDescription that carries a float range, without
            // registering the entry with configSync.
            return config.Bind(section, key, defaultValue, new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
        }

        /// <summary>
        /// Turns float bounds into an AcceptableValueRange&lt;float&gt; and delegates to
        /// BindRanged, so the range type always matches the entry type.
        /// </summary>
        private static ConfigEntry<float> BindSynced(ConfigFile config, string section, string key, float defaultValue, string description, float min, float max)
        {
            // Both ranged overloads share BindRanged, so the bind-then-register order lives in one
            // place.
            return BindRanged(config, section, key, defaultValue, description, new AcceptableValueRange<float>(min, max));
        }

        /// <summary>
        /// The int counterpart, used by the stack, tier and drunk counts.
        /// </summary>
        private static ConfigEntry<int> BindSynced(ConfigFile config, string section, string key, int defaultValue, string description, int min, int max)
        {
            // Builds the int range so that a ConfigEntry<int> is paired with an
            // AcceptableValueRange<int>.
            return BindRanged(config, section, key, defaultValue, description, new AcceptableValueRange<int>(min, max));
        }

        /// <summary>
        /// Takes the range as AcceptableValueBase so that one body serves both int and float
        /// entries. Callers choose the matching range type.
        /// </summary>
        private static ConfigEntry<T> BindRanged<T>(ConfigFile config, string section, string key, T defaultValue, string description, AcceptableValueBase range)
        {
            // Attaches the range through ConfigDescription, which is how BepInEx learns the bounds
            // it clamps to.
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, new ConfigDescription(description, range));
            // Registers the entry with configSync after binding, in the same order as the unranged
            // BindSynced.
            configSync.AddConfigEntry(entry);
            return entry;
        }
    }
}
