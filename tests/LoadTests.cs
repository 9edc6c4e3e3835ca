using GBRTX;
using Il2CppInterop.Runtime.Injection;
using MelonLoader;
using UnityEngine;
using Xunit;

public class LoadTests : Play
{
    [Fact]
    public void LoadedModLogsAndKeepsOneHostAcrossScenes()
    {
        Assert.Contains("[GB RTX] GB RTX 1.0.0 loaded.", Log.ToString());
        Host.Frame();
        GameObject host = ModHost!;
        Assert.NotNull(host.GetComponent<RTXController>());

        Game.LoadScene("Arena");
        Host.Frame();
        Assert.Single(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "[Mod] RTX");
        Assert.True(ModHost == host);
    }
}
