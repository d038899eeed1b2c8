using System.IO;
using System.Linq;
using Xunit;

namespace Fatty.Tests
{
    // The lifetime feast log, the category/Fatness milestones, the milestone perks and the
    // count rebuild, all driven through the host (a second Run is a new spawn of the same player).
    public class ProgressionTests
    {
        private const string Fat = "message Center: You're getting fat! ";

        private static void Profile(HostRun run, string player, string json)
        {
            string dir = Path.Combine(run.Data, "characters");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, player + ".json"), json);
        }

        private static string Data(string output, string key) =>
            HostRun.Lines(output, $"data {key} = ").LastOrDefault();

        private static string[] Perks(string output, int stats) =>
            output.Split("\nhealth ")[stats].Split('\n').Where(l => l.StartsWith("effect SE_Fatty_Milestone")).ToArray();

        [Fact]
        public void EveryEatIsLoggedEscapedAndSurvivesANewSpawn()
        {
            using var run = new HostRun();
            // Keys holding the codec's separators stay escaped; malformed and zero pairs are dropped.
            Profile(run, "Hero", "{\"Fatty.FoodLifetimeCounts\":\"Odd%2CStew=2,Bad,Zero=0,Pct%25=1\",\"Fatty.FoodCountsSchema\":\"3\"}");
            string first = run.Run("eat CookedMeat 2", "eat Carrot", "stats");
            Assert.Equal("data Fatty.FoodLifetimeCounts = Odd%2CStew=2,Pct%25=1,CookedMeat=2,Carrot=1", Data(first, "Fatty.FoodLifetimeCounts"));

            string second = run.Run("eat CookedMeat", "stats");
            Assert.Equal("data Fatty.FoodLifetimeCounts = Odd%2CStew=2,Pct%25=1,CookedMeat=3,Carrot=1", Data(second, "Fatty.FoodLifetimeCounts"));
        }

        [Fact]
        public void CrossingATierAnnouncesItAndRaisesTheCappedBonusOnce()
        {
            using var run = new HostRun();
            // Tier counts given out of order are sorted (1/2/3); every cap sits below tier 1 + tier 3.
            run.Set("8 - Milestones", "Tier 1 Count", "3").Set("8 - Milestones", "Tier 3 Count", "1")
               .Set("8 - Milestones", "Tier 2 Count", "2")
               .Set("8 - Milestones", "Fatness Tier 1 Count", "2").Set("8 - Milestones", "Fatness Tier 2 Count", "4")
               .Set("8 - Milestones", "Fatness Tier 3 Count", "6")
               .Set("8 - Milestones", "Meat Carry Weight Cap", "25").Set("8 - Milestones", "Sweet Stamina Cap", "12")
               .Set("8 - Milestones", "Eitr Eitr Cap", "8").Set("8 - Milestones", "Fatness Health Cap", "12");
            string first = run.Run("eat VC_Lefse", "eat CookedMeat 3", "eat Honey 3", "eat MushroomMagecap 3", "stats");
            Assert.Equal(new[]
            {
                "Meat 1 - +10 carry weight", "Fatness 1 - +5 max health", "Meat 2 - +10 Sword & Axe skill",
                "Meat 3 - +20 carry weight", "Fatness 2 - +5% health regen", "Sweet 1 - +5 stamina",
                "Sweet 2 - +5% stamina regen", "Fatness 3 - +10 max health", "Sweet 3 - +10 stamina",
                "Eitr 1 - +5 eitr", "Eitr 2 - +5% eitr regen", "Eitr 3 - +10 eitr",
            }, HostRun.Lines(first, Fat).Select(l => l.Substring(Fat.Length)));
            // The unknown dish counts towards Fatness only.
            Assert.Equal("data Fatty.FoodCounts = Unknown=1,Meat=3,Sweet=3,Eitr=3", Data(first, "Fatty.FoodCounts"));
            Assert.Contains("base hp 37 stamina 87 carry 325 effective carry 325", first);

            // A new spawn re-applies the same bonuses (eitr: the capped 8 alone once the food is
            // gone from this fresh stomach), and a further eat neither announces nor stacks.
            string second = run.Run("wait 1.1", "stats", "eat Honey", "stats");
            Assert.Contains("health 25/37 stamina 87 eitr 8", second);
            Assert.Empty(HostRun.Lines(second, Fat));
            Assert.Equal(new[] { "base hp 37 stamina 87 carry 325 effective carry 325" }, HostRun.Lines(second, "base").Distinct());
        }

        [Fact]
        public void PerksFollowTheCountsAndSettingsAndMilestonesOffRemovesEveryBonus()
        {
            using var run = new HostRun();
            run.Set("8 - Milestones", "Tier 1 Count", "1").Set("8 - Milestones", "Tier 2 Count", "2")
               .Set("8 - Milestones", "Tier 3 Count", "9")
               .Set("8 - Milestones", "Produce Tier 1 Regen Multiplier", "1.5")
               .Set("8 - Milestones", "Produce Tier 2 Regen Multiplier", "2");
            string first = run.Run("eat Carrot", "stats", "eat Carrot", "eat FishCooked", "eat CookedMeat 2", "stats");
            Assert.Equal(new[] { "effect SE_Fatty_MilestoneVeg1 permanent" }, Perks(first, 1));
            Assert.Contains("health x1.5\n", first.Replace("\r", ""));
            Assert.Equal(new[]
            {
                "effect SE_Fatty_MilestoneVeg1 permanent", "effect SE_Fatty_MilestoneVeg2 permanent",
                "effect SE_Fatty_MilestoneFish1 permanent", "effect SE_Fatty_MilestoneMeatSkill permanent",
            }, Perks(first, 2));

            // Changed settings at the next spawn: tier 2 now needs 4, so Veg2 and the meat perk are
            // gone until the counts reach it again; Veg1 carries the new multiplier.
            run.Set("8 - Milestones", "Tier 2 Count", "4").Set("8 - Milestones", "Produce Tier 1 Regen Multiplier", "1.25");
            string second = run.Run("stats", "eat Carrot 2", "stats");
            Assert.Equal(new[] { "effect SE_Fatty_MilestoneFish1 permanent", "effect SE_Fatty_MilestoneVeg1 permanent" }, Perks(second, 1));
            Assert.Contains("regen stamina 6 eitr 2 health x1.25", second);
            Assert.Contains(Fat + "Produce 2 - +100% regen", second);
            Assert.Contains("effect SE_Fatty_MilestoneVeg2 permanent", Perks(second, 2));

            // Milestones off: no perk, vanilla bases, no announcement, yet the eat still counts.
            run.Set("8 - Milestones", "Enable Milestones", "false");
            string third = run.Run("eat CookedMeat 2", "stats");
            Assert.Empty(Perks(third, 1));
            Assert.Empty(HostRun.Lines(third, Fat));
            Assert.Contains("base hp 25 stamina 75 carry 300 effective carry 300", third);
            Assert.Contains("health x1\n", third.Replace("\r", ""));
            Assert.Equal("data Fatty.FoodCounts = Produce=4,Fish=1,Meat=4", Data(third, "Fatty.FoodCounts"));
        }

        [Fact]
        public void AnOldSchemaIsRebuiltFromTheLifetimeLogOnce()
        {
            using var run = new HostRun();
            // No schema: the log re-files 6 eats, the 4 surplus of the old totals go to Unknown.
            Profile(run, "Old", "{\"Fatty.FoodLifetimeCounts\":\"CookedMeat=3,Carrot=2,Mystery=1\",\"Fatty.FoodCounts\":\"Meat=10\"}");
            // Schema 2 with fewer old meals than logged: no surplus.
            Profile(run, "Two", "{\"Fatty.FoodLifetimeCounts\":\"Turnip=4\",\"Fatty.FoodCounts\":\"Meat=1\",\"Fatty.FoodCountsSchema\":\"2\"}");
            // Schema 3: left alone.
            Profile(run, "New", "{\"Fatty.FoodLifetimeCounts\":\"Turnip=4\",\"Fatty.FoodCounts\":\"Meat=1\",\"Fatty.FoodCountsSchema\":\"3\"}");

            run.Options = "--player Old";
            string old = run.Run("stats");
            Assert.Contains("[Fatty] Rebuilt lifetime food categories from the feast log: 3 distinct food(s), 6 eaten re-filed " +
                "under the current categories (+4 pre-log carried as Unknown).", old);
            Assert.Equal("data Fatty.FoodCounts = Meat=3,Produce=2,Unknown=5", Data(old, "Fatty.FoodCounts"));
            Assert.Equal("data Fatty.FoodCountsSchema = 3", Data(old, "Fatty.FoodCountsSchema"));
            // Rebuilt once: the next spawn keeps the counts as they are.
            Assert.DoesNotContain("Rebuilt lifetime", run.Run("stats"));

            run.Options = "--player Two";
            string two = run.Run("stats");
            Assert.Equal("data Fatty.FoodCounts = Produce=4", Data(two, "Fatty.FoodCounts"));
            Assert.Equal("data Fatty.FoodCountsSchema = 3", Data(two, "Fatty.FoodCountsSchema"));

            run.Options = "--player New";
            string fresh = run.Run("stats");
            Assert.DoesNotContain("Rebuilt lifetime", fresh);
            Assert.Equal("data Fatty.FoodCounts = Meat=1", Data(fresh, "Fatty.FoodCounts"));
        }
    }
}
