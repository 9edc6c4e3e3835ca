/*
 * These tests drive the ten named slots in the settings window and check the slot file. Each slot
 * has a name field, Save, Load and Clear. The slot file keeps each name and the saved settings, or
 * null once cleared. A slot file that is missing entries, has too many, or holds blank names is
 * turned into exactly ten usable slots.
 */
using System.Text.Json;
using Xunit;

public class SlotTests : Play
{
    private JsonElement Slot(int i) => Json("GBRTX_Slots.json").GetProperty("Slots")[i];

    /// <summary>
    /// Text of every drawn text field in drawing order; in the window these are the slot names.
    /// </summary>
    private static string Names() => string.Join(",", UnityEngine.GUI.Drawn.Where(c => c.Kind == "TextField").Select(c => c.Text));

    [Fact]
    public void SlotsAreRenamedSavedLoadedAndCleared()
    {
        F10();
        Click("▼");
        Click("Slot 2", "TextField");
        UnityEngine.Host.Type("Night");
        UnityEngine.Host.Frame();
        // nth 1 is the second slot's Save, matching the renamed field.
        Click("Save", nth: 1);
        Assert.NotNull(Find("Saved to \"Night\"", "Label"));
        Assert.Equal("Night", Slot(1).GetProperty("Name").GetString());
        // The mod is on, yet the slot stores Enabled false, and loading it leaves the bar ON.
        Assert.False(Slot(1).GetProperty("Settings").GetProperty("Enabled").GetBoolean());

        Click("Photoreal");
        Click("Load", nth: 1);
        Assert.NotNull(Find("ON  ·  High"));
        Assert.True(Highlighted(Find("Load", nth: 1)));

        Click("Clear", nth: 1);
        Assert.NotNull(Find("Cleared \"Night\"", "Label"));
        Assert.Equal("Slot 2", Slot(1).GetProperty("Name").GetString());
        // Clearing restores the default name and stores null settings.
        Assert.Equal(JsonValueKind.Null, Slot(1).GetProperty("Settings").ValueKind);
    }

    [Fact]
    public void LoadAndClearDoNothingOnAnEmptySlot()
    {
        UnityEngine.Host.Frame();
        Click("▼");
        Click("Photoreal");
        Click("Load");
        Click("Clear");
        Assert.True(Highlighted(Find("Photoreal")));
        // Load and Clear on an empty slot change nothing and write no slot file.
        Assert.False(Saved("GBRTX_Slots.json"));
    }

    [Fact]
    public void BlankNameIsSavedAsSlotN()
    {
        UnityEngine.Host.Frame();
        Click("▼");
        Click("Slot 3", "TextField");
        // A name of only spaces is saved as the slot's default name.
        UnityEngine.Host.Type("  ");
        UnityEngine.Host.Frame();
        Click("Save", nth: 2);
        Assert.Equal("Slot 3", Slot(2).GetProperty("Name").GetString());
    }

    [Theory]
    [InlineData("{\"Slots\": null}", "Slot 1,Slot 2,Slot 3")]
    [InlineData("{\"Slots\": [null, {\"Name\": \" \"}, {\"Name\": \"Keep\"}]}", "Slot 1,Slot 2,Keep")]
    [InlineData("{\"Slots\": [{}, {}, {}, {}, {}, {}, {}, {}, {}, {}, {\"Name\": \"Eleventh\"}]}", "Slot 1,Slot 2,Slot 3")]
    public void SlotFileIsMadeTenUsableSlots(string file, string firstNames)
    {
        Write(file, "GBRTX_Slots.json");
        UnityEngine.Host.Frame();
        Click("▼");
        Assert.StartsWith(firstNames + ",", Names());
        Assert.EndsWith(",Slot 10", Names());
        Assert.Equal(10, Names().Split(',').Length);
        Click("Save");
        Assert.Equal(10, Json("GBRTX_Slots.json").GetProperty("Slots").GetArrayLength());
    }
}
