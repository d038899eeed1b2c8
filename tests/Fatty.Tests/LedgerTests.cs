/*
 * Each test drives the host's Feast Ledger with mouse, click and key commands, prints it with gui,
 * and checks exact draw lines: rectangles, font sizes and colours in screen pixels. Guis cuts the
 * output into one block per print, so tests index the prints in the order their commands issued
 * them. Positions and sizes the user drags are checked both in the next print and in the saved
 * .cfg, and a second Run on the same HostRun checks that they come back on the next start.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Fatty.Tests
{
    // The Feast Ledger window and its puke button, driven through the host's mouse, click, key and gui.
    public class LedgerTests
    {
        /// <summary>
        /// Guis keeps only lines with these prefixes after a window line, so stats, messages and
        /// HUD lines printed between gui calls stay out of a block.
        /// </summary>
        private static readonly string[] Kinds = { "texture ", "label ", "button ", "box " };

        // Each `gui` print: the window line and the draws that follow it.
        private static string[] Guis(string output) => output.Split("window #4880273 ").Skip(1).Select(b =>
        {
            // Each chunk after the window marker begins with the rest of that window line, e.g.
            // "@(1,2 110x30)", and runs until the first line that is not a draw.
            string[] lines = b.Split('\n');
            return "window " + lines[0].TrimEnd('\r') + "\n"
                + string.Join("\n", lines.Skip(1).TakeWhile(l => Kinds.Any(l.StartsWith)));
        }).ToArray();

        [Fact]
        public void ThePillOrTheHotkeyOpensTheGiltPanelAndItCollapsesAgain()
        {
            using var run = new HostRun();
            // Prints in order: 0 closed; 1 opened by the pill; 2 closed by ▼; 3 and 4 opened and
            // closed by F8; 5 opened by F8 before the inventory, with the F8 inside it ignored; 6
            // after the inventory closes; 7 opened with the menu up; 8 after the menu closes.
            string[] g = Guis(run.Run(
                "wait 0.1", "gui",
                "mouse 30 15 down", "mouse 32 16 up", "wait 0.1", "gui",
                "click ▼", "wait 0.1", "gui",
                "key F8", "wait 0.1", "gui", "key F8", "wait 0.1", "gui",
                "key F8", "wait 0.1", "open inventory", "wait 0.1", "key F8", "wait 0.1", "gui",
                "close inventory", "wait 0.1", "gui",
                "key F8", "wait 0.1", "open menu", "wait 0.1", "gui", "close menu", "wait 0.1", "gui"));
            Assert.Equal(9, g.Length);
            foreach (int closed in new[] { 0, 2, 4, 6, 8 })
            {
                Assert.Contains("button '▲ FEAST' @(1,2 110x30) size=17 bold", g[closed]);
                Assert.DoesNotContain("THE FEAST LEDGER", g[closed]);
            }
            // A release within 4 px of the press is a click; the panel is the gilt theme's.
            Assert.StartsWith("window @(1,2 622x700)", g[1]);
            Assert.Contains("texture 1x1 @(1,2 622x700) px=(0.07,0.05,0.04,0.94)", g[1]);
            Assert.Contains("texture 1x1 @(5,6 614x2) px=(0.83,0.66,0.29)", g[1]);
            Assert.Contains("texture 1x1 @(3,4 6x6) px=(1.00,0.86,0.45)", g[1]);
            // The title is drawn twice: first a dark shadow one pixel right and down, then the
            // gold text.
            Assert.Contains("label 'THE FEAST LEDGER' @(34,29 534x34) size=22 bold color=(0.00,0.00,0.00,0.85)", g[1]);
            Assert.Contains("label 'THE FEAST LEDGER' @(33,28 534x34) size=22 bold color=(0.83,0.66,0.29)", g[1]);
            Assert.Contains("button '▼' @(571,30 28x34)", g[1]);
            // The 16 px resize grip sits 18 px in from the right and bottom edges: 1 + 622 - 18 =
            // 605 is its right edge.
            Assert.Contains("box @(589,668 16x16) bg=(0.83,0.66,0.29)", g[1]);
            // The hotkey opens it, is ignored while the inventory is open, and closing the
            // inventory or the menu collapses it.
            foreach (int open in new[] { 3, 5, 7 }) Assert.Contains("THE FEAST LEDGER", g[open]);
        }

        [Fact]
        public void TheStomachListsEachGroupAndAStackOpensIntoItsCopies()
        {
            using var run = new HostRun();
            // Prints: 0 is the empty stomach, 1 comes after eating two meats and a Magecap, and 2
            // comes after the meat group is clicked open.
            string[] g = Guis(run.Run(
                "key F8", "wait 0.1", "gui",
                "eat CookedMeat 2", "eat MushroomMagecap", "wait 0.1", "gui",
                "click Cooked boar", "wait 0.1", "gui"));
            Assert.Contains("label 'An empty stomach is no way to live.'", g[0]);
            Assert.DoesNotContain("Puke", g[0]);

            // Two copies of 40m each: the group empties in 40m and banks 80m.
            Assert.Contains("button '▶ Cooked boar meat x2  -  empties in 40m,  80m banked'", g[1]);
            Assert.Contains("label 'Magecap  -  30m left  +25 HP  +25 Sta  +25 Eitr'", g[1]);
            // One 18x18 icon is drawn per group row.
            Assert.Equal(2, g[1].Split('\n').Count(l => l.StartsWith("texture 32x32") && l.Contains(" 18x18) uv=")));
            Assert.DoesNotContain("(stack", g[1]);
            Assert.DoesNotContain("empty stomach", g[1]);

            Assert.Contains("button '▼ Cooked boar meat x2", g[2]);
            Assert.Contains("label '     1. 40m left  (stack 1 @ 100%)  +30 HP  +10 Sta'", g[2]);
            // The second copy gives 30% of the first: 30 HP becomes 9 and 10 stamina becomes 3.
            Assert.Contains("label '     2. 40m left  (stack 2 @ 30%)  +9 HP  +3 Sta'", g[2]);
        }

        [Fact]
        public void GettingFatShowsEachCategoryAndTheLogCountsEveryFood()
        {
            using var run = new HostRun();
            // Thresholds are lowered so that two of one category reach tier 1 and three foods in
            // all reach the Fatness tier.
            run.Set("8 - Milestones", "Tier 1 Count", "2").Set("8 - Milestones", "Fatness Tier 1 Count", "3");
            string[] g = Guis(run.Run(
                "key F8", "click Getting Fat", "wait 0.1", "click Lifetime", "wait 0.1", "gui",
                "eat VC_Lefse", "eat CookedMeat 2", "eat Carrot 2", "eat MushroomMagecap", "wait 0.1", "gui"));
            Assert.Contains("label 'Fatness (all foods): 0 eaten'", g[0]);
            Assert.Contains("label 'Nothing eaten yet.'", g[0]);
            Assert.DoesNotContain("Unclassified", g[0]);

            // Six foods are eaten. Lefse has no category and counts only toward Fatness. Meat and
            // Produce at 2 reach tier 1; Eitr at 1 does not.
            foreach (string line in new[]
            {
                "label 'Meat: 2 eaten  -  tier 1, +10 carry weight'", "label 'Sweet: 0 eaten'", "label 'Eitr: 1 eaten'",
                "label 'Fish: 0 eaten'", "label 'Produce: 2 eaten  -  tier 1, +2% regen (health/stamina/eitr)'",
                "label 'Unclassified: 1 eaten  -  counts toward Fatness only",
                "label 'Fatness (all foods): 6 eaten  -  tier 1, +5 max health' @(21,442.4 582x27.8) size=17 bold",
                "label 'Cooked boar meat   x2'", "label 'Carrot   x2'", "label 'Lefse   x1'", "label 'Magecap   x1'",
            })
            {
                Assert.Contains(line, g[1]);
            }
            Assert.DoesNotContain("Nothing eaten yet.", g[1]);
        }

        [Fact]
        public void DraggingAndResizingStayInBoundsAreSavedWhenReleasedAndTheFontDeltaSizesTheText()
        {
            using var run = new HostRun();
            // The pill is dragged by (180,290), from (1,2) to (181,292). The opened panel is flung
            // far past the screen's corner, then its grip is pulled up and left, then the panel is
            // dragged by (-895,-773).
            string[] g = Guis(run.Run(
                "wait 0.1",
                "mouse 20 10 down", "mouse 200 300 move", "mouse 200 300 up", "wait 0.1", "gui",
                "key F8", "wait 0.1",
                "mouse 250 310 down", "mouse 3000 2000 move", "mouse 3000 2000 up", "wait 0.1", "gui",
                "mouse 1870 1020 down", "mouse 322 112 move", "mouse 322 112 up", "wait 0.1",
                "mouse 895 773 down", "mouse 0 0 move", "mouse 0 0 up", "wait 0.1", "gui"));
            // A drag of the pill moves it and does not open it.
            Assert.StartsWith("window @(181,292 110x30)", g[0]);
            Assert.Contains("▲ FEAST", g[0]);
            // The panel stays 72 px on screen; the grip's size stops at 340 x 280.
            Assert.StartsWith("window @(1848,1008 622x700)", g[1]);
            Assert.StartsWith("window @(300,100 340x280)", g[2]);
            // The grip follows the smaller window: 300 + 340 - 18 - 16 = 606.
            Assert.Contains("box @(606,346 16x16)", g[2]);
            // Position and size were written to the .cfg as the mouse button came up.
            string cfg = File.ReadAllText(run.CfgPath);
            foreach (string line in new[] { "Food Breakdown Panel X = 300", "Food Breakdown Panel Y = 100",
                "Food Breakdown Panel Width = 340", "Food Breakdown Panel Height = 280" })
            {
                Assert.Contains(line, cfg);
            }

            // The next start opens it there; a drag still held when the game quits is not saved.
            run.Set("10 - HUD Panels", "Feast Ledger Font Size Delta", "6");
            // Pill and panel open at the saved spot; the last drag is pressed and moved but never
            // released before quit.
            string[] next = Guis(run.Run("wait 0.1", "gui", "key F8", "wait 0.1", "gui",
                "mouse 320 120 down", "mouse 520 320 move", "wait 0.1", "gui"));
            Assert.Contains("button '▲ FEAST' @(300,100 110x30) size=21 bold", next[0]);
            Assert.StartsWith("window @(300,100 340x280)", next[1]);
            // Title 20, headers 15, notes 12, each plus 6.
            Assert.Contains("label 'THE FEAST LEDGER' @(332,126 252x34) size=26 bold", next[1]);
            Assert.Contains("label 'Stomach' @(320,172 84.85x33.4) size=21 bold", next[1]);
            Assert.Contains("button '▼' @(588,128 28x34) size=21 bold", next[1]);
            Assert.Contains("label 'An empty stomach is no way to live.' @(320,205.4 300x29.2) size=18", next[1]);
            Assert.Contains("button '▶ Getting Fat' @(320,242.6 300x33.4) size=21 bold", next[1]);
            // The unreleased drag moves the window by (200,200), yet the .cfg keeps 300.
            Assert.StartsWith("window @(500,300 340x280)", next[2]);
            Assert.Contains("Food Breakdown Panel X = 300", File.ReadAllText(run.CfgPath));
        }

        [Fact]
        public void ThePukeButtonArmsThenEmptiesTheStomachAndTheArmLapses()
        {
            using var run = new HostRun();
            // Commands in order: three foods are eaten; Puke arms the button; after 3.1 s the arm
            // has lapsed; a second click arms it again; Really empties the stomach; 2.5 s later
            // the vfx is gone; then one carrot is puked alone.
            string output = run.Run(
                "eat CookedMeat 2", "eat Carrot", "key F8", "wait 0.1", "gui",
                "click Puke", "wait 0.1", "gui", "wait 3.1", "gui",
                "click Puke", "wait 0.1", "stats",
                "click Really", "wait 0.1", "gui", "stats", "hud",
                "wait 2.5", "stats",
                "eat Carrot", "click Puke", "wait 0.1", "click Really", "wait 0.1");
            string[] g = Guis(output);
            Assert.Contains("button 'Puke' @(546,76 53x27) size=15 bold color=(0.62,0.78,0.36)", g[0]);
            // When armed, the button widens to the left; both versions end at x 599 (546 + 53 and
            // 422.25 + 176.75).
            Assert.Contains("button 'Really? Click again' @(422.25,76 176.75x27) size=15 bold color=(0.95,0.35,0.30)", g[1]);
            // Three seconds later the arm has lapsed, and the next click only arms it again.
            Assert.Contains("button 'Puke'", g[2]);
            // Each stats print starts with "health 25/", so the blocks are, in order, before the
            // puke, right after it, and 2.5 s later.
            string[] stats = output.Split("health 25/").Skip(1).ToArray();
            Assert.Equal(3, stats[0].Split('\n').Count(l => l.StartsWith("food ")));

            Assert.Contains("message Center: You puke up all 3 of them.", output);
            Assert.Contains("label 'An empty stomach is no way to live.'", g[3]);
            Assert.DoesNotContain("Puke", g[3]);
            Assert.DoesNotContain("food ", stats[1]);
            Assert.Contains("attached vfx_Puke(Clone)", stats[1]);
            // Puking empties the stomach, but the lifetime counts keep all three foods.
            Assert.Contains("data Fatty.FoodLifetimeCounts = CookedMeat=2,Carrot=1", stats[1]);
            Assert.Contains("damage flashes 1", output);
            // The effect is removed again by the plug-in's coroutine.
            Assert.DoesNotContain("attached", stats[2]);
            Assert.Contains("message Center: You puke it back up.", output);

            // With the setting off there is no button.
            run.Set("2 - Core", "Allow Puke Button", "false");
            // A new start with the setting off shows the stomach without a Puke button.
            string[] off = Guis(run.Run("eat CookedMeat", "key F8", "wait 0.1", "gui"));
            Assert.Contains("Cooked boar meat", off[0]);
            Assert.DoesNotContain("Puke", off[0]);
        }
    }
}
