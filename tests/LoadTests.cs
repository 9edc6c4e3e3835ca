/*
 * These tests cover the mod's load and the life of its host object "[Mod] RTX". They check the
 * load message, a single host across scene loads, and a host made again after destruction. They
 * also check that an existing object is adopted only when it carries RTXController, and that a
 * failed registration leaves no host. Tests that need a hand-made setup start the host and load
 * the mod themselves before the first scene event.
 */
using GBRTX;
using Il2CppInterop.Runtime.Injection;
using MelonLoader;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class LoadTests : Play
{
    /// <summary>
    /// Counts every live object with the host's name, so a duplicate host shows up as 2.
    /// </summary>
    private static int Hosts() => Object.FindObjectsOfType<GameObject>().Count(g => g.name == "[Mod] RTX");

    [Fact]
    public void LoadedModLogsAndKeepsOneHostAcrossScenes()
    {
        Assert.Contains("[GB RTX] GB RTX 1.0.0 loaded.", Log.ToString());
        Host.Frame();
        GameObject host = ModHost!;
        Assert.NotNull(host.GetComponent<RTXController>());

        Game.LoadScene("Arena");
        Host.Frame();
        Assert.Equal(1, Hosts());
        // Reference equality: the same object survives the scene load rather than a new one being
        // made.
        Assert.True(ModHost == host);
    }

    [Fact]
    public void FailedRegistrationIsLoggedAndLeavesTheModInert()
    {
        Host.Start();
        // Set before the mod is loaded, so registering RTXController fails.
        ClassInjector.RuntimeRunning = false;
        MelonMod mod = MelonAssembly.LoadMod(typeof(Mod).Assembly);
        mod.OnSceneWasInitialized(0, "Menu");
        Host.Frame();

        Assert.Contains("[GB RTX] [ERROR] Couldn't register RTXController", Log.ToString());
        // Split yields one piece more than there are matches, so this asserts exactly one load
        // message.
        Assert.Equal(1, Log.ToString().Split("loaded.").Length - 1);
        Assert.Equal(0, Hosts());
    }

    [Fact]
    public void MissingHostIsMadeAgainOnUpdate()
    {
        Host.Frame();
        Object.Destroy(ModHost!);
        // Two frames pass after the destroy before a new host is expected.
        Host.Frame();
        Host.Frame();
        Assert.Equal(1, Hosts());
        Assert.NotNull(ModHost!.GetComponent<RTXController>());
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 2)]
    public void ExistingHostIsAdoptedOnlyWithTheController(bool withController, int hosts)
    {
        Host.Start();
        MelonMod mod = MelonAssembly.LoadMod(typeof(Mod).Assembly);
        var existing = new GameObject("[Mod] RTX");
        if (withController)
        {
            existing.AddComponent<RTXController>();
        }
        mod.OnSceneWasInitialized(0, "Menu");
        Assert.Equal(hosts, Hosts());
    }

    [Fact]
    public void DestroyedHostRestoresTheGameAndSavesEverything()
    {
        Host.Frame();
        string game = Game.State();
        F10();
        Click("▼");
        Click("Slot 1", "TextField");
        // The click focused the field with its text selected, so the typed text replaces "Slot 1"
        // in the next frame.
        Host.Type("Mine");
        Host.Frame();

        Object.Destroy(ModHost!);
        // After the host goes, the game is as before, the volume object is gone, and settings and
        // slot names are already on disk without waiting.
        Host.Frame();
        Assert.Equal(game, Game.State());
        Assert.Null(GameObject.Find("[Mod] RTX Volume"));
        Assert.True(Json().GetProperty("Enabled").GetBoolean());
        Assert.Equal("Mine", Json("GBRTX_Slots.json").GetProperty("Slots")[0].GetProperty("Name").GetString());
    }
}
