using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Fatty.Tests
{
    // The food data file, the item scanner, the rebuild switch, the cuisine add-on and the
    // one name for produce, each through the host's start.
    public class FoodDataTests
    {
        private static string DataFile(HostRun run) => Path.Combine(run.ConfigDir, "Fatty_FoodData.json");

        private static void Write(HostRun run, string json)
        {
            Directory.CreateDirectory(run.ConfigDir);
            File.WriteAllText(DataFile(run), json);
        }

        // The saved file as prefab -> "Category" or "Category drink"; it must be of the current version.
        private static Dictionary<string, string> Foods(HostRun run)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(DataFile(run)));
            Assert.Equal(5, doc.RootElement.GetProperty("DataVersion").GetInt32());
            return doc.RootElement.GetProperty("Foods").EnumerateArray().ToDictionary(
                f => f.GetProperty("PrefabName").GetString(),
                f => f.GetProperty("Category").GetString() + (f.GetProperty("IsDrink").GetBoolean() ? " drink" : ""));
        }

        private static int Count(string text, string part) => text.Split(part).Length - 1;

        [Fact]
        public void FirstStartScansIntoANewFileAndASecondStartLoadsIt()
        {
            using var run = new HostRun();
            string first = run.Run("eat CookedMeat", "eat Carrot", "stats");

            // One walk, though both ZNetScene.Awake and Player.OnSpawned start it.
            Assert.Equal(1, Count(first, "Scanning ObjectDB for custom food items..."));
            Assert.Contains("Fatty food scan complete: 25 food item(s) catalogued (data saved).", first);
            var foods = Foods(run);
            Assert.Equal(25, foods.Count);
            Assert.DoesNotContain("FishRaw", foods.Keys); // a material without food stats
            Assert.Equal("Produce", foods["Carrot"]);      // built-in list, under the current name
            Assert.Equal("Sweet", foods["Raspberry"]);     // built-in list (its words say Produce)
            Assert.Equal("Produce", foods["Blueberries"]); // words: "berries"
            Assert.Equal("Eitr", foods["SeekerAspic"]);    // eitr-dominant
            Assert.Equal("Meat drink", foods["MeadHealthMinor"]); // built-in drink, its heal effect
            Assert.Equal("Fish drink", foods["MeadSwimmer"]);     // word "mead", swim effect
            Assert.Equal("Eitr drink", foods["MeadEitrMinor"]);
            Assert.Equal("Produce drink", foods["VC_ShroomBeer"]); // no effect: "beer" drink, "shroom" produce
            Assert.Equal("Unknown", foods["VC_Lefse"]);     // no cuisine add-on: nothing matches
            Assert.Equal("Meat", foods["VC_GlowingStew"]);
            // The default carrot counts as Produce and, with meat, starts Balanced Diet; the finished
            // scan lets the milestone counts be rebuilt.
            Assert.Contains("data Fatty.FoodCounts = Meat=1,Produce=1", first);
            Assert.Contains("effect SE_Fatty_BalancedDiet", first);
            Assert.Contains("[Fatty] Rebuilt lifetime food categories from the feast log", first);

            // A hand edit stays; the older name "Vegetable" is read as Produce and saved so.
            string text = File.ReadAllText(DataFile(run));
            Write(run, text.Replace("\"Category\": \"Sweet\"", "\"Category\": \"Fish\"")
                .Replace("\"Category\": \"Produce\"", "\"Category\": \"Vegetable\""));
            string second = run.Run("eat Carrot", "eat FishCooked 2", "stats");
            Assert.Contains("Successfully loaded Fatty_FoodData.json with 25 items (6 drinks).", second);
            Assert.Contains("(data saved).", second);
            Assert.DoesNotContain("Vegetable", File.ReadAllText(DataFile(run)));
            foods = Foods(run);
            Assert.Equal("Fish", foods["Honey"]);
            Assert.Equal("Produce", foods["Carrot"]);
            Assert.Contains("data Fatty.FoodCounts = Meat=1,Produce=2,Fish=2", second);
            Assert.Contains("effect SE_Fatty_Fisherman", second);
        }

        [Fact]
        public void OlderFilesAreBackedUpAndReclassifiedAndABrokenFileFallsBack()
        {
            using var run = new HostRun();
            string old = "{\"DataVersion\":4,\"Foods\":[{\"PrefabName\":\"Raspberry\",\"Category\":\"Sweet\"}," +
                "{\"PrefabName\":\"Honey\",\"Category\":\"Fish\"},{\"PrefabName\":\"Carrot\",\"Category\":\"Vegetable\"}]}";
            Write(run, old);
            string output = run.Run("eat FishCooked 2", "eat Carrot", "stats");
            Assert.Equal(old, File.ReadAllText(DataFile(run) + ".bak"));
            Assert.Contains("migrating Fatty_FoodData.json from data version 4 to 5", output);
            Assert.Contains("catalogued (data saved, migrated to new categories).", output);
            var foods = Foods(run);
            Assert.Equal("Produce", foods["Raspberry"]);
            Assert.Equal("Sweet", foods["Honey"]);
            Assert.Equal("Produce", foods["Carrot"]);
            Assert.Contains("effect SE_Fatty_Fisherman", output);

            // A bare array is data version 1.
            string bare = "[{\"PrefabName\":\"Honey\",\"Category\":\"Fish\"}]";
            Write(run, bare);
            output = run.Run();
            Assert.Equal(bare, File.ReadAllText(DataFile(run) + ".bak"));
            Assert.Contains("from data version 1 to 5", output);
            Assert.Equal("Sweet", Foods(run)["Honey"]);

            // A file that does not parse: the error is logged and the built-in lists are used.
            Write(run, "{ \"DataVersion\": 5, \"Foods\": [ {");
            output = run.Run();
            Assert.Contains("Error loading FoodData JSON", output);
            Assert.Contains("Falling back to defaults.", output);
            Assert.Equal("Sweet", Foods(run)["Raspberry"]);
        }

        [Fact]
        public void RebuildSettingReclassifiesOnceAndTurnsItselfOff()
        {
            using var run = new HostRun();
            string edited = "{\"DataVersion\":5,\"Foods\":[{\"PrefabName\":\"Honey\",\"Category\":\"Fish\"}]}";
            Write(run, edited);
            run.Set("2 - Core", "Rebuild Food Data", "true");
            string output = run.Run();
            Assert.Equal(edited, File.ReadAllText(DataFile(run) + ".bak"));
            Assert.Contains("catalogued (data saved, rebuilt on request).", output);
            Assert.Equal("Sweet", Foods(run)["Honey"]);
            Assert.Contains("Rebuild Food Data = false", File.ReadAllText(run.CfgPath));

            output = run.Run();
            Assert.Contains("catalogued (no change).", output);
            Assert.DoesNotContain("Rebuild Food Data' is on", output);
        }

        [Fact]
        public void AnEmptyItemDatabaseAtZNetSceneDefersTheScanToTheSpawn()
        {
            using var run = new HostRun { Options = "--late-items" };
            Write(run, "{\"DataVersion\":5,\"Foods\":[{\"PrefabName\":\"Honey\",\"Category\":\"Fish\"}]}");
            run.Set("2 - Core", "Rebuild Food Data", "true");
            string output = run.Run();
            Assert.Contains("ObjectDB not populated yet; deferring food scan until player spawn.", output);
            Assert.Contains("Fatty food scan complete: 25 food item(s) catalogued (data saved, rebuilt on request).", output);
            Assert.Equal("Sweet", Foods(run)["Honey"]);
        }

        [Fact]
        public void CuisineDishesKeepTheirFixedCategoriesAndDrinkFlags()
        {
            using var run = new HostRun { Options = "--plugins cuisine" };
            Write(run, "{\"DataVersion\":5,\"Foods\":[{\"PrefabName\":\"VC_Lefse\",\"Category\":\"Unknown\"}]}");
            run.Set("2 - Core", "Rebuild Food Data", "true"); // every food is reclassified, the dishes too
            string output = run.Run();
            Assert.Contains("Valheim Cuisine detected! Injecting hardcoded categories...", output);
            var foods = Foods(run);
            Assert.Equal("Sweet", foods["VC_Lefse"]);             // words give nothing
            Assert.Equal("Fish", foods["VC_Gravlaks"]);
            Assert.Equal("Meat drink", foods["VC_GlowingStew"]);  // its words say no drink
            Assert.Equal("Produce drink", foods["VC_ShroomBeer"]); // a marked drink, its category classified
        }
    }
}
