/*
 * Declares and binds every BepInEx setting of the mod in one static holder. It also registers the
 * gameplay settings with a single ServerSync channel, so that while the lock is on the server's
 * values replace each player's. Init must run once with the plugin's ConfigFile before anything
 * reads these fields; until then every field is null. Synced entries go through the BindSynced
 * family, which binds and registers in one step, while cosmetic ones go through BindLocal or a
 * plain Bind and are never registered. Init ends by copying values from renamed keys, found by
 * reflection among the file's orphaned entries, into their new entries, then saves once.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using Fatty;
using ServerSync;
using UnityEngine;

namespace Fatty.Configuration
{
    /// <summary>
    /// Static, so there is one shared set of entry objects per process. Because a ConfigEntry is
    /// read through its Value property, a value changed in the file or received from the server is
    /// seen the next time Value is read, with no re-binding.
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// The one ServerSync channel that every synced entry below registers with. Client and
        /// server entries are matched through this identifier string, and the version fields are
        /// what ServerSync compares when a client connects.
        /// </summary>
        private static readonly ConfigSync configSync = new ConfigSync("com.weldevex.fatty")
        {
            DisplayName = "Fatty",
            CurrentVersion = "1.3.1",
            MinimumRequiredVersion = "1.3.1"
        };

        /// <summary>
        /// Assigned first in Init and registered as the locking entry. It is the switch that
        /// decides whether server values override local ones, rather than an ordinary synced value.
        /// </summary>
        public static ConfigEntry<bool> serverConfigLocked;

        // ---- 2 - Core ----
        public static ConfigEntry<bool> noFoodDecay;
        /// <summary>
        /// Bound in the range 1..20, where 1 means one copy per food, so no stacking.
        /// </summary>
        public static ConfigEntry<int> maxFoodStacks;
        /// <summary>
        /// Bound in the range 1..MaxFoodSlotsSetting, so a config can never ask for more food slots
        /// than that constant.
        /// </summary>
        public static ConfigEntry<int> foodSlots;
        /// <summary>
        /// Bound in the range 0..4. Zero is a real setting here, not an error: drinks then fall
        /// back to sharing the food slots.
        /// </summary>
        public static ConfigEntry<int> drinkSlots;
        /// <summary>
        /// Synced, so a server decides for everyone whether the Puke button shows.
        /// </summary>
        public static ConfigEntry<bool> allowPukeButton;

        /// <summary>
        /// Top of the Food Slots range in Init, so this constant is the one place that widens that
        /// setting.
        /// </summary>
        public const int MaxFoodSlotsSetting = 10;
        public const int MaxDrinkSlotsSetting = 4;

        // One-shot repair switch: re-derives every food's category and drink flag on the
        // next launch, then turns itself back off. Overwrites hand-edited categories,
        // which is why it defaults off.
        public static ConfigEntry<bool> rebuildFoodData;
        /// <summary>
        /// Bound with a plain Bind, not BindSynced, so each machine sets its own logging verbosity.
        /// </summary>
        public static ConfigEntry<bool> debugMode;

        // ---- 3 - Stacking ----
        public static ConfigEntry<float> stackDiminishingReturnStep1;
        /// <summary>
        /// Multiplier for the 3rd stack only. It is range-checked to 0..1 on its own, so nothing
        /// forces it below Step1.
        /// </summary>
        public static ConfigEntry<float> stackDiminishingReturnStep2;
        /// <summary>
        /// Multiplier used for every stack from the 4th upward, not just the 4th.
        /// </summary>
        public static ConfigEntry<float> stackDiminishingReturnStep3;

        // ---- 4 - Synergies ----
        public static ConfigEntry<bool> enableSynergies;
        /// <summary>
        /// Measured in minutes. Default Drink Duration is in seconds, so keep the two units apart
        /// when comparing them.
        /// </summary>
        public static ConfigEntry<float> maxEffectDuration;
        /// <summary>
        /// Stored as the whole multiplier, so 2.0 means +100%, not +200%.
        /// </summary>
        public static ConfigEntry<float> balancedDietRegen;
        /// <summary>
        /// Whole multiplier on movement speed, kept within 1..5.
        /// </summary>
        public static ConfigEntry<float> sugarRushSpeedBonus;
        /// <summary>
        /// Fraction of drain removed, not a multiplier. The drain left is 1 minus this value.
        /// </summary>
        public static ConfigEntry<float> fishermanSwimStaminaReduction;
        /// <summary>
        /// Flat carry-weight units, unlike the fraction on the next line.
        /// </summary>
        public static ConfigEntry<float> lumberjackCarryWeight;
        /// <summary>
        /// Fraction added on top of vanilla, so 0.45 turns damage into 1.45 times vanilla.
        /// </summary>
        public static ConfigEntry<float> lumberjackWoodcuttingDamage;

        // ---- 6 - Regen ----
        public static ConfigEntry<bool> scaleRegenWithPool;
        /// <summary>
        /// Whole multiplier with a floor of 1, so scaling can only raise regen, never lower it.
        /// </summary>
        public static ConfigEntry<float> maxRegenScale;

        // ---- 7 - Duration ----
        public static ConfigEntry<float> foodDurationMultiplier;

        // ---- 8 - Milestones (permanent, per-character) ----
        public static ConfigEntry<bool> enableMilestones;
        /// <summary>
        /// Shared by all five categories. Each category counts toward these same three thresholds
        /// separately.
        /// </summary>
        public static ConfigEntry<int> milestoneTier1Count;
        /// <summary>
        /// Checked only against its own 1..100000 range; the ordering after Tier 1 that its
        /// description asks for is not checked here.
        /// </summary>
        public static ConfigEntry<int> milestoneTier2Count;
        /// <summary>
        /// Same as Tier 2: range-checked alone, with no check that it exceeds the tier below.
        /// </summary>
        public static ConfigEntry<int> milestoneTier3Count;

        // Meat: 1 = flat carry weight, 2 = permanent skill bonus instead, 3 = flat carry weight.
        public static ConfigEntry<float> milestoneTier1CarryWeight;   // flat carry weight (default 10) - Meat
        public static ConfigEntry<float> milestoneTier2MeatSkill;     // permanent Swords + Axes skill levels (default 10)
        public static ConfigEntry<float> milestoneTier3CarryWeight;  // flat carry weight (default 20) - Meat
        public static ConfigEntry<float> milestoneCarryWeightCap;     // hard cap on total carry weight added, TIERS 1 AND 3 ONLY (default 40)

        // Sweet: 1 = flat bonus max stamina, 2 = stamina regen multiplier, 3 = flat bonus max stamina.
        public static ConfigEntry<float> milestoneTier1Stamina;       // flat bonus max stamina (default 5) - Sweet
        public static ConfigEntry<float> milestoneTier2StaminaRegen;  // flat bonus stamina regen, multiplicative (default 0.05) - Sweet
        public static ConfigEntry<float> milestoneTier3Stamina;       // flat bonus max stamina (default 10) - Sweet
        public static ConfigEntry<float> milestoneStaminaCap;         // hard cap on total stamina added, TIERS 1 AND 3 ONLY (default 20)

        // Eitr: 1 = flat bonus max eitr, 2 = eitr regen multiplier, 3 = flat bonus max eitr.
        public static ConfigEntry<float> milestoneTier1Eitr;          // flat bonus max eitr (default 5) - Eitr
        public static ConfigEntry<float> milestoneTier2EitrRegen;     // flat bonus eitr regen, multiplicative (default 0.05) - Eitr
        public static ConfigEntry<float> milestoneTier3Eitr;          // flat bonus max eitr (default 10) - Eitr
        public static ConfigEntry<float> milestoneEitrCap;            // hard cap on total eitr added, TIERS 1 AND 3 ONLY (default 20)

        // Fish: 1 = swim speed (+2%), 2 = less swim stamina drain instead (10%), 3 = swim speed (+6%).
        public static ConfigEntry<float> milestoneTier1SwimSpeed;     // permanent, always-on swim speed bonus (default 0.02) - Fish
        public static ConfigEntry<float> milestoneTier2FishSwimStamina; // permanent fraction of swim stamina drain removed (default 0.1) - Fish
        public static ConfigEntry<float> milestoneTier3SwimSpeed;    // permanent, always-on swim speed bonus (default 0.06) - Fish

        // Produce (fruit and vegetables): one always-on health + stamina + eitr
        // MULTIPLIER, not flat. Tiers 1-3 add up to +12% at the defaults.
        public static ConfigEntry<float> milestoneTier1Regen;         // multiplier on all three regens (default 1.02 = +2%) - Produce
        public static ConfigEntry<float> milestoneTier2Regen;        // multiplier on all three regens (default 1.04 = +4%) - Produce
        public static ConfigEntry<float> milestoneTier3Regen;        // multiplier on all three regens (default 1.06 = +6%) - Produce

        // Fatness (all categories pooled). Tiers 1+3 are flat max health; tier 2 is a
        // permanent regen multiplier instead, so milestoneTotalCap only covers tiers 1 and 3.
        public static ConfigEntry<int> fatnessTier1Count;
        /// <summary>
        /// Fatness thresholds are separate from the category ones because every item eaten counts
        /// toward them, including unrecognised food.
        /// </summary>
        public static ConfigEntry<int> fatnessTier2Count;
        /// <summary>
        /// Compared against the pooled total, not any single category.
        /// </summary>
        public static ConfigEntry<int> fatnessTier3Count;
        /// <summary>
        /// Flat base max health, added on top of the player's base.
        /// </summary>
        public static ConfigEntry<float> milestoneTier1Hp;
        /// <summary>
        /// Stored as the amount above 1.0, so 0.05 means +5%. The Produce tiers store the whole
        /// multiplier instead (1.05 for +5%).
        /// </summary>
        public static ConfigEntry<float> milestoneTier2HpRegen;
        /// <summary>
        /// Flat base max health again, added to tier 1's.
        /// </summary>
        public static ConfigEntry<float> milestoneTier3Hp;
        /// <summary>
        /// Bounds only the flat health from tiers 1 and 3; tier 2's regen is outside it.
        /// </summary>
        public static ConfigEntry<float> milestoneTotalCap;

        // ---- 9 - Drink Buffs ----
        public static ConfigEntry<bool> enableDrinkBuffs;
        public static ConfigEntry<float> drinkBuffSkillLevels;     // flat skill levels (default 15)
        public static ConfigEntry<float> drinkBuffEitrRegen;       // multiplier on vanilla eitr regen (default 1.5 = +50%) - Arcane (eitr drinks)
        public static ConfigEntry<float> drinkBuffStaminaRegen;    // multiplier on vanilla stamina regen (default 1.5 = +50%) - Reveler (sweet drinks)
        public static ConfigEntry<float> drinkBuffMaxHealth;       // flat bonus max health per active drink (default 5), applied as a stacking modifier so extra stacks have diminishing returns

        // Minimum time any drink holds the drink slot (seconds, default 10 minutes).
        public static ConfigEntry<float> drinkSlotDefaultDuration;

        // ---- 9 - Drink Buffs → Drunk ----
        // Enough Tasty Mead stacks in the drink slot make you Drunk, with bonuses and
        // penalties of its own.
        public static ConfigEntry<bool> enableDrunk;
        public static ConfigEntry<int> drunkStacksRequired;   // Tasty Mead stacks needed to get Drunk (default 6)
        public static ConfigEntry<float> drunkDamageBonus;        // fraction added to vanilla damage (default 0.15)
        public static ConfigEntry<float> drunkStaggerResist;      // fraction of incoming stagger ignored (default 0.25)
        public static ConfigEntry<float> drunkBlockingPenalty;    // flat blocking skill levels subtracted (default 20)
        public static ConfigEntry<float> drunkBlockStaminaPenalty;// fraction ADDED to blocking stamina use (default 0.5)

        // ---- 10 - HUD Panels ----
        // The Feast Ledger panel's position/size persist across logins by SAVING these
        // values - updated automatically on drag/resize.
        public static ConfigEntry<float> foodBreakdownPanelX;
        /// <summary>
        /// Bound with no acceptable range, so any float is kept; only width and height are clamped.
        /// </summary>
        public static ConfigEntry<float> foodBreakdownPanelY;
        /// <summary>
        /// Clamped to 340..900 at bind time.
        /// </summary>
        public static ConfigEntry<float> foodBreakdownPanelWidth;
        /// <summary>
        /// Clamped to 280..700. The default of 700 equals the maximum, so the panel starts at its
        /// tallest.
        /// </summary>
        public static ConfigEntry<float> foodBreakdownPanelHeight;
        // The food icon's stacking indicator. On = a thin segmented bar under the
        // icon, one segment per stacked item, dimming as each expires. Off = a simple
        // "xN" badge. Local, not synced (cosmetic, 10 - HUD Panels).
        public static ConfigEntry<bool> useSegmentedStackBar;
        /// <summary>
        /// Bound with a plain Bind and never registered, so each player keeps their own key.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> breakdownToggleKey;

        // LOCAL, not synced: a purely cosmetic, per-player preference - what size the
        // Feast Ledger's text renders at.
        public static ConfigEntry<int> feastLedgerFontSizeDelta;

        // ---- 11 - Feast Export ----
        public static ConfigEntry<bool> enableFeastExport;
        /// <summary>
        /// How often the export file is rewritten, in seconds.
        /// </summary>
        public static ConfigEntry<int> feastExportIntervalSeconds;
        /// <summary>
        /// How often each player's counts are requested, in seconds; a separate timer from the file
        /// rewrite.
        /// </summary>
        public static ConfigEntry<int> feastSyncIntervalSeconds;

        // ---- 12 - Effects ----
        public static ConfigEntry<bool> drunkMotionBlur;
        /// <summary>
        /// Local and clamped to 0..1; only the player's own screen is affected.
        /// </summary>
        public static ConfigEntry<float> drunkBlurStrength;

        /// <summary>
        /// Each Bind loads the stored value for its key if the file has one, and otherwise writes
        /// the default. The locking entry is registered first, then the synced and local entries
        /// are bound, and the migration runs last because it writes into entries that must already
        /// exist.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            // Locked by default: a server admin's setting wins.
            serverConfigLocked = config.Bind("1 - General", "Lock Configuration", true,
                "If on, the configuration is locked and can be changed by server admins only.");
            // AddLockingConfigEntry rather than AddConfigEntry, so this value controls whether the
            // other registered entries can be changed locally.
            configSync.AddLockingConfigEntry(serverConfigLocked);

            // Boolean synced entries use the generic BindSynced, which has no range. Only int and
            // float entries get an AcceptableValueRange.
            noFoodDecay = BindSynced(config, "2 - Core", "No Food Decay", true,
                "Vanilla fades a food's stats to nothing as its timer runs down. " +
                "ON = you keep 100% of a food's stats until its timer expires, then lose them all at once. " +
                "OFF = vanilla's gradual decay curve.");

            // Int literals pick the int overload. An out-of-range value in the file, such as 25,
            // is clamped by the AcceptableValueRange to 20.
            maxFoodStacks = BindSynced(config, "2 - Core", "Max Food Stacks", 4,
                "How many times the same food can be eaten at once. Vanilla = 1 (no stacking), " +
                "4 = default. Each extra stack is worth less - see section 3.", 1, 20);

            // The upper bound comes from MaxFoodSlotsSetting rather than a literal, tying this
            // range to that constant.
            foodSlots = BindSynced(config, "2 - Core", "Food Slots", 4,
                "How many DIFFERENT foods you can have eaten at once (each stacks inside its own slot). " +
                "Vanilla = 3, 4 = default. Lowering it never removes food already eaten - it just blocks new foods until enough slots empty.",
                1, MaxFoodSlotsSetting);

            // Unlike Food Slots, the lower bound is 0, because 0 has its own behaviour here.
            drinkSlots = BindSynced(config, "2 - Core", "Drink Slots", 1,
                "How many DIFFERENT drinks you can have at once, in slots of their own that food " +
                "can't take. 1 = default. Each drink category you hold grants its own draught. " +
                "0 = no drink slots: drinks share the food slots like any food (they still grant " +
                "their draught).", 0, MaxDrinkSlotsSetting);

            // No range and no numbers, so the generic bool path of BindSynced is used.
            allowPukeButton = BindSynced(config, "2 - Core", "Allow Puke Button", true,
                "ON = the Feast Ledger shows a Puke button that empties every food and drink slot at once (click twice to confirm). Lifetime counts are never refunded - what you ate stays eaten. OFF = the button is hidden; Pukeberries still work as in vanilla.");

            // ---- Diminishing returns on stacking ----
            stackDiminishingReturnStep1 = BindSynced(config, "3 - Stacking", "Stack 2 Multiplier", 0.3f,
                "Fraction of a food's stats granted by its 2nd stack. 1.0 = full value, 0.3 = 30% (default), 0.0 = nothing. The 1st stack is always 100%.",
                0f, 1f);
            // Worked example at the defaults: a food eaten four times gives 1 + 0.3 + 0.2 + 0.1 =
            // 1.6 times its single-stack stats. A fifth stack adds another 0.1, for 1.7.
            stackDiminishingReturnStep2 = BindSynced(config, "3 - Stacking", "Stack 3 Multiplier", 0.2f,
                "Fraction of a food's stats granted by its 3rd stack. 0.2 = 20% (default).",
                0f, 1f);
            // Applies to every stack from the 4th on. With Max Food Stacks at its top of 20, a
            // full slot at the defaults is worth 1 + 0.3 + 0.2 + 17 × 0.1 = 3.2 times one stack.
            stackDiminishingReturnStep3 = BindSynced(config, "3 - Stacking", "Stack 4+ Multiplier", 0.1f,
                "Fraction of a food's stats granted by the 4th and every further stack. 0.1 = 10% (default).",
                0f, 1f);

            // ---- Synergies ----
            enableSynergies = BindSynced(config, "4 - Synergies", "Enable Synergies", true,
                "Enables the dietary synergy status effects (Balanced Diet, Sugar Rush, Fisherman's Friend, " +
                "Lumberjack's Feast).");

            // The 0..240 range is in minutes, so the largest ceiling is four hours. 30 means 1800
            // seconds, and 0 switches the ceiling off.
            maxEffectDuration = BindSynced(config, "4 - Synergies", "Max Effect Duration", 30f,
                "Hard ceiling, in MINUTES, on how long ONE activation of any food-driven Fatty " +
                "status effect can last - the four synergies above, the four drink draughts and " +
                "Drunk. Fatty's own duration multiplier and banked food stacks otherwise push a " +
                "single activation well past an hour. On reaching the ceiling the effect ends " +
                "even if your diet still qualifies, and it stays gone until its recipe stops " +
                "being met and is met again. 30 = 30 minutes (default), 0 = no ceiling. " +
                "Milestone perks are permanent progression and are never touched by this.",
                0f, 240f);

            // A lower bound of 1 on this and the other synergy multipliers means a synergy can
            // never push regen below vanilla.
            balancedDietRegen = BindSynced(config, "4 - Synergies", "Balanced Diet Regen Multiplier", 2f,
                "Balanced Diet (1 Meat + 1 Veggie): MULTIPLIER on vanilla health & stamina regen. " +
                "1.0 = vanilla, 2.0 = 2x vanilla / +100% (default).", 1f, 10f);

            // Whole multiplier in 1..5, so the fastest Sugar Rush is five times vanilla speed.
            sugarRushSpeedBonus = BindSynced(config, "4 - Synergies", "Sugar Rush Speed Multiplier", 2f,
                "Sugar Rush (3 Sweets + 1 Drink): MULTIPLIER on vanilla movement speed. " +
                "1.0 = vanilla, 2.0 = 2x / +100% (default).", 1f, 5f);

            // At 0.8, 20% of vanilla swim drain remains. At 1.0 none remains.
            fishermanSwimStaminaReduction = BindSynced(config, "4 - Synergies",
                "Fisherman Swim Stamina Reduction", 0.8f,
                "Fisherman's Friend (2 Fish + 1 Veggie): FRACTION of vanilla swim stamina drain " +
                "removed. 0.0 = vanilla drain, 0.80 = 80% of the drain gone (default), 1.0 = free swimming.", 0f, 1f);

            // Flat units in 0..1000, added once however many qualifying foods are held.
            lumberjackCarryWeight = BindSynced(config, "4 - Synergies", "Lumberjack Carry Weight Bonus", 175f,
                "Lumberjack's Feast (3 Meat + 1 Drink): FLAT carry weight added on top of vanilla. " +
                "0 = vanilla, 175 = +175 units (default).", 0f, 1000f);

            // The range goes up to 5, that is +500% woodcutting damage.
            lumberjackWoodcuttingDamage = BindSynced(config, "4 - Synergies", "Lumberjack Woodcutting Damage", 0.45f,
                "Lumberjack's Feast (3 Meat + 1 Drink): FRACTION added to vanilla woodcutting " +
                "damage. 0.0 = vanilla, 0.45 = +45% (default).", 0f, 5f);

            // ---- Regen scaling ----
            scaleRegenWithPool = BindSynced(config, "6 - Regen", "Scale Regen With Pool", true,
                "Vanilla regenerates stamina & eitr at a FLAT rate that ignores bar size, so any mod that enlarges your " +
                "pools makes them refill slower. ON = Fatty scales the rate with the pool, holding refill TIME at vanilla " +
                "parity. OFF = vanilla's flat rate.");

            // Worked example: if a pool were three times vanilla's size, full scaling would want
            // 3× the regen rate. The default cap of 2 holds it at 2×, so refill takes longer than
            // vanilla from there on.
            maxRegenScale = BindSynced(config, "6 - Regen", "Max Regen Scale", 2f,
                "Safety cap on the above, as a MULTIPLIER of vanilla's regen rate. 1.0 = never speed up at all, 2.0 = at most " +
                "2x vanilla (default). Fatty never scales BELOW 1.0, so regen can never end up worse than vanilla.", 1f, 20f);

            // ---- Duration ----
            foodDurationMultiplier = BindSynced(config, "7 - Duration", "Food Duration Multiplier", 2f,
                "MULTIPLIER on how long food lasts. 1.0 = vanilla duration, 2.0 = food lasts twice as long (default). " +
                "IGNORED while modmaker7's FoodDurationMultiplier is installed - that mod's value is used instead, so the " +
                "two can never multiply together.", 0.1f, 10f);

            // ---- Milestones (permanent, per-character) ----
            enableMilestones = BindSynced(config, "8 - Milestones", "Enable Milestones", true,
                "Eating a lot of a food category over the life of your character permanently raises a " +
                "stat matched to that category's flavour: Meat->carry weight, Sweet->stamina, " +
                "Eitr->eitr, Fish->swim speed, Produce (vegetables and fruit)->all-round regen. " +
                "Total food eaten across EVERY category (a separate 'Fatness' tally) raises base " +
                "max health. Small, infrequent awards that reward a broad diet. " +
                "Turning this OFF removes the bonuses but does NOT stop the tally - what you eat " +
                "still counts, so switching it back on picks up where you left off.");

            // Range-checked alone (1..100000). The ordering after tier 1 is not checked here.
            milestoneTier1Count = BindSynced(config, "8 - Milestones", "Tier 1 Count", 50,
                "Items of a SINGLE category that must be eaten to earn that category's 1st milestone. Default 50.",
                1, 100000);
            // Nothing here stops this from being set at or below Tier 1 Count.
            milestoneTier2Count = BindSynced(config, "8 - Milestones", "Tier 2 Count", 200,
                "Items of a single category needed for its 2nd milestone. Default 200. Should be higher than Tier 1 Count.",
                1, 100000);
            // Same as tier 2: only the 1..100000 range is checked.
            milestoneTier3Count = BindSynced(config, "8 - Milestones", "Tier 3 Count", 500,
                "Items of a single category needed for its 3rd milestone. Default 500. Should be higher than Tier 2 Count.",
                1, 100000);

            // Uses a wider 1..500000 range than the category counts, because the pooled total
            // grows much faster than any one category.
            fatnessTier1Count = BindSynced(config, "8 - Milestones", "Fatness Tier 1 Count", 150,
                "TOTAL items eaten across EVERY category (including unrecognized food) for Fatness tier 1. Separate from the " +
                "per-category thresholds above since this accumulates ~5x faster. Default 150.", 1, 500000);
            // Pooled-total threshold; its ordering is not checked against the other Fatness tiers
            // either.
            fatnessTier2Count = BindSynced(config, "8 - Milestones", "Fatness Tier 2 Count", 600,
                "Total items eaten across every category for Fatness tier 2. Default 600.", 1, 500000);
            // Same pooled total, same independent range check.
            fatnessTier3Count = BindSynced(config, "8 - Milestones", "Fatness Tier 3 Count", 1500,
                "Total items eaten across every category for Fatness tier 3. Default 1500.", 1, 500000);

            // At the defaults, tiers 1 and 3 together grant 5 + 10 = 15, below the cap of 50.
            milestoneTier1Hp = BindSynced(config, "8 - Milestones", "Fatness Tier 1 Health", 5f,
                "FLAT base max health added by Fatness tier 1 (total food eaten, all categories). 5 = " +
                "+5 on top of vanilla's 25 base (default).", 0f, 500f);
            // Range 0..1, so at most +100% health regen. Note the above-1.0 convention, which
            // differs from Produce's whole multipliers.
            milestoneTier2HpRegen = BindSynced(config, "8 - Milestones", "Fatness Tier 2 Health Regen", 0.05f,
                "Fatness tier 2 ALTERNATES to a permanent, always-on health regen MULTIPLIER instead of flat health. " +
                "1.0 = vanilla, so this value is added to 1.0 - 0.05 = +5% (default).", 0f, 1f);
            // Added to tier 1's flat health, not in place of it.
            milestoneTier3Hp = BindSynced(config, "8 - Milestones", "Fatness Tier 3 Health", 10f,
                "Flat base max health added by Fatness tier 3 (back to the flat reward). Default +10.", 0f, 500f);
            // Example: raising tier 3 to 60 with tier 1 at 5 would grant 65, and this cap holds it
            // at 50.
            milestoneTotalCap = BindSynced(config, "8 - Milestones", "Fatness Health Cap", 50f,
                "Hard cap on total base health from the Fatness axis' flat tiers (1 and 3 only - tier 2 is a regen " +
                "multiplier, uncapped separately). 50 at the defaults (5+10=15 short of it).", 0f, 1000f);

            // Meat, tier by tier.
            milestoneTier1CarryWeight = BindSynced(config, "8 - Milestones", "Meat Tier 1 Carry Weight", 10f,
                "FLAT carry weight added by Meat's 1st milestone. Default +10.", 0f, 500f);
            // Skill levels in 0..100, given at tier 2 instead of carry weight.
            milestoneTier2MeatSkill = BindSynced(config, "8 - Milestones", "Meat Tier 2 Skill Bonus", 10f,
                "Meat tier 2 ALTERNATES to a permanent, always-on Swords + Axes skill level bonus " +
                "instead of carry weight, matching Warrior's Draught's own flavour. Default +10 levels.", 0f, 100f);
            // Added to tier 1's carry weight: 10 + 20 = 30 at the defaults.
            milestoneTier3CarryWeight = BindSynced(config, "8 - Milestones", "Meat Tier 3 Carry Weight", 20f,
                "Flat carry weight added by Meat's 3rd milestone (back to the flat reward). Default +20.", 0f, 500f);
            // Example: raising tier 1 to 30 with tier 3 at 20 gives 50, of which 40 is kept.
            milestoneCarryWeightCap = BindSynced(config, "8 - Milestones", "Meat Carry Weight Cap", 40f,
                "Hard cap on total carry weight from Meat's flat tiers (1 and 3 only). Default 40, which " +
                "leaves 10 of headroom over the 30 those tiers actually grant (10+20) - raise a tier's " +
                "value without also raising this and the extra is silently clipped.", 0f, 1000f);

            // Sweet, tier by tier: flat stamina flanking a flat stamina regen alternate.
            milestoneTier1Stamina = BindSynced(config, "8 - Milestones", "Sweet Tier 1 Stamina", 5f,
                "FLAT base stamina added by Sweet's 1st milestone. Default +5.", 0f, 200f);
            // Amount above 1.0, like Fatness tier 2, not a whole multiplier.
            milestoneTier2StaminaRegen = BindSynced(config, "8 - Milestones", "Sweet Tier 2 Stamina Regen", 0.05f,
                "Sweet tier 2 ALTERNATES to a permanent, always-on stamina regen MULTIPLIER instead of " +
                "flat stamina. Added to 1.0, so 0.05 = +5% (default).", 0f, 1f);
            // Added to tier 1's stamina: 5 + 10 = 15 at the defaults.
            milestoneTier3Stamina = BindSynced(config, "8 - Milestones", "Sweet Tier 3 Stamina", 10f,
                "Flat base stamina added by Sweet's 3rd milestone (back to the flat reward). Default +10.", 0f, 200f);
            // Only the two flat stamina tiers count toward this cap; the regen tier is not
            // included.
            milestoneStaminaCap = BindSynced(config, "8 - Milestones", "Sweet Stamina Cap", 20f,
                "Hard cap on total base stamina from Sweet's flat tiers (1 and 3 only). Default 20, which " +
                "leaves 5 of headroom over the 15 those tiers actually grant (5+10).", 0f, 500f);

            // Eitr, same shape.
            milestoneTier1Eitr = BindSynced(config, "8 - Milestones", "Eitr Tier 1 Eitr", 5f,
                "FLAT max eitr added by Eitr's 1st milestone. Vanilla has no base eitr at all outside food, " +
                "so this is meaningful even at low values. Default +5.", 0f, 200f);
            // Amount above 1.0, so 0.05 means +5% eitr regen.
            milestoneTier2EitrRegen = BindSynced(config, "8 - Milestones", "Eitr Tier 2 Eitr Regen", 0.05f,
                "Eitr tier 2 ALTERNATES to a permanent, always-on eitr regen MULTIPLIER instead of flat " +
                "eitr. Added to 1.0, so 0.05 = +5% (default).", 0f, 1f);
            // Added to tier 1's eitr, for 15 at the defaults.
            milestoneTier3Eitr = BindSynced(config, "8 - Milestones", "Eitr Tier 3 Eitr", 10f,
                "Flat max eitr added by Eitr's 3rd milestone (back to the flat reward). Default +10.", 0f, 200f);
            // Caps only tiers 1 and 3, as with the Sweet stamina cap.
            milestoneEitrCap = BindSynced(config, "8 - Milestones", "Eitr Eitr Cap", 20f,
                "Hard cap on total max eitr from Eitr's flat tiers (1 and 3 only). Default 20, which leaves " +
                "5 of headroom over the 15 those tiers actually grant (5+10).", 0f, 500f);

            // Fish: permanent always-on swim speed (additive, matches Seafarer's Draught's own modifier),
            // with tier 2 alternating to less swim stamina drain.
            milestoneTier1SwimSpeed = BindSynced(config, "8 - Milestones", "Fish Tier 1 Swim Speed", 0.02f,
                "Fish's 1st milestone: permanent, always-on swim speed bonus (additive, like Seafarer's Draught's own " +
                "modifier). 0.02 = +2% (default).", 0f, 1f);
            // Fraction removed, so 0.1 leaves 90% of the drain.
            milestoneTier2FishSwimStamina = BindSynced(config, "8 - Milestones", "Fish Tier 2 Swim Stamina Reduction", 0.1f,
                "Fish tier 2 ALTERNATES to a permanent, always-on FRACTION of swim stamina drain removed instead of " +
                "more swim speed, matching Seafarer's/Fisherman's Friend's own flavour. 0.10 = 10% less drain (default).", 0f, 1f);
            // Added to tier 1's bonus: 0.02 + 0.06 = +8% swim speed once both are earned.
            milestoneTier3SwimSpeed = BindSynced(config, "8 - Milestones", "Fish Tier 3 Swim Speed", 0.06f,
                "Fish's 3rd milestone swim speed bonus (back to the flat reward, adds to tier 1's). Default +6%.", 0f, 1f);

            // Produce (fruit and vegetables): one always-on regen multiplier per tier, all
            // three tiers ON TOP of each other. The keys were once named "Vegetable ...";
            // MigrateRenamedKeys carries old values across.
            milestoneTier1Regen = BindSynced(config, "8 - Milestones", "Produce Tier 1 Regen Multiplier", 1.02f,
                "Produce (vegetables and fruit) 1st milestone: permanent, always-on MULTIPLIER on health, stamina AND eitr " +
                "regen together. 1.0 = vanilla, 1.02 = +2% (default). Each tier is its own always-on effect, and SE_Stats " +
                "adds regen bonuses above 1 rather than multiplying them, so earning tiers 1-3 at the defaults gives +12% exactly.",
                1f, 2f);
            // Range 1..2, so no Produce tier can lower regen. At the defaults the three tiers add
            // 0.02 + 0.04 + 0.06.
            milestoneTier2Regen = BindSynced(config, "8 - Milestones", "Produce Tier 2 Regen Multiplier", 1.04f,
                "Produce's 2nd milestone regen multiplier. Default 1.04 (+4%).", 1f, 2f);
            // Whole multiplier: 1.06 is +6%, not +106%.
            milestoneTier3Regen = BindSynced(config, "8 - Milestones", "Produce Tier 3 Regen Multiplier", 1.06f,
                "Produce's 3rd milestone regen multiplier. Default 1.06 (+6%).", 1f, 2f);

            // ---- Drink buffs ----
            enableDrinkBuffs = BindSynced(config, "9 - Drink Buffs", "Enable Drink Buffs", true,
                "Whatever holds your drink slot(s) grants a buff chosen by its food category, lasting exactly " +
                "as long as the drink does. With more than one Drink Slot, each different category held grants its own draught.");

            // Skill levels in 0..100, given to both skills of a buff.
            drinkBuffSkillLevels = BindSynced(config, "9 - Drink Buffs", "Skill Level Bonus", 15f,
                "FLAT temporary skill levels granted by a drink buff (each buff boosts two related skills). " +
                "0 = vanilla, 15 = +15 levels (default).", 0f, 100f);

            // Whole multiplier in 1..10, so 1.0 gives no eitr change.
            drinkBuffEitrRegen = BindSynced(config, "9 - Drink Buffs", "Arcane Eitr Regen Multiplier", 1.5f,
                "Arcane Draught (eitr drinks): MULTIPLIER on vanilla eitr regen. 1.0 = vanilla, 1.5 = +50% (default).",
                1f, 10f);

            // Same whole-multiplier convention as the Arcane value above.
            drinkBuffStaminaRegen = BindSynced(config, "9 - Drink Buffs", "Reveler Stamina Regen Multiplier", 1.5f,
                "Reveler's Draught (sweet drinks): MULTIPLIER on vanilla stamina regen. 1.0 = vanilla, 1.5 = +50% (default).",
                1f, 10f);

            // Per the description, extra drink stacks follow the same stack multipliers as food.
            // At the defaults, two stacks give 5 + 5 × 0.3 = 6.5.
            drinkBuffMaxHealth = BindSynced(config, "9 - Drink Buffs", "Max Health Per Drink", 5f,
                "FLAT bonus max health while a buffing drink is active. 0 = none, 5 = +5 (default). Follows " +
                "the same stacking diminishing returns as food, so extra stacks add less.", 0f, 200f);

            // Seconds, within 10..7200. With the default Food Duration Multiplier of 2, the
            // minimum of 600 becomes 1200 seconds, that is 20 minutes.
            drinkSlotDefaultDuration = BindSynced(config, "9 - Drink Buffs", "Default Drink Duration", 600f,
                "MINIMUM seconds a drink holds the drink slot. A health or stamina mead's own " +
                "effect is over in seconds, which would leave its draught blinking on and off, so " +
                "drinks are held for at least this long. Drinks that already last longer (the " +
                "resistance meads) keep their own timer, and food with a real burn time is " +
                "unaffected. This does NOT let you drink more often - vanilla's cooldown between " +
                "meads is untouched. 600 = 10 minutes (default). Scaled by the Food Duration " +
                "Multiplier like everything else.", 10f, 7200f);

            // ---- Drunk ----
            enableDrunk = BindSynced(config, "9 - Drink Buffs", "Enable Drunk", true,
                "Drinking several Tasty Meads at once makes you Drunk: harder hitting and harder to " +
                "stagger, but your guard suffers. See 'Drunk Stacks Required' for how many.");

            // The range reaches 20, the same top as Max Food Stacks, so a required count can match
            // any stack limit.
            drunkStacksRequired = BindSynced(config, "9 - Drink Buffs", "Drunk Stacks Required", 6,
                "How many Tasty Meads must be in your drink slot at once to get Drunk. Capped by " +
                "Max Food Stacks, so it can never ask for more meads than your stomach can hold. " +
                "6 = default, which sits deliberately ABOVE the default Max Food Stacks of 4 - the " +
                "cap pulls it back down, so Drunk means 'fill your drink slot with mead' at any " +
                "stack setting rather than a fixed count that gets easy once you raise the stack limit.",
                1, 20);

            // Fraction added, so 0.15 means damage × 1.15. The top is 2, that is +200%.
            drunkDamageBonus = BindSynced(config, "9 - Drink Buffs", "Drunk Damage Bonus", 0.15f,
                "Drunk: FRACTION added to vanilla damage on all attacks. 0.0 = vanilla, " +
                "0.15 = +15% (default).", 0f, 2f);

            // Fraction ignored, in 0..1; 1.0 removes stagger entirely.
            drunkStaggerResist = BindSynced(config, "9 - Drink Buffs", "Drunk Stagger Resistance", 0.25f,
                "Drunk: FRACTION of incoming stagger ignored. 0.0 = vanilla, 0.25 = 25% less stagger " +
                "(default), 1.0 = unstaggerable.", 0f, 1f);

            // Flat skill levels subtracted, in 0..100.
            drunkBlockingPenalty = BindSynced(config, "9 - Drink Buffs", "Drunk Blocking Penalty", 20f,
                "Drunk: FLAT blocking skill levels LOST. 0 = no penalty, 20 = -20 levels (default).",
                0f, 100f);

            // Fraction added to blocking stamina cost, so 0.5 means 1.5 times the cost.
            drunkBlockStaminaPenalty = BindSynced(config, "9 - Drink Buffs", "Drunk Block Stamina Penalty", 0.5f,
                "Drunk: FRACTION added to the stamina cost of blocking. 0.0 = vanilla, " +
                "0.5 = +50% (default).", 0f, 5f);

            // A plain Bind, so each machine keeps its own value. The switch acts on the local food
            // data file, not on a shared rule.
            rebuildFoodData = config.Bind("2 - Core", "Rebuild Food Data", false,
                "One-shot repair switch. ON = re-derive every food's category and drink flag from " +
                "scratch on the next launch, then turn itself back off. Your existing " +
                "Fatty_FoodData.json is backed up to Fatty_FoodData.json.bak first, and ANY " +
                "hand-edited categories in it are overwritten. Use this when a food is filed under " +
                "the wrong category.");

            // Also a plain Bind; verbosity is per machine and never synced.
            debugMode = config.Bind("5 - Debug", "Enable Debug Mode", false,
                "Verbose logging: what each food was categorized as, what you ate, and milestone awards. " +
                "Slot-block reasons are always logged regardless of this setting.");

            // ---- HUD panels ----
            // Local, not synced: where YOU keep the panel is cosmetic, never gameplay.
            // Position and size are updated automatically whenever you drag or resize it.
            foodBreakdownPanelX = BindLocal(config, "10 - HUD Panels", "Food Breakdown Panel X", 1f,
                "Saved screen X position (pixels from the left edge) of the Feast Ledger panel. Updated automatically when you drag it. Defaults to the top-left corner - drag it wherever you like, it remembers.");

            // No range, like X, so the saved position is kept exactly as written.
            foodBreakdownPanelY = BindLocal(config, "10 - HUD Panels", "Food Breakdown Panel Y", 2f,
                "Saved screen Y position (pixels from the top edge) of the Feast Ledger panel. Updated automatically when you drag it.");

            // Ranges keep the frame's corner ornaments from overlapping.
            foodBreakdownPanelWidth = BindLocalRanged(config, "10 - HUD Panels", "Food Breakdown Panel Width", 622f,
                "Saved width of the Feast Ledger panel. Updated automatically when you resize it. Range matches the gilt frame's own minimum/maximum - below the minimum the corner ornaments would overlap.", 340f, 900f);

            // The maximum equals the default, so the panel opens at its tallest and can only be
            // made shorter.
            foodBreakdownPanelHeight = BindLocalRanged(config, "10 - HUD Panels", "Food Breakdown Panel Height", 700f,
                "Saved height of the Feast Ledger panel. Updated automatically when you resize it.", 280f, 700f);

            // Local, not synced: the food icon's stacking indicator, a purely
            // cosmetic per-player choice. Off (default) keeps the "xN" badge;
            // on replaces it with a thin segmented bar, one segment per stacked item.
            useSegmentedStackBar = BindLocal(config, "10 - HUD Panels", "Use Segmented Stack Bar", false,
                "How a stacked food slot shows its individual items. ON = a thin segmented bar " +
                "under the icon, one segment per stacked item, dimming as each expires. OFF = a " +
                "simple 'xN' count badge instead (default). Only one shows at a time.");

            // Keyboard equivalent of the on-screen toggle button. Default F8.
            breakdownToggleKey = config.Bind("10 - HUD Panels", "Breakdown Panel Hotkey", new KeyboardShortcut(KeyCode.F8),
                "Opens/closes the Feast Ledger panel from the keyboard, alongside its own on-screen toggle button. Default F8.");

            // Local, not synced: a per-player reading preference, not a server rule.
            feastLedgerFontSizeDelta = config.Bind("10 - HUD Panels", "Feast Ledger Font Size Delta", 2,
                new ConfigDescription(
                    "FLAT points added to every Feast Ledger text size. 0 = the theme's own base sizes, 2 = +2pt (default, easier to read), negative = smaller. Takes effect on the next panel open (styles are built once).",
                    new AcceptableValueRange<int>(-6, 12)));

            // ---- Server export ----
            enableFeastExport = BindSynced(config, "11 - Feast Export", "Enable Feast Export", false,
                "OFF by default. ON = the SERVER collects every player's lifetime food "
                + "counts and writes them to BepInEx\\config\\Fatty\\FendezaBOT_feasts.json, "
                + "for a Discord bot or web dashboard to read. Existing history is "
                + "included the first time a player syncs, so nobody starts from zero. "
                + "OFF = nothing is collected, nothing is sent and no file is created. "
                + "Only the SERVER's copy of this setting does anything.");

            // Seconds, range-checked at bind time like the other int settings.
            feastExportIntervalSeconds = BindSynced(config, "11 - Feast Export", "Feast Export Interval Seconds", 60,
                "How often the server rewrites the export file, in seconds. 60 = default. "
                + "Only matters when Enable Feast Export is on.", 10, 3600);

            // Seconds in 30..3600, so requests are never more often than every 30 seconds.
            feastSyncIntervalSeconds = BindSynced(config, "11 - Feast Export", "Feast Sync Interval Seconds", 300,
                "How often the server asks each connected player for a fresh copy of their food counts, "
                + "in seconds. 300 = default (five minutes); this is a leaderboard, not telemetry, so there is no "
                + "reason to ask often. A player who has just joined is always asked straight away regardless of this.", 30, 3600);

            // ---- Effects (local) ----
            drunkMotionBlur = BindLocal(config, "12 - Effects", "Drunk Motion Blur", true,
                "ON = while you are Drunk the screen smears with heavy motion blur and ghost " +
                "trails, fading in as you get drunk and out as you sober up. Works even with " +
                "Motion Blur off in Valheim's graphics settings, and puts your own setting " +
                "back afterwards. OFF = Drunk changes nothing on screen.");

            // Clamped to 0..1 at bind time, so a hand-edited 1.5 in the file loads as 1.0.
            drunkBlurStrength = BindLocalRanged(config, "12 - Effects", "Drunk Blur Strength", 0.6f,
                "How heavy the drunk blur is. 0.0 = barely there, 0.6 = default, 1.0 = the " +
                "room will not stop moving. Takes effect live.", 0f, 1f);

            // Must stay after the Produce regen entries are bound. Called earlier, its targets
            // would still be null and each TryMigrateKey would return false without doing
            // anything.
            MigrateRenamedKeys(config);
        }

        // Binds an entry AND registers it with configSync, which is what makes it synced.
        // Every synced entry should go through here rather than calling config.Bind and
        // configSync.AddConfigEntry separately - the two steps are easy to get
        // half-wrong as the file grows, and a half-done one fails silently.
        private static ConfigEntry<T> BindSynced<T>(
            ConfigFile config, string section, string key, T defaultValue, string description)
        {
            // Loads the stored value for this key, or writes defaultValue into the file when the
            // key is absent.
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, description);
            // Registered after binding, so ServerSync receives the entry already holding its
            // loaded value. While the lock is on, a value from the server then replaces it.
            configSync.AddConfigEntry(entry);
            // Returns the same entry object that was registered, so the field and ServerSync share
            // one instance.
            return entry;
        }

        // Binds a LOCAL entry, deliberately not registered with configSync. Use this for
        // cosmetic / per-player settings - panel geometry, display toggles - so it is
        // clear that leaving them unsynced is intended.
        private static ConfigEntry<float> BindLocal(
            ConfigFile config, string section, string key, float defaultValue, string description)
        {
            // No range and no registration: the value stays on this machine exactly as loaded.
            return config.Bind(section, key, defaultValue, description);
        }

        /// <summary>
        /// Bool counterpart of the float overload above; the two exist only so that both literal
        /// types resolve to a local bind.
        /// </summary>
        private static ConfigEntry<bool> BindLocal(
            ConfigFile config, string section, string key, bool defaultValue, string description)
        {
            // Same body as the float version; the overload exists for the parameter type alone.
            return config.Bind(section, key, defaultValue, description);
        }

        /// <summary>
        /// Local binding with a clamp, for cosmetic values whose limits matter, such as the panel
        /// size and blur strength.
        /// </summary>
        private static ConfigEntry<float> BindLocalRanged(
            ConfigFile config, string section, string key, float defaultValue, string description, float min, float max)
        {
            // The AcceptableValueRange makes BepInEx clamp the value. For example, a width of 300
            // in the file becomes 340.
            return config.Bind(section, key, defaultValue,
                new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
        }

        // Two specialisations of the one ranged-entry shape BindSynced needs (float for
        // multipliers and amounts, int for counts and intervals) - the only difference is
        // the AcceptableValueRange's type parameter.
        private static ConfigEntry<float> BindSynced(
            ConfigFile config, string section, string key, float defaultValue, string description, float min, float max)
        {
            // Wraps the bounds in a float range and passes them to the shared body, which also
            // registers the entry.
            return BindRanged(config, section, key, defaultValue, description, new AcceptableValueRange<float>(min, max));
        }

        /// <summary>
        /// Int counterpart; int literals for the default and bounds choose this overload.
        /// </summary>
        private static ConfigEntry<int> BindSynced(
            ConfigFile config, string section, string key, int defaultValue, string description, int min, int max)
        {
            // Same path as the float version, with an int range.
            return BindRanged(config, section, key, defaultValue, description, new AcceptableValueRange<int>(min, max));
        }

        /// <summary>
        /// Takes the range as AcceptableValueBase, so both overloads share one Bind plus
        /// AddConfigEntry and no ranged synced entry can be left unregistered.
        /// </summary>
        private static ConfigEntry<T> BindRanged<T>(
            ConfigFile config, string section, string key, T defaultValue, string description,
            AcceptableValueBase range)
        {
            // The ConfigDescription carries the range, so BepInEx clamps the value on load and on
            // every later set.
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue,
                new ConfigDescription(description, range));
            // The same registration step as BindSynced<T>.
            configSync.AddConfigEntry(entry);
            // The caller stores this in its static field, so the field and configSync hold one
            // shared entry.
            return entry;
        }

        // Carries the Produce milestone tiers' regen values over from the old "Vegetable *
        // Regen Multiplier" key names, so an upgraded config keeps its values instead of
        // falling back to the defaults. Saves the file once if anything was migrated.
        private static void MigrateRenamedKeys(ConfigFile config)
        {
            // Stays false unless at least one old key was found and handled.
            bool changed = false;
            // The |= operator always evaluates its right side, so all three migrations run even
            // after the first returns true.
            changed |= TryMigrateKey(config, "8 - Milestones", "Vegetable Tier 1 Regen Multiplier", milestoneTier1Regen);
            // Tier 2's old key, handled separately from tier 1's.
            changed |= TryMigrateKey(config, "8 - Milestones", "Vegetable Tier 2 Regen Multiplier", milestoneTier2Regen);
            // Tier 3's old key, the last of the three.
            changed |= TryMigrateKey(config, "8 - Milestones", "Vegetable Tier 3 Regen Multiplier", milestoneTier3Regen);

            // Only saves when something changed, so a config that needs no migration is never
            // rewritten here.
            if (changed)
            {
                // One save for all three migrations. The old keys were removed from the orphaned
                // entries, so they are no longer written back to the file.
                config.Save();
            }
        }

        // Reads the old key's stored value from BepInEx's orphaned entries and moves it
        // into target. target is left untouched if nothing matching the old key name is
        // found (a fresh start, or already migrated once).
        private static bool TryMigrateKey(ConfigFile config, string section, string oldKey, ConfigEntry<float> target)
        {
            // Guards against a target that has not been bound yet, for example if this is called
            // before Init assigns it.
            if (config == null || target == null)
            {
                // False means there is nothing to save for this key.
                return false;
            }

            // The reflection, cast and dictionary steps can throw; any failure is caught below and
            // leaves target as loaded.
            try
            {
                // OrphanedEntries holds the keys read from the file that no Bind has claimed,
                // which is where the old names end up. Both public and non-public flags are passed
                // so the lookup finds the property either way.
                PropertyInfo prop = typeof(ConfigFile).GetProperty(
                    "OrphanedEntries", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // No such property means there is no orphan store to search.
                if (prop == null)
                {
                    // target keeps the value it loaded.
                    return false;
                }

                // The cast to the non-generic IDictionary avoids naming the dictionary's generic
                // type. The as cast yields null if the value has another type, and that case is
                // handled next.
                IDictionary dict = prop.GetValue(config, null) as IDictionary;
                // Empty means nothing in the file is unclaimed, as with a fresh config or one
                // already migrated.
                if (dict == null || dict.Count == 0)
                {
                    // Nothing to migrate and nothing to save.
                    return false;
                }

                // ConfigDefinition compares by section and key, so a new instance matches the
                // stored one.
                ConfigDefinition oldDef = new ConfigDefinition(section, oldKey);
                // The old name may be absent while other orphans exist; that is the normal case
                // once migration has happened.
                if (!dict.Contains(oldDef))
                {
                    // target keeps its loaded value.
                    return false;
                }

                // Orphaned values are kept as the raw text from the file, hence the string cast
                // and the parse below.
                string storedValue = dict[oldDef] as string;
                // Removed before parsing, so even an unreadable old value is left out of the file
                // on the next save.
                dict.Remove(oldDef);

                // Parsed with the invariant culture, so "1.03" reads the same on a machine whose
                // locale uses a decimal comma.
                if (!float.TryParse(storedValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float oldValue))
                {
                    // Logs that the old value could not be read; target keeps its default.
                    FattyPlugin.Instance.Log.LogWarning(
                        $"Fatty: could not read the old '{oldKey}' setting (value was '{storedValue}'); '{target.Definition.Key}' keeps its default.");
                    // Returns true even though target is unchanged: the orphan was removed, and
                    // true makes MigrateRenamedKeys save so the removal is kept.
                    return true;
                }

                // Clamp to the new entry's own acceptable range.
                AcceptableValueRange<float> rangeInfo = target.Description?.AcceptableValues
                    as AcceptableValueRange<float>;
                // Null when the entry was bound without a float range; the value is then used
                // unclamped.
                if (rangeInfo != null)
                {
                    // Example: an old value of 2.5 becomes 2.0 under Produce's 1..2 range.
                    oldValue = Mathf.Clamp(oldValue, rangeInfo.MinValue, rangeInfo.MaxValue);
                }

                // An equal value needs no assignment. This still returns true so the file is saved
                // without the old key.
                if (Mathf.Approximately(oldValue, target.Value))
                {
                    // True triggers the save that drops the old key.
                    return true;
                }

                // Setting Value stores the migrated number in the entry, and BepInEx raises
                // SettingChanged for it.
                target.Value = oldValue;
                // Logs which old key's value was copied and into which new key.
                FattyPlugin.Instance.Log.LogInfo(
                    $"Fatty: carried your '{oldKey}' setting ({oldValue}) across to '{target.Definition.Key}' after the 1.1.9 rename.");
                // True makes MigrateRenamedKeys save the new value.
                return true;
            }
            catch (Exception e)
            {
                // Any reflection, cast or dictionary failure ends up here; target keeps its loaded
                // value.
                FattyPlugin.Instance.Log.LogWarning(
                    $"Fatty: could not migrate the renamed setting '{oldKey}' ({e.Message}). '{target.Definition.Key}' keeps its default.");
                // False, so this key alone does not cause a save.
                return false;
            }
        }
    }
}
