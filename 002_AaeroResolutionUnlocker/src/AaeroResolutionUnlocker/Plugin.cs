/*
 * Forces Aaero into fullscreen 1920x1080 through Harmony patches applied when BepInEx calls Awake.
 * Awake stores the plugin and its logger in static fields, which the static patch methods rely on.
 * Two patches set the screen resolution, one before graphical quality updates and one after a
 * resolution component starts. A third overwrites the render size chosen by dynamic render sizing.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using ZenraVik;
using UnityEngine;

namespace AaeroResolutionUnlocker
{
    [BepInPlugin(PluginInfo.PluginGUID, PluginInfo.PluginName, PluginInfo.PluginVersion)]
    [BepInProcess("Aaero.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public static Plugin Instance;
        /// <summary>
        /// Static copy of the base logger, set in Awake; it is null before then.
        /// </summary>
        internal static new ManualLogSource Logger;

        public Plugin()
        {
            base.Logger.LogInfo($"Plugin constructor called");
        }

        public void Awake()
        {
            Instance = this;
            Logger = base.Logger;
            Logger.LogInfo($"Plugin {PluginInfo.PluginGUID} is loaded!");

            // start harmony patches:
            Harmony harmony = new Harmony(PluginInfo.PluginGUID);

            harmony.PatchAll(typeof(ResolutionUnlocker));
        }
    }

    public class ResolutionUnlocker
    {
        /// <summary>
        /// A void prefix does not skip the original, which still runs after it.
        /// </summary>
        [HarmonyPatch(typeof(Platform), "Platform_UpdateGraphicalQuality")]
        [HarmonyPrefix]
        public static void Platform_UpdateGraphicalQuality()
        {
            Screen.SetResolution(1920, 1080, true);
        }

        [HarmonyPatch(typeof(ScreenResolution), "Start")]
        [HarmonyPostfix]
        public static void ScreenResolution_Start()
        {
            Screen.SetResolution(1920, 1080, true);
        }

        [HarmonyPatch(typeof(DynamicRenderSize), "SetNewDimensions")]
        [HarmonyPostfix]
        public static void DynamicRenderSize_SetNewDimensions(DynamicRenderSize __instance, int w, int h)
        {
            Plugin.Logger.LogInfo("Patching Dynamic Render Size");
            // Postfix overwrites whatever size the original computed from w and h.
            __instance.width = 1920;
            __instance.height = 1080;
        }
    }
}
