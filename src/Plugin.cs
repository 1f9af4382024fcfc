/*
 * This is the BepInEx entry point for the mod. On Awake it keeps the logger, keeps its game object
 * alive across scene loads, registers this assembly's entities with the sideloader and applies
 * every Harmony patch. It turns on the watermark only when that optional plugin has loaded.
 * OnDestroy removes the patches through the same Harmony instance. PInfo holds the identifiers
 * shared by the plugin attribute and that Harmony ID.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using LBoL.ConfigData;
using LBoLEntitySideloader;
using LBoLEntitySideloader.Resource;
using UnityEngine;

namespace StagePractice;

[BepInPlugin(PInfo.GUID, PInfo.Name, PInfo.version)]
[BepInDependency("neo.lbol.frameworks.entitySideloader", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("neo.lbol.tools.watermark", BepInDependency.DependencyFlags.SoftDependency)]
[BepInProcess("LBoL.exe")]
public class BepinexPlugin : BaseUnityPlugin
{
    /// <summary>
    /// This is the same instance as PInfo.harmony, so UnpatchSelf undoes exactly the patches
    /// PatchAll applied under the GUID.
    /// </summary>
    static readonly Harmony harmony = PInfo.harmony;
    internal static new ManualLogSource log;

    internal static TemplateSequenceTable sequenceTable = new();
    internal static IResourceSource embeddedSource = new EmbeddedSource(Assembly.GetExecutingAssembly());
    internal static DirectorySource directorySource = new (PInfo.GUID);
    
    void Awake()
    {
        log = Logger;
        
        //To make sure logger isn't destroyed
        DontDestroyOnLoad(gameObject);
        // HideAndDontSave hides the object from the hierarchy and keeps it from being saved or
        // unloaded with unused assets.
        gameObject.hideFlags = HideFlags.HideAndDontSave;
        
        // Register Entity and patch harmony
        EntityManager.RegisterSelf();
        // PatchAll with no arguments scans the calling assembly for Harmony patch classes.
        harmony.PatchAll();
        
        // Enables watermark
        if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("neo.lbol.tools.watermark"))
            WatermarkWrapper.ActivateWatermark();
    }

    void OnDestroy()
    {
        // Unpatch Harmony if need be
        harmony?.UnpatchSelf();
    }
}

// Util class to reduce chances for exceptions
public static class PInfo
{ 
    public const string GUID = "garlatia.stagepractice";
    public const string Name = "Stage Practice";
    public const string version = "0.9.3";
    public static readonly Harmony harmony = new(GUID); 
}

// To avoid exceptions when no watermark tool is installed
internal class WatermarkWrapper
{
    /// <summary>
    /// NoInlining keeps the AddWatermark reference inside this method. Its assembly is then only
    /// resolved when the call runs, which happens only after the loaded-plugin check in Awake.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static void ActivateWatermark() => AddWatermark.API.ActivateWatermark();
}
