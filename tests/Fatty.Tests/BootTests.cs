using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace Fatty.Tests
{
    public class BootTests
    {
        // The one in-process boot: the host's own Boot, then Harmony's view of what was patched.
        [Fact]
        public void AwakeWritesTheConfigAndPatchesEveryTarget()
        {
            using var run = new HostRun();
            var output = new StringWriter();
            System.Console.SetOut(output);
            new Host.GameHost(new Host.HostOptions { DataFolder = run.Data }, output).Boot();

            Assert.Contains("Fatty v1.3.1 loaded successfully! Time to get fat.", output.ToString());
            string cfg = File.ReadAllText(run.CfgPath);
            foreach (string section in new[] { "[1 - General]", "[2 - Core]", "[3 - Stacking]", "[4 - Synergies]", "[10 - HUD Panels]" })
            {
                Assert.Contains(section, cfg);
            }
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToHashSet();
            foreach (string target in new[]
            {
                "Player.CanEat", "Player.EatFood", "Player.GetTotalFoodValue", "Player.UpdateFood", "Player.CanConsumeItem",
                "Player.ConsumeItem", "Player.RemoveOneFood", "Player.OnSpawned", "Hud.Awake", "Hud.UpdateFood",
                "Hud.UpdateStatusEffects", "ObjectDB.Awake", "ObjectDB.CopyOtherDB", "ZNetScene.Awake", "ZNet.Awake",
                "ZNet.Update", "ZNet.OnDestroy",
            })
            {
                Assert.Contains(target, patched);
            }
        }

        [Fact]
        public void TheStartCommandRunsFramesPrintsStatsAndQuits()
        {
            using var run = new HostRun();
            string output = run.Run("wait 5", "stats");
            Assert.Contains("Fatty v1.3.1 loaded successfully! Time to get fat.", output);
            Assert.Contains("health 25/25", output);
            Assert.True(File.Exists(run.CfgPath));
        }
    }
}
