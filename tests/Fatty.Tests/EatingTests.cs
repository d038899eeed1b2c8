/*
 * Drives the host with typed eat, wait and stats commands and checks its printed replies, food
 * entries and stat lines against the stomach's rules: stack and slot limits, one entry per portion
 * with its burn time, max stats built from stacked copies with and without decay, regen per tick
 * and per pool, the pukeberry purge and the duration add-on taking over. Each test opens its own
 * HostRun in a using block, and any Set call comes before the Run it must affect. Checks that span
 * two lines strip carriage returns first, so they hold on either line ending.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Fatty.Tests
{
    // Eating, stacking and the stomach's stats, typed into the host.
    public class EatingTests
    {
        /// <summary>
        /// Picks one prefab's food entries from a stats dump; the trailing space stops a name from
        /// also matching a longer prefab name that begins with it.
        /// </summary>
        private static string[] Foods(string output, string name) => HostRun.Lines(output, "food " + name + " ");

        [Fact]
        public void StomachRulesCapStacksFoodSlotsAndTheDrinkSlot()
        {
            using var run = new HostRun();
            // Five meat portions against the default stack limit of four, four distinct foods to
            // fill the food slots so the fish is refused, a second carrot, then two drinks.
            string output = run.Run("eat CookedMeat 5", "eat Carrot", "eat Honey", "eat MushroomMagecap", "eat FishCooked",
                "eat Carrot", "eat MeadTasty", "eat VC_ShroomBeer", "stats");
            Assert.Equal(4, HostRun.Lines(output, "eat CookedMeat: eaten").Length);
            Assert.Contains("eat CookedMeat: refused\nmessage Center: You cannot eat any more of this right now!", output.Replace("\r", ""));
            Assert.Contains("eat FishCooked: refused\nmessage Center: Food slots are full!", output.Replace("\r", ""));
            // Another portion of a dish already eaten passes with every food slot taken, and a drink
            // takes the drink slot, not a food slot; a second drink finds the drink slot full.
            Assert.Equal(2, HostRun.Lines(output, "eat Carrot: eaten").Length);
            Assert.Contains("eat MeadTasty: eaten", output);
            Assert.Contains("eat VC_ShroomBeer: refused\nmessage Center: Drink slot is full!", output.Replace("\r", ""));
            Assert.Equal(4, Foods(output, "CookedMeat").Length);
            Assert.Equal(2, Foods(output, "Carrot").Length);
            Assert.Single(Foods(output, "MeadTasty"));
            Assert.Empty(Foods(output, "FishCooked"));
            Assert.Empty(Foods(output, "VC_ShroomBeer"));
            // Nine entries in all: 4 meat, 2 carrots, honey, magecap and the tasty mead.
            Assert.Equal(9, HostRun.Lines(output, "food ").Length);

            // The limits come from the settings; with no drink slots a drink takes a food slot.
            using var other = new HostRun();
            other.Set("2 - Core", "Max Food Stacks", "2").Set("2 - Core", "Food Slots", "3").Set("2 - Core", "Drink Slots", "0");
            // With stacks of 2 and 3 food slots: the third meat is refused, the carrot takes slot
            // 2, the beer takes slot 3 for want of a drink slot, and the honey finds none left.
            output = other.Run("eat CookedMeat 3", "eat Carrot", "eat VC_ShroomBeer", "eat Honey", "stats");
            Assert.Contains("eat CookedMeat: refused\nmessage Center: You cannot eat any more of this right now!", output.Replace("\r", ""));
            Assert.Contains("eat VC_ShroomBeer: eaten", output);
            Assert.Contains("eat Honey: refused\nmessage Center: Food slots are full!", output.Replace("\r", ""));
            // 2 meat + carrot + beer = 4 entries.
            Assert.Equal(4, HostRun.Lines(output, "food ").Length);
        }

        [Fact]
        public void EachPortionIsItsOwnEntryTimedAndAnnounced()
        {
            using var run = new HostRun();
            string output = run.Run("eat CookedMeat 2", "eat MeadStaminaMinor", "stats");
            // Counting by Split gives one announcement per portion, so two meats print it twice.
            Assert.Equal(2, output.Split("message Center:  +30 Health  +10 Stamina").Length - 1);
            // Burn time 1200 s × Food Duration Multiplier 2; the mead's 120 s effect is raised to
            // the Default Drink Duration of 600 s before the multiplier.
            Assert.Equal(new[] { "food CookedMeat time 2400 hp 30 stamina 10 eitr 0", "food CookedMeat time 2400 hp 30 stamina 10 eitr 0" },
                Foods(output, "CookedMeat"));
            // 600 s × 2 = 1200 s.
            Assert.Equal("food MeadStaminaMinor time 1200 hp 0 stamina 0 eitr 0", Foods(output, "MeadStaminaMinor").Single());
        }

        [Fact]
        public void TastyMeadStacksInTheDrinkSlotUpToTheStackLimit()
        {
            using var run = new HostRun();
            // Five meads meet the stack limit of four in the drink slot; the stamina mead then
            // arrives with that slot already full.
            string output = run.Run("eat MeadTasty 5", "eat MeadStaminaMinor", "stats");
            // The game would refuse a second mead while its effect runs; the stomach rules let four in.
            Assert.Equal(4, HostRun.Lines(output, "eat MeadTasty: eaten").Length);
            Assert.Contains("eat MeadTasty: refused", output);
            Assert.Equal(4, Foods(output, "MeadTasty").Length);
            // A stat-only drink is used up even with the drink slot full, and gets no entry.
            Assert.Contains("eat MeadStaminaMinor: eaten", output);
            Assert.Empty(Foods(output, "MeadStaminaMinor"));
            Assert.Contains("effect Potion_stamina_minor", output);
        }

        [Fact]
        public void MaxStatsAddEachCopyAtItsStackMultiplierWithAndWithoutDecay()
        {
            using var run = new HostRun { Options = "--dt 1" };
            string output = run.Run("eat CookedMeat 4", "eat MushroomMagecap 2", "stats", "wait 1200", "stats");
            // 25 + 30 × (1 + 0.3 + 0.2 + 0.1) + 25 × 1.3; stamina 75 + 10 × 1.6 + 25 × 1.3.
            string[] health = HostRun.Lines(output, "health ");
            // Current health is still the base 25 right after eating; only the maximum grows.
            Assert.Equal("health 25/105.5 stamina 123.5 eitr 32.5", health[0]);
            // A second run turns decay on by setting No Food Decay to false, so here decay is off
            // and the maxima are unchanged after 1200 s; EndsWith skips current health, which
            // regen has moved.
            Assert.EndsWith("/105.5 stamina 123.5 eitr 32.5", health[1]);

            using var decaying = new HostRun { Options = "--dt 1" };
            decaying.Set("2 - Core", "No Food Decay", "false").Set("3 - Stacking", "Stack 2 Multiplier", "0.5");
            output = decaying.Run("eat CookedMeat 2", "stats", "wait 1200", "stats");
            health = HostRun.Lines(output, "health ");
            // Stack 2 at 0.5 before any decay: health 25 + 30 + 30 × 0.5 = 70, stamina 75 + 10 +
            // 10 × 0.5 = 90.
            Assert.Equal("health 25/70 stamina 90 eitr 0", health[0]);
            // The newest copy is half gone: 30 × 0.5 × 0.5^0.3 = 12.18 on top of the first copy's 30.
            Assert.EndsWith("/67.18 stamina 89.06 eitr 0", health[1]);
        }

        [Fact]
        public void EveryCopyHealsOnTheRegenTickAndOnlyTheNewestCopyDecays()
        {
            using var run = new HostRun();
            string output = run.Run("eat CookedMeat 4", "eat Honey", "wait 10", "stats", "wait 10", "stats");
            // Per tick: 2 × (1 + 0.3 + 0.2 + 0.1) + 1 = 4.2.
            string[] health = HostRun.Lines(output, "health ");
            // Health starts at the base 25, so each 10 s wait adds one tick of 4.2: 29.2, then
            // 33.4.
            Assert.StartsWith("health 29.2/", health[0]);
            Assert.StartsWith("health 33.4/", health[1]);
            string[] meat = Foods(output, "CookedMeat");
            // Field 3 is the remaining time; the first four entries are from the first stats dump,
            // the next four from the second, and only the fourth, newest copy loses 10 s per wait.
            Assert.Equal(new[] { "2400", "2400", "2400", "2390", "2400", "2400", "2400", "2380" },
                meat.Select(l => l.Split(' ')[3]).ToArray());
            // Honey has a single copy, so it is the newest of its stack and loses 10 s per wait.
            Assert.Equal(new[] { "1790", "1780" }, Foods(output, "Honey").Select(l => l.Split(' ')[3]).ToArray());
        }

        [Fact]
        public void StaminaAndEitrRegenScaleWithThePool()
        {
            using var run = new HostRun();
            // Stamina 195.5 against 155 from the first copies, eitr 32.5 against 25.
            string output = run.Run("eat Turnip 4", "eat MushroomMagecap 2", "stats");
            // Stamina 6 × 195.5 / 155 = 7.568; eitr 2 × 32.5 / 25 = 2.6.
            Assert.Contains("regen stamina 7.568 eitr 2.6 ", output);

            // The same run is reused; the scale is now capped at 1.1, giving 6 × 1.1 = 6.6 and 2 ×
            // 1.1 = 2.2.
            run.Set("6 - Regen", "Max Regen Scale", "1.1");
            output = run.Run("eat Turnip 4", "eat MushroomMagecap 2", "stats");
            Assert.Contains("regen stamina 6.6 eitr 2.2 ", output);

            // Scaling off leaves the base regen of 6 and 2.
            run.Set("6 - Regen", "Scale Regen With Pool", "false");
            output = run.Run("eat Turnip 4", "eat MushroomMagecap 2", "stats");
            Assert.Contains("regen stamina 6 eitr 2 ", output);
        }

        [Fact]
        public void PukeberriesEmptyTheWholeStomachAtOnce()
        {
            using var run = new HostRun();
            string output = run.Run("eat CookedMeat 2", "eat Honey", "eat MushroomMagecap", "eat Pukeberries", "stats");
            Assert.Contains("eat Pukeberries: eaten", output);
            Assert.Empty(HostRun.Lines(output, "food "));
            // With the stomach emptied every stat is back at its base value: 25 health, 75
            // stamina, 0 eitr.
            Assert.Contains("health 25/25 stamina 75 eitr 0", output);
            Assert.Contains("regen stamina 6 eitr 2 ", output);
        }

        [Fact]
        public void TheDurationMultiplierAddOnReplacesTheOwnMultiplierAndBenefits()
        {
            using var run = new HostRun { Options = "--plugins durations" };
            Directory.CreateDirectory(run.ConfigDir);
            string cfg = Path.Combine(run.ConfigDir, "examplemodder.FoodDurationMultiplier.cfg");
            // The add-on's config is written before the Run, so the host reads these values at
            // start.
            File.WriteAllText(cfg, "[General]\nDuration Multiplier = 3\n[Benefits]\nHealth Benefits = 50\n"
                + "Stamina Benefits = 200\nEitr Benefits = 10\nEnable Degrade = 0\n");
            string output = run.Run("eat CookedMeat 2", "eat MushroomMagecap", "stats");
            Assert.Contains("Found examplemodder.FoodDurationMultiplier, deferring food duration to it.", output);
            // 1200 s × 3 = 3600 s: the add-on's multiplier stands in for the own multiplier of 2.
            Assert.Equal(2, HostRun.Lines(output, "food CookedMeat time 3600 ").Length);
            // Health 25 + 50 % of 64, stamina 75 + 200 % of 38, eitr 10 % of 25.
            Assert.Contains("health 25/57 stamina 151 eitr 2.5", output);

            // In its degrade mode the percentages are not used.
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("Enable Degrade = 0", "Enable Degrade = 1"));
            output = run.Run("eat CookedMeat 2", "eat MushroomMagecap", "stats");
            // Degrade mode gives the full food values: 25 + 64 = 89, 75 + 38 = 113, 0 + 25 = 25.
            Assert.Contains("health 25/89 stamina 113 eitr 25", output);
        }
    }
}
