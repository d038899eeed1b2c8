using System.Globalization;
using System.Linq;
using Xunit;

namespace Fatty.Tests
{
    // Synergies, drink draughts, Drunk, the effect ceiling, the drunk blur and the status
    // icons, driven through the host. Short durations come from Food Duration Multiplier 0.1.
    public class SynergyTests
    {
        private static readonly string[] Nine =
        {
            "BalancedDiet", "SugarRush", "Fisherman", "Lumberjack", "ArcaneDraught", "WarriorsDraught",
            "RevelersDraught", "SeafarersDraught", "Drunk",
        };

        // The output of each `stats`, in order.
        private static string[] Stats(string output) => output.Split("\nhealth ").Skip(1).ToArray();

        // Seconds left of an effect in one stats output; null while it is not active.
        private static float? Left(string stats, string effect)
        {
            string line = HostRun.Lines(stats, $"effect SE_Fatty_{effect} ").FirstOrDefault();
            return line == null ? null : float.Parse(line.Split(' ')[2].TrimEnd('s'), CultureInfo.InvariantCulture);
        }

        private static void Near(float expected, float? actual) => Assert.InRange(actual ?? -99f, expected - 1f, expected + 1f);

        private static float[] Blur(string line) =>
            new[] { 3, 5, 7 }.Select(i => float.Parse(line.Split(' ')[i], CultureInfo.InvariantCulture)).ToArray();

        private static HostRun Short() => new HostRun().Set("7 - Duration", "Food Duration Multiplier", "0.1");

        [Fact]
        public void AllNineEffectsAreRegisteredWithTheCurrentSettingsAndAnIcon()
        {
            using var run = new HostRun();
            run.Set("2 - Core", "Drink Slots", "4")
               .Set("4 - Synergies", "Balanced Diet Regen Multiplier", "3").Set("4 - Synergies", "Sugar Rush Speed Multiplier", "1.5")
               .Set("4 - Synergies", "Fisherman Swim Stamina Reduction", "0.5").Set("4 - Synergies", "Lumberjack Carry Weight Bonus", "100")
               .Set("4 - Synergies", "Lumberjack Woodcutting Damage", "0.25").Set("9 - Drink Buffs", "Skill Level Bonus", "12")
               .Set("9 - Drink Buffs", "Arcane Eitr Regen Multiplier", "2").Set("9 - Drink Buffs", "Reveler Stamina Regen Multiplier", "1.25")
               .Set("9 - Drink Buffs", "Drunk Damage Bonus", "0.3").Set("9 - Drink Buffs", "Drunk Stagger Resistance", "0.4")
               .Set("9 - Drink Buffs", "Drunk Blocking Penalty", "10").Set("9 - Drink Buffs", "Drunk Block Stamina Penalty", "0.75");
            string output = run.Run("eat CookedMeat 3", "eat Carrot", "eat FishCooked 2", "eat MeadTasty 4", "eat MeadEitrMinor",
                "eat MeadHealthMinor", "eat MeadSwimmer", "wait 1", "stats", "hud");

            Assert.Equal(new[]
            {
                "values SE_Fatty_BalancedDiet health-regen x3 stamina-regen x3",
                "values SE_Fatty_SugarRush speed +0.5",
                "values SE_Fatty_Fisherman swim-speed +0.1 swim-stamina -0.5",
                "values SE_Fatty_Lumberjack damage-WoodCutting x1.25 carry +100",
                "values SE_Fatty_ArcaneDraught eitr-regen x2 ElementalMagic +12 BloodMagic +12",
                "values SE_Fatty_WarriorsDraught Swords +12 Axes +12",
                "values SE_Fatty_RevelersDraught stamina-regen x1.25 Run +12 Jump +12",
                "values SE_Fatty_SeafarersDraught Swim +12 Fishing +12 swim-speed +0.1",
                "values SE_Fatty_Drunk Blocking -10 damage-All x1.3 stagger -0.4 block-stamina +0.75",
            }.OrderBy(l => l), HostRun.Lines(output, "values SE_Fatty_").OrderBy(l => l));
            Assert.Contains("effective carry 400", output);
            Assert.Contains("health x3", output);
            // Each is drawn by SynergyIcons (no embedded picture): nine Fatty icons among 13 status icons.
            string[] icons = HostRun.Lines(output, "status ");
            Assert.Equal(13, icons.Length);
            Assert.Equal(9, icons.Count(l => l.EndsWith(" icon Fatty_SynergyIcon 64x64")));
        }

        [Fact]
        public void SynergiesFollowTheirRecipesAndTheQualifyingFoods()
        {
            using var run = Short();
            run.Set("9 - Drink Buffs", "Default Drink Duration", "1000"); // the eitr mead lasts 100 s
            string[] first = { "eat CookedMeat 2", "eat Carrot", "eat FishCooked", "eat Raspberry 2", "eat MeadEitrMinor", "stats" };
            string[] s = Stats(run.Run(first.Concat(new[]
                { "eat CookedMeat", "eat FishCooked", "eat Raspberry", "wait 1", "stats", "wait 60", "stats", "wait 40", "stats" }).ToArray()));

            // Two Meat, one Fish, two Sweet: only Balanced Diet.
            Near(120, Left(s[0], "BalancedDiet"));
            Assert.Null(Left(s[0], "SugarRush"));
            Assert.Null(Left(s[0], "Fisherman"));
            Assert.Null(Left(s[0], "Lumberjack"));
            // Each lasts as long as its qualifying foods: the shortest of what the recipe needs.
            Near(119, Left(s[1], "BalancedDiet"));
            Near(59, Left(s[1], "SugarRush"));    // the third raspberry
            Near(119, Left(s[1], "Fisherman"));   // the second fish
            Near(99, Left(s[1], "Lumberjack"));   // the drink
            // The third raspberry is gone, then the drink.
            Assert.Null(Left(s[2], "SugarRush"));
            Near(39, Left(s[2], "Lumberjack"));
            Assert.Null(Left(s[3], "Lumberjack"));
            Assert.NotNull(Left(s[3], "BalancedDiet"));

            run.Set("4 - Synergies", "Enable Synergies", "false");
            string off = run.Run(first);
            Assert.DoesNotContain(Nine.Take(4), n => off.Contains("effect SE_Fatty_" + n));
            Assert.Contains("effect SE_Fatty_ArcaneDraught", off);
        }

        [Fact]
        public void DrinksGrantTheirCategoryDraughtAndMaxHealth()
        {
            using var run = Short();
            // Drinks in food slots, so five drink kinds fit; Tasty Mead and Swimmer's tea last 60 s, the rest 10-12 s.
            run.Set("2 - Core", "Drink Slots", "0").Set("2 - Core", "Food Slots", "8")
               .Set("9 - Drink Buffs", "Default Drink Duration", "100").Set("9 - Drink Buffs", "Max Health Per Drink", "10");
            string[] s = Stats(run.Run("eat CookedMeat", "eat Raspberry", "eat MeadHealthMinor", "eat MeadEitrMinor", "eat MeadSwimmer",
                "eat MeadStaminaMinor", "eat MeadTasty 2", "wait 1", "stats", "wait 12", "stats"));

            Near(9, Left(s[0], "WarriorsDraught"));
            Near(11, Left(s[0], "ArcaneDraught"));
            Near(59, Left(s[0], "SeafarersDraught"));
            Near(60, Left(s[0], "RevelersDraught")); // the longer of the two sweet drinks
            // 25 base + 37 food + 10 per drink, the second mead stack at 0.3.
            Assert.StartsWith("25/115 ", s[0]);
            // The short drinks ran out; the meat food grants no draught, the mead keeps Reveler's.
            Assert.Null(Left(s[1], "WarriorsDraught"));
            Assert.Null(Left(s[1], "ArcaneDraught"));
            Near(60, Left(s[1], "RevelersDraught")); // the first mead stack waits while the second burns
            Assert.EndsWith("/85", s[1].Split(' ')[0]);
        }

        [Fact]
        public void DrunkNeedsTheClampedMeadCountAndLastsWhileItHolds()
        {
            using var run = Short();
            // Drunk Stacks Required 6 is clamped to Max Food Stacks 4.
            string[] s = Stats(run.Run("eat MeadTasty 3", "stats", "eat MeadTasty", "wait 1", "stats", "wait 60", "stats"));
            Assert.Null(Left(s[0], "Drunk"));
            Near(59, Left(s[1], "Drunk"));
            Assert.Contains("values SE_Fatty_Drunk Blocking -20 damage-All x1.15 stagger -0.25 block-stamina +0.5", s[1]);
            Assert.Null(Left(s[2], "Drunk"));
            Assert.Equal(3, HostRun.Lines(s[2], "food MeadTasty").Length);

            run.Set("2 - Core", "Max Food Stacks", "8");
            s = Stats(run.Run("eat MeadTasty 5", "stats", "eat MeadTasty", "stats"));
            Assert.Null(Left(s[0], "Drunk"));
            Assert.NotNull(Left(s[1], "Drunk"));
        }

        [Fact]
        public void TheCeilingEndsAnActivationUntilTheRecipeIsMetAgain()
        {
            using var run = Short();
            run.Set("4 - Synergies", "Max Effect Duration", "0.05").Set("9 - Drink Buffs", "Drunk Stacks Required", "2");
            string[] s = Stats(run.Run("eat MeadTasty 2", "stats", "wait 2", "stats", "wait 2", "stats", "wait 57", "stats",
                "eat MeadTasty", "wait 0.1", "stats"));
            // Capped from the start (the mead lasts 60 s); the 1 s past the ceiling is never reached.
            Near(4, Left(s[0], "Drunk"));
            Near(2, Left(s[1], "Drunk"));
            Near(2, Left(s[1], "RevelersDraught"));
            // 3 s reached: both end though both recipes still hold.
            Assert.Null(Left(s[2], "Drunk"));
            Assert.Null(Left(s[2], "RevelersDraught"));
            Assert.Equal(2, HostRun.Lines(s[2], "food MeadTasty").Length);
            // One mead ran out (Drunk's recipe stopped); a new one meets it again. Reveler's never stopped.
            Assert.Null(Left(s[3], "Drunk"));
            Assert.NotNull(Left(s[4], "Drunk"));
            Assert.Null(Left(s[4], "RevelersDraught"));

            run.Set("4 - Synergies", "Max Effect Duration", "0"); // no ceiling
            Near(56, Left(Stats(run.Run("eat MeadTasty 2", "wait 4", "stats"))[0], "Drunk"));
        }

        [Fact]
        public void DrunkBlurFadesInAndOutAndIsRestored()
        {
            using var run = new HostRun();
            run.Set("4 - Synergies", "Max Effect Duration", "0.1").Set("12 - Effects", "Drunk Blur Strength", "0.5");
            string clean = "blur on shutter 270 blending 0 samples 10";
            string[] blur = HostRun.Lines(run.Run("stats", "eat MeadTasty 4", "wait 1.5", "stats", "wait 3", "stats",
                "wait 4", "stats", "wait 3", "stats"), "blur ");
            Assert.Equal(clean, blur[0]);
            float[] half = Blur(blur[1]); // half-way: smoothstep 0.5
            Assert.Equal(275f, half[0], 0.1f);
            Assert.Equal(0.2825f, half[1], 0.002f);
            Assert.Equal(16f, half[2]);
            Assert.Equal("blur on shutter 280 blending 0.565 samples 16", blur[2]);
            // Drunk ended at 6 s; 2.5 s into the 5 s fade-out.
            Assert.InRange(Blur(blur[3])[0], 274f, 277f);
            Assert.Equal(new[] { clean, clean }, blur.Skip(4));

            run.Set("4 - Synergies", "Max Effect Duration", "0");
            blur = HostRun.Lines(run.Run("eat MeadTasty 4", "wait 3", "stats"), "blur ");
            Assert.Equal(new[] { "blur on shutter 280 blending 0.565 samples 16", clean }, blur); // OnDestroy restores

            run.Set("12 - Effects", "Drunk Motion Blur", "false");
            string off = run.Run("eat MeadTasty 4", "wait 3", "stats");
            Assert.Contains("effect SE_Fatty_Drunk", off);
            Assert.Equal(new[] { clean, clean }, HostRun.Lines(off, "blur "));
        }

        [Fact]
        public void FattyStatusIconsHideTheirTimerOthersKeepIt()
        {
            using var run = new HostRun();
            string hud = run.Run("eat MeadTasty 4", "eat CookedMeat", "eat Carrot", "wait 1", "hud");
            string[] icons = HostRun.Lines(hud, "status ");
            Assert.Equal(new[]
            {
                "status Tasty mead timebar on cooldown on 10m icon -",
                "status Reveler's Draught timebar off cooldown off icon Fatty_SynergyIcon 64x64",
                "status Sugar Rush timebar off cooldown off icon Fatty_SynergyIcon 64x64",
                "status Drunk timebar off cooldown off icon Fatty_SynergyIcon 64x64",
                "status Balanced Diet timebar off cooldown off icon Fatty_SynergyIcon 64x64",
            }, icons);
        }
    }
}
