/*
 * Runs the host as server or client with the feast export settings and checks which peers receive
 * a FeastRequest RPC, how FeastSync answers become per-player files and the aggregate JSON, which
 * setting keys the config sync registers, and how old vegetable keys are migrated. The helpers
 * read the aggregate's players object into a dictionary and flatten a player's count object into
 * name=value pairs in file order, so assertions compare exact strings. One HostRun can run several
 * times, and files written by one Run are read by the next, so a test can delete the aggregate and
 * watch it return.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Fatty.Tests
{
    // The server feast export (ZNet patches + FeastRegistry), the client's answer, the
    // ServerSync registration and the renamed-key migration, all through the host.
    public class ExportTests
    {
        /// <summary>
        /// The RPC names as they appear in output lines such as "rpc -&gt; Alice
        /// weldevex.fatty.FeastRequest" and in typed rpc commands.
        /// </summary>
        private const string Request = "weldevex.fatty.FeastRequest";
        private const string Sync = "weldevex.fatty.FeastSync";

        /// <summary>
        /// Turns export on with a 10 s write interval and a 30 s sync interval, then returns the
        /// same run so calls can chain.
        /// </summary>
        private static HostRun Exporting(HostRun run) => run
            .Set("11 - Feast Export", "Enable Feast Export", "true")
            .Set("11 - Feast Export", "Feast Export Interval Seconds", "10")
            .Set("11 - Feast Export", "Feast Sync Interval Seconds", "30");

        private static string Dir(HostRun run) => Path.Combine(run.ConfigDir, "Fatty");

        /// <summary>
        /// Parses AlteTec_feasts.json and throws if it is missing, so call it only after an export
        /// run has written it.
        /// </summary>
        private static Dictionary<string, JsonElement> Players(HostRun run) =>
            JsonDocument.Parse(File.ReadAllText(Path.Combine(Dir(run), "AlteTec_feasts.json"))).RootElement
                .GetProperty("players").EnumerateObject().ToDictionary(p => p.Name, p => p.Value);

        /// <summary>
        /// Keeps the file's order, so a change in write order breaks the expected strings.
        /// </summary>
        private static string Counts(JsonElement player, string key) =>
            string.Join(",", player.GetProperty(key).EnumerateObject().Select(p => $"{p.Name}={p.Value}"));

        private static int Asked(string output, string peer) => HostRun.Lines(output, $"rpc -> {peer} {Request}").Length;

        [Fact]
        public void ServerAsksPeersAndWritesPlayerFilesAndTheAggregate()
        {
            using var run = new HostRun();
            // Export off (the default): nobody is asked, nothing is written.
            string off = run.Run("peer Alice", "wait 3", $"rpc Alice {Sync} Raspberry=3 Sweet=3");
            Assert.Equal(0, Asked(off, "Alice"));
            Assert.False(Directory.Exists(Dir(run)));

            Exporting(run);
            // The host eats, Alice joins at about 1 s and is asked within 2 s; the final wait
            // carries the clock past 30 s for the full pass.
            string on = run.Run("eat CookedMeat 2", "wait 1", "peer Alice", "wait 2",
                $"rpc Alice {Sync} Raspberry=3,CookedMeat=2 Meat=2,Sweet=3", "wait 29");
            // Asked within 2 s of joining, then again by the full pass 30 s after the start.
            Assert.Equal(2, Asked(on, "Alice"));
            Assert.Equal(new[] { "Alice.json", "Hero.json" },
                Directory.GetFiles(Path.Combine(Dir(run), "feasts")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(Directory.GetFiles(Dir(run), "*.tmp", SearchOption.AllDirectories));
            var players = Players(run);
            Assert.Equal(new[] { "Alice", "Hero" }, players.Keys.OrderBy(n => n));
            JsonElement alice = players["Alice"];
            Assert.Equal("Raspberry=3,CookedMeat=2", Counts(alice, "food_counts"));
            Assert.Equal("Meat=2,Sweet=3", Counts(alice, "category_counts"));
            Assert.Equal(100, alice.GetProperty("player_id").GetInt64()); // from the peer's ZDO
            // 3 raspberries + 2 meat = 5 meals.
            Assert.Equal(5, alice.GetProperty("total_meals").GetInt32());
            // Raspberry has the highest count.
            Assert.Equal("Raspberry", alice.GetProperty("favourite_food").GetString());
            // The host's own counts come in with the periodic write only.
            Assert.Equal("CookedMeat=2", Counts(players["Hero"], "food_counts"));

            // A second start loads the player files and writes the aggregate again on ZNet.OnDestroy.
            File.Delete(Path.Combine(Dir(run), "AlteTec_feasts.json"));
            // A fresh start with only the player files left on disk.
            run.Run("wait 1");
            players = Players(run);
            Assert.Equal("Raspberry=3,CookedMeat=2", Counts(players["Alice"], "food_counts"));
            Assert.Equal("CookedMeat=2", Counts(players["Hero"], "food_counts"));
        }

        [Fact]
        public void IntakeRefusesFloodsOversizeOverCapAndNamelessPeers()
        {
            using var run = Exporting(new HostRun());
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // 2001 distinct two-character keys from 62 characters, one more than the 2000-food
            // limit.
            string manyKeys = string.Join(",", Enumerable.Range(0, 2001).Select(i => $"{chars[i / 62]}{chars[i % 62]}=1"));
            // 16 KiB of one letter plus "=1" pushes the payload past the 16 KiB limit.
            string oversized = new string('a', 16 * 1024) + "=1";
            string output = run.Run("wait 1", "peer Alice", "peer Bob", "peer Carl", "peer Dora", "peer Eve", "peer Stranger", "wait 2",
                $"rpc Alice {Sync} Raspberry=3 Sweet=3",
                $"rpc Bob {Sync} Raspberry=10000001 Sweet=1",     // a count over the cap
                $"rpc Carl {Sync} {oversized} Sweet=1",           // over 16 KiB
                $"rpc Eve {Sync} {manyKeys} Sweet=1",             // over 2000 foods
                $"rpc Dora {Sync} Carrot=4 Meat=10000001",        // categories over the cap: foods still count
                $"rpc Stranger {Sync} Raspberry=1 Sweet=1",       // placeholder name: asked again
                "wait 2.5", "wait 3",
                $"rpc Alice {Sync} Raspberry=7,Honey=1 Sweet=8",  // 5 s later: taken
                $"rpc Alice {Sync} Raspberry=9 Sweet=9",          // same peer within 5 s
                "wait 4");
            // Alice is asked once, on joining; the placeholder-named Stranger is asked again.
            Assert.Equal(1, Asked(output, "Alice"));
            Assert.Equal(2, Asked(output, "Stranger"));
            var players = Players(run);
            // Bob, Carl, Eve and Stranger are refused entirely.
            Assert.Equal(new[] { "Alice", "Dora", "Hero" }, players.Keys.OrderBy(n => n));
            // The sync sent 5 s later replaced the first; the one within 5 s of it left no trace.
            Assert.Equal("Raspberry=7,Honey=1", Counts(players["Alice"], "food_counts"));
            Assert.Equal("Sweet=8", Counts(players["Alice"], "category_counts"));
            Assert.Equal("Carrot=4", Counts(players["Dora"], "food_counts"));
            // An empty category object flattens to the empty string.
            Assert.Equal("", Counts(players["Dora"], "category_counts"));
        }

        [Fact]
        public void ClientAnswersOnlyItsServerAtMostEveryFifteenSecondsAndIgnoresSyncs()
        {
            using var run = Exporting(new HostRun());
            // Set after Exporting; the settings stay while the host runs as a client.
            run.Options = "--client";
            string output = run.Run("eat CookedMeat 2", "eat Raspberry", "wait 1", "peer Bob",
                $"rpc Bob {Request}",
                $"rpc server {Request}",
                "wait 14", $"rpc server {Request}",   // 14 s after the answer: ignored
                "wait 1.1", $"rpc server {Request}",  // 15.1 s: answered
                $"rpc server {Sync} Raspberry=3 Sweet=3", "wait 11");
            // The client's own counts from the eats above, foods then categories.
            string answer = $"rpc -> server {Sync} CookedMeat=2,Raspberry=1 Meat=2,Sweet=1";
            // Exactly two answers: the first server request and the one at 15.1 s; Bob's request
            // and the one at 14 s get none, and the server's Sync gets no reply.
            Assert.Equal(new[] { answer, answer }, HostRun.Lines(output, "rpc -> "));
            Assert.False(Directory.Exists(Dir(run)));
        }

        [Fact]
        public void EveryGameplaySettingIsSyncedUnderTheLockAndCosmeticOnesAreNot()
        {
            using var run = new HostRun();
            string output = run.Run("sync");
            Assert.Contains("sync com.weldevex.fatty Fatty 1.3.1 min 1.3.1", output);
            Assert.Single(HostRun.Lines(output, "locking "), "locking [1 - General] Lock Configuration");

            // Every key the .cfg holds in the gameplay sections, except the local one-shot rebuild.
            var gameplay = new[] { "2 - Core", "3 - Stacking", "4 - Synergies", "6 - Regen", "7 - Duration", "8 - Milestones", "9 - Drink Buffs", "11 - Feast Export" };
            var expected = new List<string>();
            string section = null;
            // A key line is any non-comment line with " = ", filed under the last section header
            // seen.
            foreach (string line in File.ReadAllLines(run.CfgPath))
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains(" = ") && gameplay.Contains(section) && !line.StartsWith("Rebuild Food Data"))
                    expected.Add($"synced [{section}] {line.Substring(0, line.IndexOf(" = "))}");
            }
            // Guards the comparison below: if the cfg parse found nothing, two empty lists would
            // compare equal.
            Assert.Equal(62, expected.Count);
            Assert.Equal(expected.OrderBy(s => s), HostRun.Lines(output, "synced ").OrderBy(s => s));
        }

        [Fact]
        public void OldVegetableRegenKeysMoveToProduceClampedAndLeaveTheFile()
        {
            using var run = new HostRun();
            // 1.5 is carried over as it is, 3 is clamped to 2, and the unreadable "abc" leaves
            // tier 3 at 1.06.
            run.Set("8 - Milestones", "Vegetable Tier 1 Regen Multiplier", "1.5")
               .Set("8 - Milestones", "Vegetable Tier 2 Regen Multiplier", "3")
               .Set("8 - Milestones", "Vegetable Tier 3 Regen Multiplier", "abc");
            string output = run.Run();
            Assert.Contains("carried your 'Vegetable Tier 1 Regen Multiplier' setting (1.5) across to 'Produce Tier 1 Regen Multiplier'", output);
            Assert.Contains("could not read the old 'Vegetable Tier 3 Regen Multiplier' setting (value was 'abc')", output);
            string[] cfg = File.ReadAllLines(run.CfgPath);
            Assert.Contains("Produce Tier 1 Regen Multiplier = 1.5", cfg);
            Assert.Contains("Produce Tier 2 Regen Multiplier = 2", cfg);
            Assert.Contains("Produce Tier 3 Regen Multiplier = 1.06", cfg);
            // The old keys are removed from the file once they are moved.
            Assert.DoesNotContain(cfg, l => l.Contains("Vegetable"));
        }
    }
}
