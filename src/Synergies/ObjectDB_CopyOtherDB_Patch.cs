/*
 * After ObjectDB.CopyOtherDB finishes, the three registrations run in turn against that same
 * database, all inside a single try block.
 */
namespace Fatty.Synergies
{
    using HarmonyLib;
    using Fatty.Patches;

    /// <summary>
    /// Registers the synergy, drink and milestone status effects whenever ObjectDB.CopyOtherDB() runs.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    public static class ObjectDB_CopyOtherDB_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(ObjectDB __instance)
        {
            try
            {
                // An exception here skips the drink and milestone registrations below, and the
                // catch only logs it.
                SynergyEffects.Register(__instance);
                DrinkBuffs.Register(__instance);
                Progression.MilestonePerks.Register(__instance);
            }
            catch (System.Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Synergy Registration (ObjectDB.CopyOtherDB). Reason: {ex}");
            }
        }
    }
}
