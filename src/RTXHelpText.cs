/*
 * Holds the Help window's two pages as constant rich-text strings, built by joining a heading
 * wrapper, a title and a paragraph for each section. Nothing here is computed. The text restates
 * behaviour defined elsewhere, such as the preset list, the slot count and the file names, so it
 * has to be edited by hand whenever that behaviour changes.
 */
namespace GBRTX;

// The text of the About and Usage pages of the Help window.
internal static class RTXHelpText
{
    /// <summary>
    /// Opens three nested rich-text tags for a section title: size 15 outermost, then bold, then
    /// the colour. E closes them in exactly the reverse order, so any change to the tag list here
    /// has to be mirrored in E or the tags end up unbalanced.
    /// </summary>
    private const string H = "<size=15><b><color=#8CD91A>";
    /// <summary>
    /// Closes colour, bold and size in the reverse order of H, then adds one newline so the
    /// paragraph starts on its own line. Each paragraph ends in two newlines of its own, which
    /// leaves a blank line before the next title. The last paragraph of each page has none, so the
    /// page ends without trailing empty lines.
    /// </summary>
    private const string E = "</color></b></size>\n";

    /// <summary>
    /// Five titled sections. Doubled backslashes in the paths display as single backslashes, and
    /// the escaped quotes show the two object names in quotes. The file names given here match the
    /// FilePath properties of RTXSettings and RTXSlots, so renaming either file means updating this
    /// paragraph too.
    /// </summary>
    public const string About =
        H + "So what is this?" + E +
        "GB RTX is a graphics mod for Gang Beasts. It makes the game look a lot more realistic, or a lot more cinematic, depending on how far you push it. You get proper contact shadows in corners and under the beasts, glow on bright lights, film-style colours, a camera that can blur the background like a real lens, motion blur, nicer shadows, fog, and better anti-aliasing. Everything lives in the little bar at the top of the screen, so you can keep it subtle or go all out. Customize it to your liking!\n\n" +
        H + "How it works" + E +
        "Gang Beasts runs on Unity's URP renderer, and URP already ships with a bunch of high end effects that the game just doesn't use. This mod switches those on and tunes them while you play. It adds a post-processing volume for the camera effects, plugs URP's ambient occlusion into the renderer, bumps up the shadow settings, and lets you change the render resolution with AMD FSR or supersampling. Since it's all stuff the engine already supports, it works on every map and doesn't mess with the game's own shaders.\n\n" +
        H + "Is it actually RTX?" + E +
        "Nope, the name is a bit of a joke. Real ray tracing have to be built into the game with NVIDIA's tools, and URP doesn't support either, so no mod can add them. What you're getting is about as realistic as this engine can look. Upside: it works on any GPU, not just NVIDIA cards.\n\n" +
        H + "Will it break anything?" + E +
        "It shouldn't. It only changes how the game is drawn. Gameplay, physics, saves and online stuff aren't touched. Turn it off and everything it changed goes back to how the game had it. If something does go wrong while it's applying the effects, it logs the error and turns itself off instead of crashing.\n\n" +
        H + "Where's my stuff saved?" + E +
        "Your settings go in UserData\\GBRTX.json and your save slots in UserData\\GBRTX_Slots.json, both inside the game folder. In-game the mod makes two objects, \"[Mod] RTX\" and \"[Mod] RTX Volume\", and they stick around between maps.";

    /// <summary>
    /// Ten titled sections, where the Presets section has a second, untitled paragraph for the
    /// Shitty preset. Several figures are copied from code rather than read from it. The 10% render
    /// size matches Upscaler.Potato's 0.10 scale, and the Fsr modes map to render scales of 0.77,
    /// 0.67 and 0.50. The SSAA figures match 1.5 and 2.0, and "10 of them" matches
    /// RTXSlots.SlotCount. Raising SlotCount to 12, for example, would leave this page still saying
    /// 10.
    /// </summary>
    public const string Usage =
        H + "Getting started" + E +
        "Hit F10 (or click the OFF/ON button at the top) to turn it on. You can do this mid-match, it's fine. The arrow opens the settings and Help opens this window. F11 hides the bar if you want clean screenshots or recordings. Your mouse shows up while a window is open and goes back to normal when you close it.\n\n" +
        H + "Presets" + E +
        "Easiest way to start. Low is for weaker PCs. Medium and High are a good middle ground. Ultra cranks most things up. Photoreal turns literally everything on, depth of field and motion blur included, so it looks the best but it's also the heaviest. Touch any slider and it switches to Custom, so feel free to pick a preset and tweak from there.\n\n" +
        "And then there's Shitty. It does the exact opposite: the game renders at 10% of your screen and gets blown back up into chunky pixels, textures turn to mush, models drop to their lowest detail, and shadows, anti-aliasing and every post effect are switched off, the game's own ones included. It's a joke preset, have fun with it. Pick any other preset to get the game back.\n\n" +
        H + "Save slots" + E +
        "You've got 10 of them at the top of the settings. Click a name to rename it, Save stores what you've got right now, Load brings it back, and Clear empties it. The green Load button is the slot you're currently on. Loading a slot won't turn the mod on or off, it just swaps the look.\n\n" +
        H + "Image quality" + E +
        "Native is your normal resolution. The FSR modes render lower and upscale with AMD FSR. Quality looks almost the same as native, Balanced and Performance trade more detail for more FPS. FSR sharpness is up to you. SSAA 1.5x and 2x go the other way and render above your resolution, which looks super clean but is really expensive. SMAA smooths out jagged edges. Native + SMAA is good for most PCs.\n\n" +
        H + "Ambient occlusion" + E +
        "This is the one that makes the biggest difference. It darkens spots light can't really reach, like corners, the floor under a beast, or where two things touch. Intensity is how dark, Radius is how far it spreads, Direct light controls how much it shows up in sunlight, and Samples smooths it out. Full resolution looks sharper but costs FPS.\n\n" +
        H + "Bloom and colour" + E +
        "Bloom makes bright stuff glow. Intensity is how strong, Threshold is how bright something has to be before it glows, Scatter is how wide the glow spreads. ACES tonemapping makes bright and dark areas look more like a film camera and stops highlights from blowing out. Exposure, Contrast, Saturation and Temperature do what you'd expect. Cinematic grade gives it that movie look with bluish shadows and warm highlights.\n\n" +
        H + "Camera" + E +
        "Depth of field blurs whatever's out of focus. With Auto focus on, it focuses on whatever's in the middle of the screen and slowly pulls focus as things move around. Lower Aperture numbers mean a blurrier background, and Focal length changes how strong it is. Turn Auto focus off and you can set the distance yourself with Manual focus. Motion blur smears fast camera moves. Keep it low if it gets hard to see what's going on.\n\n" +
        H + "Lens, fog and shadows" + E +
        "Vignette darkens the corners of the screen and Vignette softness makes that more or less gradual. Chromatic aberration adds a bit of colour fringing like a cheap lens, Lens distortion bends the image, and Film grain adds some noise. Fog adds haze so big maps feel deeper. Turn the density down if a map looks washed out. Soft shadows makes shadows smoother and sharper, and Shadow distance is how far away they still get drawn.\n\n" +
        H + "Low FPS?" + E +
        "Try these roughly in this order: switch to an FSR mode, turn off Full resolution on ambient occlusion, turn off depth of field and motion blur, lower Shadow distance, or just drop to a lower preset. SSAA is the most expensive thing in here.\n\n" +
        H + "Something looks off" + E +
        "Toggle it off and on with F10, or click a preset to reset everything. If ambient occlusion is acting weird, just untick it. Errors end up in MelonLoader\\Latest.log, look for lines from GB RTX. Deleting UserData\\GBRTX.json resets your settings but keeps your save slots.";
}
