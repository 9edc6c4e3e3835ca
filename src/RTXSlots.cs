/*
 * Keeps SlotCount named settings snapshots in one JSON file, written with RTXSettings.Json so
 * enums are stored as names. Load repairs whatever the file holds into exactly SlotCount non-null,
 * named slots, and SaveTo and Clear rewrite the whole file straight away. Snapshots go in and come
 * out as clones, so edits to the live settings never reach a stored one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GBRTX;

// 10 user-named slots that each hold a complete settings blob. Clicking a slot's name lets you rename it;
// "Save" stores the current settings into the slot, "Load" pulls them back, "Clear" empties it.
public class RTXSlots
{
    public const int SlotCount = 10;

    public class Slot
    {
        public string Name { get; set; }
        public DateTime? SavedAt { get; set; }
        public RTXSettings? Settings { get; set; }
        [JsonIgnore] public bool IsEmpty => Settings == null;
    }

    public List<Slot> Slots { get; set; } = new();
    public Slot this[int i] => Slots[i];

    private static string FilePath => Path.Combine(MelonLoader.Utils.MelonEnvironment.UserDataDirectory, "GBRTX_Slots.json");

    private static string DefaultName(int i) => $"Slot {i + 1}";

    public void SaveTo(int i, RTXSettings current)
    {
        // i must lie in 0 to SlotCount-1, and Load guarantees those entries exist; any other index
        // throws.
        var slot = Slots[i];
        slot.Settings = current.Clone();
        // Snapshots always store Enabled as off, so a slot keeps only the look and not the on/off
        // state.
        slot.Settings.Enabled = false;
        slot.SavedAt = DateTime.Now;
        // A renamed slot keeps its name; only a blank name becomes a default, e.g. "Slot 4" for
        // index 3.
        if (string.IsNullOrWhiteSpace(slot.Name)) slot.Name = DefaultName(i);
        Save();
    }

    /// <summary>
    /// Returns null for an empty slot, otherwise a fresh copy the caller may change freely.
    /// </summary>
    public RTXSettings? LoadFrom(int i) => Slots[i].Settings?.Clone();

    public void Clear(int i)
    {
        Slots[i] = new Slot { Name = DefaultName(i) };
        Save();
    }

    public static RTXSlots Load()
    {
        RTXSlots? slots = null;
        try
        {
            if (File.Exists(FilePath))
                slots = JsonSerializer.Deserialize<RTXSlots>(File.ReadAllText(FilePath), RTXSettings.Json);
        }
        catch (Exception ex) { Mod.Logger.Warning($"Couldn't read {FilePath}, starting with empty slots ({ex.Message})"); }

        slots ??= new RTXSlots();
        slots.Slots ??= new List<Slot>();
        while (slots.Slots.Count < SlotCount) slots.Slots.Add(new Slot());
        // For example, a file with 12 slots keeps the first 10, and one with 3 gets 7 empty slots
        // appended.
        if (slots.Slots.Count > SlotCount) slots.Slots.RemoveRange(SlotCount, slots.Slots.Count - SlotCount);

        for (int i = 0; i < SlotCount; i++)
        {
            slots.Slots[i] ??= new Slot();
            if (string.IsNullOrWhiteSpace(slots.Slots[i].Name)) slots.Slots[i].Name = DefaultName(i);
        }
        return slots;
    }

    public void Save()
    {
        try
        {
            Directory.CreateDirectory(MelonLoader.Utils.MelonEnvironment.UserDataDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, RTXSettings.Json));
        }
        catch (Exception ex) { Mod.Logger.Warning($"Couldn't save {FilePath} ({ex.Message})"); }
    }
}
