/*
 * Stand-in for the loader starting the other add-ons that Fatty looks for (host hook only): each
 * is built the way the loader builds a plug-in, on the manager GameObject through AddComponent,
 * with its PluginInfo put into Chainloader.PluginInfos.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;

namespace Plugins
{
    public static class OtherPlugins
    {
        /// <summary>Host hook: which = "durations" (food-duration-multiplier add-on) or "cuisine".</summary>
        public static PluginInfo Load(string which)
        {
            switch (which)
            {
                case "durations":
                    return Chainloader.LoadPlugin(typeof(FoodDurationMultiplierPlugin));
                case "cuisine":
                    return Chainloader.LoadPlugin(typeof(CuisinePlugin));
                default:
                    throw new ArgumentException("Unknown plug-in '" + which + "' (durations or cuisine).", nameof(which));
            }
        }
    }
}
