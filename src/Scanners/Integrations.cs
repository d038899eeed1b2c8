/*
 * When the cuisine add-on's plugin is loaded, pins its dishes to fixed diet groups and marks a set
 * of its dishes as drinks through CategoryManager, before the scanner classifies any item.
 * ProcessItem keeps the category of any prefab CategoryManager reports as hardcoded instead of
 * running the stat, effect and word rules on it.
 */
using System.Collections.Generic;
using Fatty.Configuration;
using BepInEx;

namespace Fatty.Scanners
{
    public static class Integrations
    {
        /// <summary>
        /// Evaluated on every read, so the plugin lookup is repeated each time the property is
        /// used.
        /// </summary>
        public static bool IsValheimCuisineInstalled => PluginLookup.IsLoaded("XutzBR.ValheimCuisine");

        /// <summary>
        /// Called once per scan setup, after the base categories exist and before the item walk; a
        /// setup that stops early because ObjectDB is missing never reaches it.
        /// </summary>
        public static void MapHardcodedIntegrations(Dictionary<string, List<string>> categories)
        {
            // Valheim Cuisine Integration
            if (IsValheimCuisineInstalled)
            {
                // Logged once per scan setup while the add-on is present.
                FattyPlugin.Instance.Log.LogInfo("Valheim Cuisine detected! Injecting hardcoded categories...");

                // Meat based cuisine:
                CategoryManager.AddHardcodedCategory("Meat", "VC_NeckSoup");
                CategoryManager.AddHardcodedCategory("Meat", "VC_ForestSkewer");
                CategoryManager.AddHardcodedCategory("Meat", "VC_TrollStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_BoarStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_NeckStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_SmokedBearStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_FensalirSkause");
                CategoryManager.AddHardcodedCategory("Meat", "VC_BloodyBroth");
                CategoryManager.AddHardcodedCategory("Meat", "VC_TrollJerky");
                CategoryManager.AddHardcodedCategory("Meat", "VC_ColdCuredNeck");
                CategoryManager.AddHardcodedCategory("Meat", "VC_YdalirSkause");
                CategoryManager.AddHardcodedCategory("Meat", "VC_UlvTailStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_HatchlingSoup");
                CategoryManager.AddHardcodedCategory("Meat", "VC_LoxJerky");
                CategoryManager.AddHardcodedCategory("Meat", "VC_NeckBarleyStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_AlfablotStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_JarnbjornStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_HareJerky");
                CategoryManager.AddHardcodedCategory("Meat", "VC_TrollAspic");
                CategoryManager.AddHardcodedCategory("Meat", "VC_ChickenStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_HareStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_DvergrMageBroth");
                CategoryManager.AddHardcodedCategory("Meat", "VC_MorgenJerky");
                CategoryManager.AddHardcodedCategory("Meat", "VC_Biksemad");
                CategoryManager.AddHardcodedCategory("Meat", "VC_BonemawStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_VarangianStew");
                CategoryManager.AddHardcodedCategory("Meat", "VC_BonemawChowder");
                CategoryManager.AddHardcodedCategory("Meat", "VC_SerpentChowder");
                CategoryManager.AddHardcodedCategory("Meat", "VC_LyngbakrChowder");
                CategoryManager.AddHardcodedCategory("Meat", "VC_RegalPorridge");
                CategoryManager.AddHardcodedCategory("Meat", "VC_FolkvangrNattmal");
                CategoryManager.AddHardcodedCategory("Meat", "VC_WolfWraps");
                CategoryManager.AddHardcodedCategory("Meat", "VC_DvergrDagmal");
                // Preserved meats:
                CategoryManager.AddHardcodedCategory("Meat", "VC_Bacon");
                CategoryManager.AddHardcodedCategory("Meat", "VC_SmokedBoarHam");
                CategoryManager.AddHardcodedCategory("Meat", "VC_SmokedDrakeHeart");
                CategoryManager.AddHardcodedCategory("Meat", "VC_BoarHam");
                CategoryManager.AddHardcodedCategory("Meat", "VC_BonemawHakarl");
                CategoryManager.AddHardcodedCategory("Meat", "VC_Hakarl");
                CategoryManager.AddHardcodedCategory("Meat", "VC_UncuredWolfSalami");
                CategoryManager.AddHardcodedCategory("Meat", "VC_PickledEntrails");
                CategoryManager.AddHardcodedCategory("Meat", "VC_UnfermentedPickledEntrails");

                // Fish based cuisine:
                CategoryManager.AddHardcodedCategory("Fish", "VC_PikeFillets");
                CategoryManager.AddHardcodedCategory("Fish", "VC_PerchSteak");
                CategoryManager.AddHardcodedCategory("Fish", "VC_BloodmoonStew");
                CategoryManager.AddHardcodedCategory("Fish", "VC_GrouperPottage");
                CategoryManager.AddHardcodedCategory("Fish", "VC_CrispyPuffers");
                CategoryManager.AddHardcodedCategory("Fish", "VC_DeepNorthRagout");
                CategoryManager.AddHardcodedCategory("Fish", "VC_MunarvagrSkause");
                CategoryManager.AddHardcodedCategory("Fish", "VC_JomsvikingStew");
                CategoryManager.AddHardcodedCategory("Fish", "VC_Gravlaks");
                CategoryManager.AddHardcodedCategory("Fish", "VC_HighlanderDagmal");
                CategoryManager.AddHardcodedCategory("Fish", "VC_Stockfish");
                CategoryManager.AddHardcodedCategory("Fish", "VC_PickledHerring");
                CategoryManager.AddHardcodedCategory("Fish", "VC_UnfermentedPickledHerring");
                CategoryManager.AddHardcodedCategory("Fish", "VC_UnfermentedRakfisk");
                CategoryManager.AddHardcodedCategory("Fish", "VC_UnfermentedLutefisk");

                // Sweet foods:
                CategoryManager.AddHardcodedCategory("Sweet", "VC_EctoplasmSoup");
                CategoryManager.AddHardcodedCategory("Sweet", "VC_Lefse");
                CategoryManager.AddHardcodedCategory("Sweet", "VC_Multekrem");
                CategoryManager.AddHardcodedCategory("Sweet", "VC_CreamBastarde");
                CategoryManager.AddHardcodedCategory("Sweet", "VC_Blodplattar");
                CategoryManager.AddHardcodedCategory("Sweet", "VC_FruitBowl");
                CategoryManager.AddHardcodedCategory("Sweet", "VC_HerbalRemedy");

                // Drinks:
                CategoryManager.MarkHardcodedDrink("VC_PerryBroth");
                CategoryManager.MarkHardcodedDrink("VC_GlowingStew");
                CategoryManager.MarkHardcodedDrink("VC_PerryPorridge");
                CategoryManager.MarkHardcodedDrink("VC_MistyFondue");
                CategoryManager.MarkHardcodedDrink("VC_Bragafull");
                CategoryManager.MarkHardcodedDrink("VC_PeasantDagmal");
                CategoryManager.MarkHardcodedDrink("VC_VarangianDagmal");
                CategoryManager.MarkHardcodedDrink("VC_SpicedPerry");
                CategoryManager.MarkHardcodedDrink("VC_ShroomBeer");
                CategoryManager.MarkHardcodedDrink("VC_UnfermentedSpicedPerry");
                CategoryManager.MarkHardcodedDrink("VC_Blaand");
                CategoryManager.MarkHardcodedDrink("VC_FulingBeer");
                CategoryManager.MarkHardcodedDrink("VC_FulingBlaand");
                CategoryManager.MarkHardcodedDrink("VC_Booze");
                CategoryManager.MarkHardcodedDrink("VC_Tunnelrumbler");
                CategoryManager.MarkHardcodedDrink("VC_Nogginfog");
            }
        }
    }
}
