/*
 * Each test starts the host on its own folder with HUD or core settings, eats and waits by
 * command, and compares the exact slot, slots, health and button lines the host prints, picked out
 * with HostRun.Lines. Lines are matched in print order, so a test that prints the HUD twice
 * expects both sets in sequence.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Fatty.Tests
{
    // The food HUD (Hud.Awake postfix, Hud.UpdateFood prefix, segment bars) and its ledger hotkey,
    // through the host's `hud` and `gui`.
    public class HudTests
    {
        /// <summary>
        /// The gold end of the cell tint, as printed for every meat cell and for the newest carrot.
        /// </summary>
        private const string Bright = "(1.00,0.86,0.35,1.00)";

        [Fact]
        public void AwakeGrowsTheHudToFourteenSlotsAlongTheFirstTwoEachWithACountLabel()
        {
            using var run = new HostRun();
            // Ten food slots plus four drink slots give the 14 slots the HUD grows to.
            run.Set("2 - Core", "Food Slots", "10").Set("2 - Core", "Drink Slots", "4");
            string output = run.Run("eat CookedMeat", "eat Carrot", "eat Raspberry", "eat Honey 2", "wait 1", "hud");

            Assert.Contains("expanded food HUD 3 -> 14 slots (icons grouped)", output);
            Assert.Contains("food HUD ready with 14 slot(s)", output);
            // Slots stack straight down, 38 px apart: 0,0 0,-38 … 0,-494.
            string positions = string.Join(" ", Enumerable.Range(0, 14).Select(i => "0," + (-38 * i)));
            Assert.Contains("slots 14 shown 14 at " + positions, HostRun.Lines(output, "slots "));
            // Slot 3 is a clone: its own count label shows the stack; the others stay hidden.
            Assert.Equal(new[]
            {
                "slot 0 CookedMeat_icon time 40m",
                "slot 1 Carrot_icon time 50m",
                "slot 2 Raspberry_icon time 20m",
                "slot 3 Honey_icon time 30m count x2",
            }, HostRun.Lines(output, "slot "));
        }

        [Fact]
        public void FoodsMergeBySlotWithTheNewestTimeAndTheFloorOfFoodAndDrinkSlots()
        {
            using var run = new HostRun();
            string output = run.Run("eat Raspberry", "eat CookedMeat", "wait 100", "eat Raspberry", "wait 1", "hud", "stats",
                "wait 1150", "hud");

            Assert.Equal(new[]
            {
                "slot 0 Raspberry_icon time 20m count x2",
                "slot 1 CookedMeat_icon time 39m",
                "slot 0 Raspberry_icon time 50s count x2",
                "slot 1 CookedMeat_icon time 20m",
            }, HostRun.Lines(output, "slot "));
            // Without Use Segmented Stack Bar, no cells are drawn.
            Assert.DoesNotContain(" cell ", output);
            // Two groups, but Food Slots 4 + Drink Slots 1 keep five slots in place.
            Assert.All(HostRun.Lines(output, "slots "), l => Assert.StartsWith("slots 14 shown 5 at 0,0 0,-38 0,-76 0,-114 0,-152", l));

            string health = HostRun.Lines(output, "health ")[0];
            // The health line reads "health current/max". The bar width is max scaled from 25 to
            // 32 px and rounded up, so a max of 85 gives ceil(108.8) = 109.
            float max = float.Parse(health.Split(' ')[1].Split('/')[1], CultureInfo.InvariantCulture);
            string bar = FormattableString.Invariant($"healthbar {Math.Ceiling(max / 25f * 32f)} base 32");
            Assert.Equal(bar, HostRun.Lines(output, "healthbar ")[0]);
        }

        [Fact]
        public void SegmentedBarShowsOneCellPerCopyUpToEightTintedByTimeLeft()
        {
            using var run = new HostRun();
            // Ten stacks are allowed so that all ten meats share one slot.
            run.Set("10 - HUD Panels", "Use Segmented Stack Bar", "true").Set("2 - Core", "Max Food Stacks", "10");
            string output = run.Run("eat CookedMeat 10", "eat Carrot", "wait 600", "eat Carrot", "wait 1", "hud");

            string[] slots = HostRun.Lines(output, "slot ");
            // Ten copies are eaten, yet the cells stop at eight.
            Assert.Equal("slot 0 CookedMeat_icon time 30m" + string.Concat(Enumerable.Repeat(" cell " + Bright, 8)), slots[0]);
            // The first carrot has 2400 of 3000 s left: 80% of the way from dim to gold.
            Assert.Equal("slot 1 Carrot_icon time 50m cell (0.87,0.75,0.32,0.98) cell " + Bright, slots[1]);
            // Segmented mode draws cells in place of the count label.
            Assert.DoesNotContain("count", output);
        }

        [Fact]
        public void HotkeyTogglesTheLedgerExceptWhileAUiHasTheKeyboard()
        {
            using var run = new HostRun();
            var commands = new[] { "wait 0.1", "key F8", "gui", "key F8", "gui" }.ToList();
            foreach (string ui in new[] { "chat", "console", "textinput", "menu", "inventory" })
            {
                commands.AddRange(new[] { "open " + ui, "key F8", "gui", "close " + ui });
            }
            commands.AddRange(new[] { "key F8", "gui" });
            string output = run.Run(commands.ToArray());

            // O marks the open ledger's ▼ button and c the collapsed ▲ FEAST pill: open, closed,
            // five presses ignored while a UI is open, then open again.
            string states = string.Concat(output.Split('\n').Select(l => l.Trim())
                .Select(l => l.StartsWith("button '▼'") ? "O" : l.StartsWith("button '▲ FEAST'") ? "c" : ""));
            Assert.Equal("Oc" + "ccccc" + "O", states);
        }
    }
}
