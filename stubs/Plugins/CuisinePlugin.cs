/*
 * Stand-in for the cuisine add-on (GUID "XutzBR.ValheimCuisine"). Fatty reads nothing from it but
 * its presence in Chainloader.PluginInfos.
 */
using BepInEx;

namespace Plugins
{
    [BepInPlugin(PluginGUID, "Cuisine", "1.0.0")]
    public class CuisinePlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "XutzBR.ValheimCuisine";
    }
}
