/*
 * Stand-in for the food-duration-multiplier add-on (GUID "examplemodder.FoodDurationMultiplier"),
 * which Fatty defers to when it is loaded. It holds only what Fatty reads from it by reflection:
 * public static config entries whose Value is read. They are bound in Awake, in the add-on's own
 * .cfg file (BepInEx/config/examplemodder.FoodDurationMultiplier.cfg), so a user sets them there.
 */
using BepInEx;
using BepInEx.Configuration;

namespace Plugins
{
    [BepInPlugin(PluginGUID, "FoodDurationMultiplier", "1.0.0")]
    public class FoodDurationMultiplierPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "examplemodder.FoodDurationMultiplier";

        public static ConfigEntry<float> _durationMultiplier;
        public static ConfigEntry<float> _foodHealthBenefits;
        public static ConfigEntry<float> _foodStaminaBenefits;
        public static ConfigEntry<float> _foodEitrBenefits;
        public static ConfigEntry<int> _enableDegrade;

        private void Awake()
        {
            _durationMultiplier = Config.Bind("General", "Duration Multiplier", 1f,
                "How many times longer every food lasts.");
            _foodHealthBenefits = Config.Bind("Benefits", "Health Benefits", 100f,
                "Percent of a food's health that it gives.");
            _foodStaminaBenefits = Config.Bind("Benefits", "Stamina Benefits", 100f,
                "Percent of a food's stamina that it gives.");
            _foodEitrBenefits = Config.Bind("Benefits", "Eitr Benefits", 100f,
                "Percent of a food's eitr that it gives.");
            _enableDegrade = Config.Bind("Benefits", "Enable Degrade", 0,
                new ConfigDescription("1 = food benefits degrade over the food's time instead of the percentages above; 0 = off.",
                    new AcceptableValueRange<int>(0, 1)));
        }
    }
}
