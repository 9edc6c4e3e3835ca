/*
 * Draws a centred top bar, a scrollable settings panel and a two-tab help window with IMGUI, and
 * drives the renderer from Update every frame. Update lazily loads settings, slots and the
 * renderer, reacts to hotkeys and scene changes, applies or restores the renderer, and flushes
 * pending saves. OnGUI only reads and edits the settings object; edits are marked dirty and
 * written by Update one second after the last change, so a slider drag saves once. The panel and
 * help window share one saved cursor state, which is restored only when both are closed.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace GBRTX;

/// <summary>
/// On-screen bar, settings panel and help window; drives the renderer each frame.
/// </summary>
public class RTXController : MonoBehaviour
{
    /// <summary>
    /// Height of one control row; every Header, Toggle and Slider advances the layout cursor by
    /// this amount.
    /// </summary>
    private const float Row = 24f;
    private const float PanelWidth = 440f;
    private const float LabelWidth = 160f;
    /// <summary>
    /// Width of the right-hand value readout on sliders, also used as the column step between slot
    /// buttons.
    /// </summary>
    private const float ValueWidth = 54f;

    private RTXSettings settings;
    private RTXSlots slots;
    private RTXRenderer rtx;
    /// <summary>
    /// Set by Init once settings, slots and renderer exist; OnGUI and OnDestroy do nothing before
    /// it.
    /// </summary>
    private bool ready;
    private bool panelOpen;
    private bool helpOpen;
    private bool barHidden;
    private int helpTab;
    private Vector2 scroll;
    private Vector2 helpScroll;
    private string lastScene;
    /// <summary>
    /// Pending-save flags paired with the unscaled-time deadlines below; Update writes to disk once
    /// the deadline has passed.
    /// </summary>
    private bool dirty;
    private bool slotsDirty;
    private float saveAt;
    private float slotSaveAt;
    private string status;
    private float statusUntil;
    /// <summary>
    /// True while oldCursorVisible and oldCursorLock hold the cursor state captured before a window
    /// opened.
    /// </summary>
    private bool cursorSaved;
    private bool oldCursorVisible;
    private CursorLockMode oldCursorLock;
    private bool stylesReady;
    private GUIStyle barStyle;
    private GUIStyle panelStyle;
    private GUIStyle titleStyle;
    private GUIStyle onBtn;
    private GUIStyle offBtn;
    private GUIStyle btn;
    private GUIStyle activeBtn;
    private GUIStyle header;
    private GUIStyle label;
    private GUIStyle valueLabel;
    private GUIStyle toggle;
    private GUIStyle textField;
    private GUIStyle dimLabel;
    private GUIStyle statusLabel;
    private GUIStyle helpTitle;
    private GUIStyle helpBody;
    /// <summary>
    /// Scroll content height measured at the end of the previous DrawPanel; the starting value only
    /// covers the first frame.
    /// </summary>
    private float contentHeight = 1600f;
    /// <summary>
    /// Index of the slot whose contents match the current settings, used to highlight its Load
    /// button; -1 means none.
    /// </summary>
    private int loadedSlot = -1;

    /// <summary>
    /// Only passes the pointer to the base class; all setup is deferred to Init on the first
    /// Update.
    /// </summary>
    public RTXController(IntPtr ptr) : base(ptr)
    {
    }

    /// <summary>
    /// Idempotent lazy setup, called at the top of every Update so the first frame loads
    /// everything.
    /// </summary>
    private void Init()
    {
        if (ready)
        {
            return;
        }

        settings = RTXSettings.Load();
        slots = RTXSlots.Load();
        rtx = new RTXRenderer();
        ready = true;
    }

    public void Update()
    {
        Init();
        Hotkeys();

        // lastScene starts null, so this fires on the first frame as well as on every later scene
        // switch, before Apply runs for that frame.
        string scene = SceneManager.GetActiveScene().name;
        if (scene != lastScene)
        {
            lastScene = scene;
            rtx.OnSceneChanged();
        }

        if (settings.Enabled)
        {
            // A failing Apply is not retried every frame: SetEnabled(false) restores the renderer
            // and persists the off state.
            try
            {
                rtx.Apply(settings);
            }
            catch (Exception ex)
            {
                Mod.Logger.Error("Apply failed, turning RTX off: " + ex);
                SetEnabled(false);
            }
        }
        else if (rtx.Active)
        {
            rtx.Restore();
        }

        // Reasserted every frame because other code may hide or lock the cursor while a window is
        // open.
        if (panelOpen || helpOpen)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        if (slotsDirty && Time.unscaledTime >= slotSaveAt)
        {
            slots.Save();
            slotsDirty = false;
        }

        if (dirty && Time.unscaledTime >= saveAt)
        {
            settings.Save();
            dirty = false;
        }
    }

    /// <summary>
    /// Closing both windows here puts the cursor back to its saved state. Settings are saved
    /// unconditionally, slots only if a name edit is still pending.
    /// </summary>
    public void OnDestroy()
    {
        if (!ready)
        {
            return;
        }

        ClosePanel();
        CloseHelp();
        rtx.Destroy();
        settings.Save();
        if (slotsDirty)
        {
            slots.Save();
        }
    }

    /// <summary>
    /// Keyboard.current is null when no keyboard is present, so hotkeys are skipped that frame.
    /// </summary>
    private void Hotkeys()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null)
        {
            return;
        }

        if (keyboard.f10Key.wasPressedThisFrame)
        {
            SetEnabled(!settings.Enabled);
        }

        if (keyboard.f11Key.wasPressedThisFrame)
        {
            // Hiding the bar also closes both windows, so the cursor is released and OnGUI then
            // draws nothing.
            barHidden = !barHidden;
            if (barHidden)
            {
                ClosePanel();
                CloseHelp();
            }
        }
    }

    /// <summary>
    /// Turning off restores the renderer right away rather than waiting for Update.
    /// </summary>
    private void SetEnabled(bool on)
    {
        settings.Enabled = on;
        if (!on)
        {
            rtx.Restore();
        }

        MarkDirty();
        Mod.Logger.Msg(on ? "RTX on" : "RTX off");
    }

    /// <summary>
    /// Each call pushes the deadline one second past now, so continuous edits postpone the write
    /// until they stop.
    /// </summary>
    private void MarkDirty()
    {
        dirty = true;
        saveAt = Time.unscaledTime + 1f;
    }

    /// <summary>
    /// Replaces the whole settings object but carries over the on/off state, so picking a preset
    /// never toggles the effect; no slot matches afterwards.
    /// </summary>
    private void UsePreset(RTXSettings.Preset preset)
    {
        bool enabled = settings.Enabled;
        settings = RTXSettings.FromPreset(preset);
        settings.Enabled = enabled;
        loadedSlot = -1;
        MarkDirty();
    }

    /// <summary>
    /// Opening one window closes the other by clearing its flag directly, leaving the cursor state
    /// captured by whichever opened first.
    /// </summary>
    private void OpenPanel()
    {
        if (panelOpen)
        {
            return;
        }

        GrabCursor();
        helpOpen = false;
        panelOpen = true;
    }

    private void ClosePanel()
    {
        if (!panelOpen)
        {
            return;
        }

        panelOpen = false;
        ReleaseCursor();
    }

    private void OpenHelp()
    {
        if (helpOpen)
        {
            return;
        }

        GrabCursor();
        panelOpen = false;
        helpOpen = true;
    }

    private void CloseHelp()
    {
        if (!helpOpen)
        {
            return;
        }

        helpOpen = false;
        ReleaseCursor();
    }

    /// <summary>
    /// Captures the cursor only once per open session; a second window opening does not overwrite
    /// the original state.
    /// </summary>
    private void GrabCursor()
    {
        if (cursorSaved)
        {
            return;
        }

        oldCursorVisible = Cursor.visible;
        oldCursorLock = Cursor.lockState;
        cursorSaved = true;
    }

    /// <summary>
    /// Restores only when neither window is open and a state was captured, so switching between
    /// panel and help keeps the cursor free.
    /// </summary>
    private void ReleaseCursor()
    {
        if (panelOpen || helpOpen || !cursorSaved)
        {
            return;
        }

        Cursor.visible = oldCursorVisible;
        Cursor.lockState = oldCursorLock;
        cursorSaved = false;
    }

    /// <summary>
    /// GUI.depth -1000 makes this draw above OnGUI scripts with higher depth.
    /// </summary>
    public void OnGUI()
    {
        if (!ready || barHidden)
        {
            return;
        }

        Styles();
        GUI.depth = -1000;

        // Bar is 360 wide and centred; on a 1920-wide screen its x is (1920 - 360) / 2 = 780.
        Rect bar = new Rect((Screen.width - 360f) * 0.5f, 6f, 360f, 36f);
        GUI.Box(bar, "", barStyle);
        GUI.Label(new Rect(bar.x + 12f, bar.y + 6f, 60f, Row), "RTX", titleStyle);

        string state = settings.Enabled ? $"ON  ·  {settings.CurrentPreset}" : "OFF";
        if (GUI.Button(new Rect(bar.x + 70f, bar.y + 6f, 150f, Row), state, settings.Enabled ? onBtn : offBtn))
        {
            SetEnabled(!settings.Enabled);
        }

        if (GUI.Button(new Rect(bar.xMax - 122f, bar.y + 6f, 52f, Row), "Help", helpOpen ? activeBtn : btn))
        {
            if (helpOpen)
            {
                CloseHelp();
            }
            else
            {
                OpenHelp();
            }
        }

        if (GUI.Button(new Rect(bar.xMax - 64f, bar.y + 6f, 52f, Row), panelOpen ? "▲" : "▼", btn))
        {
            if (panelOpen)
            {
                ClosePanel();
            }
            else
            {
                OpenPanel();
            }
        }

        if (panelOpen)
        {
            DrawPanel(bar);
        }

        if (helpOpen)
        {
            DrawHelp(bar);
        }
    }

    private void DrawPanel(Rect bar)
    {
        // Panel starts 4 below the bar (bar.yMax is 42) and is capped at 640 high; on a 600-high
        // screen it gets 600 - 42 - 20 = 538.
        float height = Mathf.Min(640f, Screen.height - bar.yMax - 20f);
        Rect panel = new Rect((Screen.width - PanelWidth) * 0.5f, bar.yMax + 4f, PanelWidth, height);
        GUI.Box(panel, "", panelStyle);

        Rect view = new Rect(panel.x + 10f, panel.y + 8f, panel.width - 20f, panel.height - 16f);
        // 18 is left for the vertical scrollbar; with the 440 panel the view is 420 and content
        // width 402.
        float width = view.width - 18f;
        scroll = GUI.BeginScrollView(view, scroll, new Rect(0f, 0f, width, contentHeight));

        float y = 0f;
        bool changed = false;
        // A chosen preset is only applied after EndScrollView so the current frame finishes
        // drawing with one consistent settings object.
        RTXSettings.Preset? picked = null;

        Header(ref y, width, "Preset");
        RTXSettings.Preset[] presets =
        {
            RTXSettings.Preset.Shitty, RTXSettings.Preset.Low, RTXSettings.Preset.Medium,
            RTXSettings.Preset.High, RTXSettings.Preset.Ultra, RTXSettings.Preset.Photoreal,
        };
        float presetWidth = (width - 8f) / 3f;
        for (int i = 0; i < presets.Length; i++)
        {
            // Three buttons per row: index 4 lands in column 4 % 3 = 1, row 4 / 3 = 1, i.e. 28
            // below the first row.
            Rect r = new Rect(i % 3 * (presetWidth + 4f), y + i / 3 * 28f, presetWidth, Row);
            if (GUI.Button(r, presets[i].ToString(), settings.CurrentPreset == presets[i] ? activeBtn : btn))
            {
                picked = presets[i];
            }
        }
        // Ceiling division of the count by three gives the number of rows; six presets give (6 +
        // 2) / 3 = 2 rows, 56 high.
        y += (presets.Length + 2) / 3 * 28f;

        if (settings.CurrentPreset == RTXSettings.Preset.Custom)
        {
            GUI.Label(new Rect(0f, y, width, Row), "Custom", label);
        }
        // The row is reserved even when the Custom label is hidden, so the layout does not shift.
        y += Row;

        DrawSlots(ref y, width);

        Header(ref y, width, "Image Quality");
        RTXSettings.Upscaler[] modes = (RTXSettings.Upscaler[])Enum.GetValues(typeof(RTXSettings.Upscaler));
        float modeWidth = (width - 8f) / 3f;
        for (int i = 0; i < modes.Length; i++)
        {
            Rect r = new Rect(i % 3 * (modeWidth + 4f), y + i / 3 * 28f, modeWidth, Row);
            // Clicking the already selected mode does nothing, so it does not switch the preset to
            // Custom.
            if (GUI.Button(r, RTXSettings.UpscalerLabel(modes[i]), settings.UpscaleMode == modes[i] ? activeBtn : btn)
                && settings.UpscaleMode != modes[i])
            {
                settings.UpscaleMode = modes[i];
                changed = true;
            }
        }
        y += (modes.Length + 2) / 3 * 28f;

        // The slider works on a percent copy; for example a RenderScale of 0.75 shows 75, and
        // dragging to 82.4 stores ScreenPercent 82 and switches the upscaler mode to Custom.
        float pct = settings.RenderScale * 100f;
        if (Slider(ref y, width, "Screen %", pct, 10f, 200f, "0'%'", v => pct = v))
        {
            settings.ScreenPercent = Mathf.RoundToInt(pct);
            settings.UpscaleMode = RTXSettings.Upscaler.Custom;
            changed = true;
        }
        // The compound |= always evaluates its right side, so every control is drawn even after an
        // earlier one reported a change; a short-circuit || would skip drawing the rest.
        changed |= Toggle(ref y, width, "Pixelated upscaling", settings.PixelatedUpscale, v => settings.PixelatedUpscale = v);
        changed |= Slider(ref y, width, "FSR sharpness", settings.FsrSharpness, 0f, 1f, "0.00", v => settings.FsrSharpness = v);
        changed |= Toggle(ref y, width, "Anti-aliasing (SMAA)", settings.Antialiasing, v => settings.Antialiasing = v);

        Header(ref y, width, "Ambient Occlusion");
        changed |= Toggle(ref y, width, "Enabled", settings.Ssao, v => settings.Ssao = v);
        changed |= Slider(ref y, width, "Intensity", settings.SsaoIntensity, 0f, 4f, "0.00", v => settings.SsaoIntensity = v);
        changed |= Slider(ref y, width, "Radius", settings.SsaoRadius, 0.05f, 1.5f, "0.00", v => settings.SsaoRadius = v);
        changed |= Slider(ref y, width, "Direct light", settings.SsaoDirectLighting, 0f, 1f, "0.00", v => settings.SsaoDirectLighting = v);
        changed |= IntSlider(ref y, width, "Samples", settings.SsaoSamples, 2, 20, v => settings.SsaoSamples = v);
        changed |= Toggle(ref y, width, "Full resolution", settings.SsaoFullResolution, v => settings.SsaoFullResolution = v);

        Header(ref y, width, "Bloom");
        changed |= Toggle(ref y, width, "Enabled", settings.Bloom, v => settings.Bloom = v);
        changed |= Slider(ref y, width, "Intensity", settings.BloomIntensity, 0f, 10f, "0.00", v => settings.BloomIntensity = v);
        changed |= Slider(ref y, width, "Threshold", settings.BloomThreshold, 0f, 2f, "0.00", v => settings.BloomThreshold = v);
        changed |= Slider(ref y, width, "Scatter", settings.BloomScatter, 0f, 1f, "0.00", v => settings.BloomScatter = v);

        Header(ref y, width, "Colour");
        changed |= Toggle(ref y, width, "ACES tonemapping", settings.AcesTonemapping, v => settings.AcesTonemapping = v);
        changed |= Slider(ref y, width, "Exposure", settings.Exposure, -2f, 3f, "0.00", v => settings.Exposure = v);
        changed |= Slider(ref y, width, "Contrast", settings.Contrast, -100f, 100f, "0", v => settings.Contrast = v);
        changed |= Slider(ref y, width, "Saturation", settings.Saturation, -100f, 100f, "0", v => settings.Saturation = v);
        changed |= Slider(ref y, width, "Temperature", settings.Temperature, -100f, 100f, "0", v => settings.Temperature = v);
        changed |= Slider(ref y, width, "Cinematic grade", settings.CinematicGrade, 0f, 1f, "0.00", v => settings.CinematicGrade = v);

        Header(ref y, width, "Camera");
        changed |= Toggle(ref y, width, "Depth of field", settings.DepthOfField, v => settings.DepthOfField = v);
        changed |= Toggle(ref y, width, "Auto focus", settings.DofAutoFocus, v => settings.DofAutoFocus = v);
        changed |= Slider(ref y, width, "Aperture (f)", settings.DofAperture, 1f, 16f, "0.0", v => settings.DofAperture = v);
        changed |= Slider(ref y, width, "Focal length (mm)", settings.DofFocalLength, 20f, 300f, "0", v => settings.DofFocalLength = v);
        changed |= Slider(ref y, width, "Manual focus (m)", settings.DofManualDistance, 0.5f, 60f, "0.0", v => settings.DofManualDistance = v);
        changed |= Toggle(ref y, width, "Motion blur", settings.MotionBlur, v => settings.MotionBlur = v);
        changed |= Slider(ref y, width, "Blur amount", settings.MotionBlurIntensity, 0f, 1f, "0.00", v => settings.MotionBlurIntensity = v);

        Header(ref y, width, "Lens");
        changed |= Slider(ref y, width, "Vignette", settings.Vignette, 0f, 1f, "0.00", v => settings.Vignette = v);
        changed |= Slider(ref y, width, "Vignette softness", settings.VignetteSmoothness, 0.01f, 1f, "0.00", v => settings.VignetteSmoothness = v);
        changed |= Slider(ref y, width, "Chromatic aberration", settings.ChromaticAberration, 0f, 1f, "0.00", v => settings.ChromaticAberration = v);
        changed |= Slider(ref y, width, "Lens distortion", settings.LensDistortion, -1f, 1f, "0.00", v => settings.LensDistortion = v);
        changed |= Slider(ref y, width, "Film grain", settings.FilmGrain, 0f, 1f, "0.00", v => settings.FilmGrain = v);

        Header(ref y, width, "Atmosphere");
        changed |= Toggle(ref y, width, "Fog", settings.Fog, v => settings.Fog = v);
        changed |= Slider(ref y, width, "Fog density", settings.FogDensity, 0f, 0.08f, "0.0000", v => settings.FogDensity = v);

        Header(ref y, width, "Shadows");
        changed |= Toggle(ref y, width, "Soft shadows", settings.EnhancedShadows, v => settings.EnhancedShadows = v);
        changed |= Slider(ref y, width, "Shadow distance", settings.ShadowDistance, 30f, 300f, "0", v => settings.ShadowDistance = v);
        changed |= Toggle(ref y, width, "No shadows", settings.NoShadows, v => settings.NoShadows = v);

        Header(ref y, width, "Performance / Potato");
        changed |= IntSlider(ref y, width, "Texture blur (0 = off)", settings.TextureMipLimit, 0, 4, v => settings.TextureMipLimit = v);
        changed |= Toggle(ref y, width, "Low detail models", settings.LowDetailModels, v => settings.LowDetailModels = v);
        changed |= IntSlider(ref y, width, "FPS cap (0 = off)", settings.FpsCap, 0, 144, v => settings.FpsCap = v);

        y += 8f;
        float half = (width - 6f) * 0.5f;
        if (GUI.Button(new Rect(0f, y, half, Row), "Reset", btn))
        {
            // Reset goes through the same preset path as the preset buttons, using High.
            picked = RTXSettings.Preset.High;
        }

        if (GUI.Button(new Rect(half + 6f, y, half, Row), "Close", btn))
        {
            ClosePanel();
        }
        y += 30f;

        GUI.Label(new Rect(0f, y, width, Row), "F10 toggle  ·  F11 hide bar", label);
        y += Row;

        // Stored for the next frame's scroll rect, since the total height is only known after
        // every row has been laid out.
        contentHeight = y + 8f;
        GUI.EndScrollView();

        // A preset pick wins over individual edits made in the same frame and skips marking the
        // settings Custom.
        if (picked.HasValue)
        {
            UsePreset(picked.Value);
            return;
        }

        // Any manual edit detaches the settings from both the named preset and the loaded slot.
        if (changed)
        {
            settings.CurrentPreset = RTXSettings.Preset.Custom;
            loadedSlot = -1;
            MarkDirty();
        }
    }

    private void DrawHelp(Rect bar)
    {
        // Width and height are capped at 580 and 600 and shrink to fit the screen with margins.
        float width = Mathf.Min(580f, Screen.width - 20f);
        float height = Mathf.Min(600f, Screen.height - bar.yMax - 20f);
        Rect panel = new Rect((Screen.width - width) * 0.5f, bar.yMax + 4f, width, height);
        GUI.Box(panel, "", panelStyle);
        GUI.Label(new Rect(panel.x + 14f, panel.y + 10f, width - 70f, 26f), "GB RTX Help", helpTitle);

        if (GUI.Button(new Rect(panel.xMax - 42f, panel.y + 10f, 30f, Row), "X", btn))
        {
            // Returns immediately so nothing more of the closed window is drawn this frame.
            CloseHelp();
            return;
        }

        string[] tabs = { "What is this mod?", "How do I use it?" };
        float tabWidth = (width - 34f) * 0.5f;
        for (int i = 0; i < tabs.Length; i++)
        {
            Rect r = new Rect(panel.x + 14f + i * (tabWidth + 6f), panel.y + 44f, tabWidth, 28f);
            // Switching tabs resets the scroll to the top; clicking the active tab changes
            // nothing.
            if (GUI.Button(r, tabs[i], helpTab == i ? activeBtn : btn) && helpTab != i)
            {
                helpTab = i;
                helpScroll = Vector2.zero;
            }
        }

        Rect view = new Rect(panel.x + 14f, panel.y + 82f, width - 22f, height - 94f);
        string text = helpTab == 0 ? RTXHelpText.About : RTXHelpText.Usage;

        // 22 is reserved for the vertical scrollbar, and the wrapped text height is measured at
        // that width so the scroll content fits the text.
        float textWidth = view.width - 22f;
        float textHeight = helpBody.CalcHeight(new GUIContent(text), textWidth);
        helpScroll = GUI.BeginScrollView(view, helpScroll, new Rect(0f, 0f, textWidth, textHeight + 12f));
        GUI.Label(new Rect(0f, 0f, textWidth, textHeight), text, helpBody);
        GUI.EndScrollView();
    }

    private void DrawSlots(ref float y, float w)
    {
        // Each slot gets one 26-high row: name field, saved time, then Save, Load and Clear.
        Header(ref y, w, "Save Slots");

        for (int i = 0; i < RTXSlots.SlotCount; i++)
        {
            RTXSlots.Slot slot = slots[i];
            float x = 0f;

            // The field accepts at most 24 characters; a null name is shown as empty.
            string name = GUI.TextField(new Rect(x, y + 1f, 120f, 22f), slot.Name ?? "", 24, textField);
            if (name != slot.Name)
            {
                // Name edits use their own one-second debounce, separate from the settings save.
                slot.Name = name;
                slotsDirty = true;
                slotSaveAt = Time.unscaledTime + 1f;
            }
            x += 124f;

            string when;
            if (!slot.IsEmpty)
            {
                // A filled slot with no timestamp shows "saved" instead.
                when = slot.SavedAt?.ToString("MM-dd HH:mm") ?? "saved";
            }
            else
            {
                when = "empty";
            }

            GUI.Label(new Rect(x, y, 96f, Row), when, slot.IsEmpty ? dimLabel : label);
            x += 100f;

            if (GUI.Button(new Rect(x, y, 50f, Row), "Save", btn))
            {
                SaveSlot(i);
            }
            x += ValueWidth;

            bool wasEnabled = GUI.enabled;
            // Load and Clear are greyed out for empty slots, combined with any outer disabled
            // state, which is put back after the row.
            GUI.enabled = wasEnabled && !slot.IsEmpty;
            if (GUI.Button(new Rect(x, y, 50f, Row), "Load", loadedSlot == i ? activeBtn : btn))
            {
                LoadSlot(i);
            }

            if (GUI.Button(new Rect(x + ValueWidth, y, 50f, Row), "Clear", btn))
            {
                ClearSlot(i);
            }
            GUI.enabled = wasEnabled;

            y += 26f;
        }

        // Status messages show for three seconds; the row is reserved either way so the sections
        // below do not move.
        if (!string.IsNullOrEmpty(status) && Time.unscaledTime < statusUntil)
        {
            GUI.Label(new Rect(0f, y, w, Row), status, statusLabel);
        }
        y += Row;
    }

    private void SaveSlot(int i)
    {
        // Clearing the flag drops the pending timed name save before the slot is written.
        slotsDirty = false;
        slots.SaveTo(i, settings);
        loadedSlot = i;
        Status("Saved to \"" + slots[i].Name + "\"");
    }

    private void LoadSlot(int i)
    {
        // A null result leaves settings and the highlighted slot untouched.
        RTXSettings loaded = slots.LoadFrom(i);
        if (loaded == null)
        {
            return;
        }

        // Like a preset, a loaded slot keeps the current on/off state.
        loaded.Enabled = settings.Enabled;
        settings = loaded;
        loadedSlot = i;
        MarkDirty();
        Status("Loaded \"" + slots[i].Name + "\"");
    }

    private void ClearSlot(int i)
    {
        // Name is read before Clear so the status message can still show it.
        string name = slots[i].Name;
        slots.Clear(i);
        if (loadedSlot == i)
        {
            loadedSlot = -1;
        }

        Status("Cleared \"" + name + "\"");
    }

    /// <summary>
    /// Messages use unscaled time so they expire even while game time is paused or slowed.
    /// </summary>
    private void Status(string text)
    {
        status = text;
        statusUntil = Time.unscaledTime + 3f;
    }

    private void Header(ref float y, float w, string text)
    {
        // 6 of spacing above plus a full row for the header text.
        y += 6f;
        GUI.Label(new Rect(0f, y, w, Row), text, header);
        y += Row;
    }

    /// <summary>
    /// Returns true and calls the setter only when the user flipped the box, so redraws alone never
    /// mark settings dirty.
    /// </summary>
    private bool Toggle(ref float y, float w, string text, bool value, Action<bool> set)
    {
        bool result = GUI.Toggle(new Rect(4f, y, w - 4f, Row), value, "  " + text, toggle);
        y += Row;
        if (result == value)
        {
            return false;
        }

        set(result);
        return true;
    }

    /// <summary>
    /// Track starts at 164 (LabelWidth + 4) and spans w - 160 - 54 - 8; with w = 402 that is 180
    /// wide. Approximately ignores tiny float differences so an untouched slider reports no change.
    /// </summary>
    private bool Slider(ref float y, float w, string text, float value, float min, float max, string fmt, Action<float> set)
    {
        GUI.Label(new Rect(4f, y, LabelWidth, Row), text, label);
        float result = GUI.HorizontalSlider(new Rect(164f, y + 7f, w - LabelWidth - ValueWidth - 8f, Row), value, min, max);
        GUI.Label(new Rect(w - ValueWidth, y, ValueWidth, Row), result.ToString(fmt), valueLabel);
        y += Row;
        if (Mathf.Approximately(result, value))
        {
            return false;
        }

        set(result);
        return true;
    }

    /// <summary>
    /// Slider's own return is ignored; the change test is on the rounded value. With value 8,
    /// dragging to 8.3 rounds to 8 and reports no change.
    /// </summary>
    private bool IntSlider(ref float y, float w, string text, int value, int min, int max, Action<int> set)
    {
        int result = value;
        Slider(ref y, w, text, value, min, max, "0", f => result = Mathf.RoundToInt(f));
        if (result == value)
        {
            return false;
        }

        set(result);
        return true;
    }

    /// <summary>
    /// Built lazily on the first OnGUI because GUI.skin can only be read during OnGUI; the flag
    /// keeps the textures from being recreated every frame.
    /// </summary>
    private void Styles()
    {
        if (stylesReady)
        {
            return;
        }

        Color accent = new Color(0.55f, 0.85f, 0.1f);
        Color text = new Color(0.85f, 0.87f, 0.9f);

        barStyle = Bg(GUI.skin.box, new Color(0.06f, 0.07f, 0.09f, 0.88f));
        panelStyle = Bg(GUI.skin.box, new Color(0.06f, 0.07f, 0.09f, 0.94f));

        titleStyle = new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
        titleStyle.normal.textColor = accent;
        helpTitle = new GUIStyle(titleStyle) { fontSize = 17 };

        onBtn = Btn(new Color(0.46f, 0.73f, 0f), new Color(0.52f, 0.8f, 0.05f), Color.black, FontStyle.Bold);
        offBtn = Btn(new Color(0.25f, 0.27f, 0.3f), new Color(0.32f, 0.35f, 0.39f), Color.white, FontStyle.Bold);
        btn = Btn(new Color(0.18f, 0.2f, 0.23f), new Color(0.26f, 0.29f, 0.33f), Color.white, FontStyle.Normal);
        activeBtn = Btn(new Color(0.46f, 0.73f, 0f, 0.85f), new Color(0.46f, 0.73f, 0f, 0.95f), Color.black, FontStyle.Bold);

        header = new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold };
        header.normal.textColor = accent;

        label = new GUIStyle(GUI.skin.label) { fontSize = 12, alignment = TextAnchor.MiddleLeft };
        label.normal.textColor = text;
        valueLabel = new GUIStyle(label) { alignment = TextAnchor.MiddleRight };
        dimLabel = new GUIStyle(label);
        dimLabel.normal.textColor = new Color(0.5f, 0.52f, 0.55f);
        statusLabel = new GUIStyle(label) { fontStyle = FontStyle.Bold };
        statusLabel.normal.textColor = accent;

        toggle = new GUIStyle(GUI.skin.toggle) { fontSize = 12 };
        toggle.normal.textColor = text;
        toggle.onNormal.textColor = Color.white;
        toggle.hover.textColor = Color.white;
        toggle.onHover.textColor = Color.white;

        textField = new GUIStyle(GUI.skin.textField) { fontSize = 12, alignment = TextAnchor.MiddleLeft };
        textField.normal.background = Tex(new Color(0.12f, 0.13f, 0.15f));
        textField.focused.background = Tex(new Color(0.16f, 0.18f, 0.21f));
        textField.normal.textColor = text;
        textField.focused.textColor = Color.white;

        helpBody = new GUIStyle(GUI.skin.label) { fontSize = 13, wordWrap = true, richText = true, alignment = TextAnchor.UpperLeft };
        helpBody.normal.textColor = text;

        stylesReady = true;
    }

    /// <summary>
    /// Copies the source style and replaces only the normal background with a flat colour.
    /// </summary>
    private static GUIStyle Bg(GUIStyle source, Color c)
    {
        return new GUIStyle(source) { normal = { background = Tex(c) } };
    }

    /// <summary>
    /// Pressed state reuses the hover texture and focused reuses the normal one, so keyboard focus
    /// does not change how a button looks.
    /// </summary>
    private static GUIStyle Btn(Color normal, Color hover, Color textColor, FontStyle font)
    {
        GUIStyle style = new GUIStyle(GUI.skin.button) { fontSize = 12, fontStyle = font, alignment = TextAnchor.MiddleCenter };
        Texture2D normalTex = Tex(normal);
        Texture2D hoverTex = Tex(hover);
        style.normal.background = normalTex;
        style.hover.background = hoverTex;
        style.active.background = hoverTex;
        style.focused.background = normalTex;
        style.normal.textColor = textColor;
        style.hover.textColor = textColor;
        style.active.textColor = textColor;
        style.focused.textColor = textColor;
        return style;
    }

    /// <summary>
    /// A one-pixel texture stretched as a flat background; Apply uploads the pixel, and
    /// DontUnloadUnusedAsset keeps it from being freed when unused assets are unloaded.
    /// </summary>
    private static Texture2D Tex(Color c)
    {
        Texture2D tex = new Texture2D(1, 1);
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
        tex.SetPixel(0, 0, c);
        tex.Apply();
        return tex;
    }
}
