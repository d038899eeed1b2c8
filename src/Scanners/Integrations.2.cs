/*
 * When a particular cooking plugin is loaded, registers its food prefab names under this mod's
 * Meat, Fish and Sweet categories and flags its drink prefabs, all through CategoryManager.
 * Nothing is registered when that plugin is absent. The category strings are spelled exactly like
 * the constants FoodMilestones uses for its counters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fatty.Scanners
{
    public static class Integrations
    {
        /// <summary>
        /// Because this is an expression-bodied property, the check runs again on every access, and
        /// it matches only this exact plugin id string.
        /// </summary>
        public static bool IsValheimCuisineInstalled => PluginLookup.IsLoaded("ModAuthor.ValheimCuisine");

        /// <summary>
        /// The whole mapping sits behind one detection check, so without the plugin this call does
        /// nothing at all. Calling it again sends every registration again.
        /// </summary>
        public static void MapHardcodedIntegrations(Dictionary<string, List<string>> categories)
        {
            // No Vegetable or Eitr names are registered here, so those categories get nothing from
            // this integration.
            if (IsValheimCuisineInstalled)
            {
                // Written once per call in which the plugin is detected, before the first
                // registration.
                FattyPlugin.Instance.Log.LogInfo("Valheim Cuisine detected! Injecting hardcoded categories...");
                // Each call pairs one exact prefab name with a category name. Meat is the category
                // FoodMilestones.CarryWeightBonus turns into carry weight, and its tier-2 perk is
                // described as a Sword & Axe skill bonus.
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_NeckSoup");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_ForestSkewer");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_TrollStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_BoarStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_NeckStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_SmokedBearStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_FensalirSkause");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_BloodyBroth");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_TrollJerky");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_ColdCuredNeck");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_YdalirSkause");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_UlvTailStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_HatchlingSoup");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_LoxJerky");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_NeckBarleyStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_AlfablotStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_JarnbjornStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_HareJerky");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_TrollAspic");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_ChickenStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_HareStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_DvergrMageBroth");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_MorgenJerky");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_Biksemad");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_BonemawStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_VarangianStew");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_BonemawChowder");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_SerpentChowder");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_LyngbakrChowder");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_RegalPorridge");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_FolkvangrNattmal");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_WolfWraps");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_DvergrDagmal");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_Bacon");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_SmokedBoarHam");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_SmokedDrakeHeart");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_BoarHam");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_BonemawHakarl");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_Hakarl");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_UncuredWolfSalami");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_PickledEntrails");
                Configuration.CategoryManager.AddHardcodedCategory("Meat", "VC_UnfermentedPickledEntrails");

                // Fish is the category that, in FoodMilestones, changes no stat directly; its
                // tiers only go to MilestonePerks.Sync and are described as swim speed and swim
                // stamina.
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_PikeFillets");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_PerchSteak");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_BloodmoonStew");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_GrouperPottage");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_CrispyPuffers");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_DeepNorthRagout");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_MunarvagrSkause");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_JomsvikingStew");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_Gravlaks");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_HighlanderDagmal");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_Stockfish");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_PickledHerring");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_UnfermentedPickledHerring");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_UnfermentedRakfisk");
                Configuration.CategoryManager.AddHardcodedCategory("Fish", "VC_UnfermentedLutefisk");

                // Sweet is the category whose tiers FoodMilestones.StaminaBonus turns into flat
                // stamina, with a stamina-regen perk at tier 2.
                Configuration.CategoryManager.AddHardcodedCategory("Sweet", "VC_EctoplasmSoup");
                Configuration.CategoryManager.AddHardcodedCategory("Sweet", "VC_Lefse");
                Configuration.CategoryManager.AddHardcodedCategory("Sweet", "VC_Multekrem");
                Configuration.CategoryManager.AddHardcodedCategory("Sweet", "VC_CreamBastarde");
                Configuration.CategoryManager.AddHardcodedCategory("Sweet", "VC_Blodplattar");
                Configuration.CategoryManager.AddHardcodedCategory("Sweet", "VC_FruitBowl");
                Configuration.CategoryManager.AddHardcodedCategory("Sweet", "VC_HerbalRemedy");
                
                // Drinks are flagged by prefab name alone with no category, so this method adds
                // none of them to Meat, Fish or Sweet.
                Configuration.CategoryManager.MarkHardcodedDrink("VC_PerryBroth");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_GlowingStew");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_PerryPorridge");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_MistyFondue");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_Bragafull");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_PeasantDagmal");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_VarangianDagmal");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_SpicedPerry");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_ShroomBeer");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_UnfermentedSpicedPerry");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_Blaand");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_FulingBeer");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_FulingBlaand");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_Booze");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_Tunnelrumbler");
                Configuration.CategoryManager.MarkHardcodedDrink("VC_Nogginfog");
            }
        }
    }
}
