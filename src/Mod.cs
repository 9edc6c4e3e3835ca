using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(GBRTX.Mod), GBRTX.MyModInfo.Name, GBRTX.MyModInfo.Version, GBRTX.MyModInfo.Author)]

namespace GBRTX;

/// <summary>
/// Entry point. Registers the controller type with the IL2CPP runtime and keeps
/// one instance of it alive on its own host object, which survives scene loads
/// (hideFlags=DontUnloadUnusedAsset).
/// </summary>
public class Mod : MelonMod
{
    private const string HostName = "[Mod] RTX";
    private GameObject host;
    private bool registered;

    public static MelonLogger.Instance Logger => Melon<Mod>.Logger;

    public override void OnInitializeMelon()
    {
        try
        {
            // Injection has to happen before any AddComponent<RTXController> call; without it the
            // IL2CPP side has no such class and adding the component fails.
            Il2CppInterop.Runtime.Injection.ClassInjector.RegisterTypeInIl2Cpp<RTXController>();
            registered = true;
        }
        catch (System.Exception e)
        {
            LoggerInstance.Error("Couldn't register RTXController: " + e);
            return;
        }

        LoggerInstance.Msg("GB RTX 1.0.0 loaded. F10 toggles, F11 hides the bar.");
    }

    public override void OnSceneWasInitialized(int buildIndex, string sceneName)
    {
        SpawnHost();
    }

    public override void OnUpdate()
    {
        // OnSceneWasInitialized is the normal path; this covers the case where
        // the host has gone missing (or was never created) and retries each
        // frame until it is back.
        if (registered && host == null)
            SpawnHost();
    }

    private void SpawnHost()
    {
        // Skipped when registration failed, so a failed OnInitializeMelon leaves the mod inert
        // instead of retrying each frame.
        if (!registered || host != null)
            return;

        // If a host with the controller already exists, just adopt it.
        var existing = GameObject.Find(HostName);
        // A same-named object lacking the controller is not adopted; a fresh host is created
        // beside it.
        if (existing != null && existing.GetComponent<RTXController>() != null)
        {
            host = existing;
            return;
        }

        host = new GameObject(HostName);
        host.hideFlags = HideFlags.DontUnloadUnusedAsset;
        // DontDestroyOnLoad keeps the host across scene loads, so later OnSceneWasInitialized
        // calls return early while host is non-null.
        UnityEngine.Object.DontDestroyOnLoad(host);
        host.AddComponent<RTXController>();
    }
}
