/*
 * Builds a lowercase word set from item names and uses it to answer two questions: whether any
 * word is a drink keyword, and which diet group's keywords match first. The groups are checked as
 * Meat, Fish, Sweet, Produce and, last, the plain cooking words.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Fatty.Scanners
{
    // Names are split into lowercase words (camel-case aware) and matched against keyword sets.
    // Plurals match their singular keyword, and a keyword of at least MinSuffixLength letters
    // also matches as the tail of a compound word ("Wolfmeat" -> "meat").
    internal static class FoodWordClassifier
    {
        private const int MinSuffixLength = 4;

        /// <summary>
        /// The first branch takes an optional capital plus a lowercase or digit run; the second
        /// takes an all-caps run not followed by lowercase. So "VC_NeckSoup" gives "VC", "Neck",
        /// "Soup", "BBQSauce" gives "BBQ", "Sauce", and underscores and other symbols are dropped.
        /// </summary>
        private static readonly Regex WordSplitter = new Regex(
            @"[A-Z]?[a-z0-9]+|[A-Z0-9]+(?![a-z])", RegexOptions.Compiled);

        /// <summary>
        /// Drink matching never uses the compound-tail rule, so compounds such as "shroomshake" and
        /// "meadnog" are listed in full rather than caught through "shake" or "mead".
        /// </summary>
        private static readonly HashSet<string> DrinkWords = new HashSet<string>
        {
            "tea", "coffee", "mead", "ale", "drink", "meadnog", "alenog", "shake", "smoothie", "shroomshake",
            "beer", "brew", "booze", "perry", "blaand", "nog", "cider", "juice", "infusion", "wine", "mjod",
            "grog", "elixir", "tonic", "draught", "wort"
        };

        /// <summary>
        /// Meat is tested first, so a name that carries both a meat word and a sweet word, like
        /// "HoneyHam", becomes Meat.
        /// </summary>
        private static readonly HashSet<string> MeatWords = new HashSet<string>
        {
            "meat", "meatball", "steak", "pork", "sausage", "meatbug", "boar", "svin", "deer", "wolf", "lox",
            "neck", "serpent", "troll", "bear", "hare", "chicken", "fowl", "fowler", "poultry", "egg", "seeker",
            "asksvin", "volture", "bonemaw", "drake", "kraken", "ham", "jerky", "salami", "bacon", "entrails",
            "heart", "liver", "ribs", "larva", "morgen", "ulv", "hakarl", "tentacle"
        };

        // Cooking words that count as Meat only when nothing more specific matched.
        private static readonly HashSet<string> MeatPreparationWords = new HashSet<string>
        {
            "stew", "broth", "roast", "goulash", "ragout", "patty"
        };

        private static readonly HashSet<string> FishWords = new HashSet<string>
        {
            "fish", "salmon", "magmafish", "perch", "pike", "trout", "herring", "lutefisk", "rakfisk",
            "stockfish", "gravlaks", "puffer", "grouper", "tetra", "hafgufa", "anglerfish", "cod", "tuna", "eel"
        };

        private static readonly HashSet<string> SweetWords = new HashSet<string>
        {
            "cake", "sweet", "honey", "cookie", "jam", "jelly", "marmalade", "preserve", "compote", "pie", "tart",
            "krem", "candy", "sugar", "syrup", "caramel", "toffee", "fudge", "marzipan", "pudding", "custard",
            "dessert", "muffin", "biscuit", "chocolate", "waffle", "pancake", "sorbet", "eyescream", "icecream"
        };

        /// <summary>
        /// Tested before the cooking words, so "CarrotStew" is Produce while a bare "Stew" falls
        /// through to Meat.
        /// </summary>
        private static readonly HashSet<string> ProduceWords = new HashSet<string>
        {
            "berry", "berries", "turnip", "carrot", "onion", "mushroom", "shroom", "magecap", "vegetable",
            "veggies", "greens", "root", "beetroot", "beet", "barley", "flax", "seed", "salad", "cabbage", "leek",
            "herb", "herbal", "bread", "porridge", "dumpling", "omelette", "potato", "pickled", "sap", "fern",
            "dandelion", "thistle", "nettle", "kale", "spinach", "asparagus", "truffle", "pea", "bean", "corn",
            "squash", "pumpkin", "fruit", "apple", "pear", "plum", "grape", "fig", "melon", "cherry", "peach",
            "apricot", "citrus", "lemon", "orange", "banana", "rhubarb", "currant"
        };

        // Keywords that never match as the tail of a longer word.
        private static readonly HashSet<string> SuffixExcluded = new HashSet<string> { "drake", "bear" };

        /// <summary>
        /// Null or empty sources are skipped, and the set drops repeats, so a word found in both
        /// names counts once.
        /// </summary>
        internal static HashSet<string> SplitWords(params string[] sources)
        {
            var words = new HashSet<string>();
            if (sources == null) return words;
            foreach (var source in sources)
            {
                if (string.IsNullOrEmpty(source)) continue;
                foreach (Match match in WordSplitter.Matches(source))
                    words.Add(match.Value.ToLowerInvariant());
            }
            return words;
        }

        // Exact match, or a plural ("-ies", "-es", "-s") of a keyword.
        private static bool MatchesWord(HashSet<string> keywords, string word)
        {
            // Plural forms are tried in turn: "cherries" matches "cherry", "peaches" matches
            // "peach", and "cakes" fails the "es" step ("cak") but matches "cake" by dropping the
            // final "s".
            if (keywords.Contains(word)) return true;
            if (word.Length < 2 || word[word.Length - 1] != 's') return false;
            if (word.Length > 3 && word.EndsWith("ies", StringComparison.Ordinal)
                && keywords.Contains(word.Substring(0, word.Length - 3) + "y"))
                return true;
            if (word.Length > 2 && word.EndsWith("es", StringComparison.Ordinal)
                && keywords.Contains(word.Substring(0, word.Length - 2)))
                return true;
            return keywords.Contains(word.Substring(0, word.Length - 1));
        }

        private static bool Matches(HashSet<string> words, HashSet<string> keywords, bool allowSuffix = true)
        {
            foreach (var word in words)
            {
                if (MatchesWord(keywords, word)) return true;
            }
            if (!allowSuffix) return false;

            foreach (var word in words)
            {
                foreach (var keyword in keywords)
                {
                    // The tail rule needs a keyword of four or more letters and a strictly longer
                    // word. So "wolfmeat" matches "meat", "magpie" does not match the three-letter
                    // "pie", and "drake" and "bear" match only as whole words or plurals.
                    if (keyword.Length >= MinSuffixLength && word.Length > keyword.Length
                        && !SuffixExcluded.Contains(keyword)
                        && word.EndsWith(keyword, StringComparison.Ordinal))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when nothing matches; the scanner then applies its own drink default or
        /// Unknown.
        /// </summary>
        internal static string ClassifyDiet(HashSet<string> words)
        {
            if (Matches(words, MeatWords)) return "Meat";
            if (Matches(words, FishWords)) return "Fish";
            if (Matches(words, SweetWords)) return "Sweet";
            if (Matches(words, ProduceWords)) return "Produce";
            if (Matches(words, MeatPreparationWords)) return "Meat";
            return null;
        }

        internal static bool IsDrink(HashSet<string> words)
        {
            return Matches(words, DrinkWords, false);
        }
    }
}
