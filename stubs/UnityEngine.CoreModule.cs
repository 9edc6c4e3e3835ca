// Stand-in for Unity's core module (UnityEngine.CoreModule): objects, game objects and components,
// scenes, time, cursor, screen, render, quality and graphics settings, and the maths types. It
// renders nothing. Host is the engine's own driving side: it starts the game, runs frames, takes
// the mouse and typed text, and quits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    public enum CursorLockMode { None, Locked }
    public enum FogMode { Linear = 1, ExponentialSquared = 3 }
    public enum AnisotropicFiltering { Disable, Enable }
    public enum LightType { Directional = 1, Point = 2 }
    public enum LightShadows { None, Hard, Soft }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }

    public class Object : Il2CppObjectBase
    {
        internal static readonly List<Object> live = new();
        internal static readonly List<Object> doomed = new();
        private bool destroyed;

        public Object() : this(NewPointer()) { }

        public Object(IntPtr pointer) : base(pointer)
        {
            live.Add(this);
        }

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null && !doomed.Contains(obj))
            {
                doomed.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Only game objects are kept here. Unity also accepts a component and keeps its game
            // object, but this stub ignores a component argument.
            if (target is GameObject gameObject)
            {
                gameObject.keepOnLoad = true;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();

        internal virtual void DestroyNow()
        {
            destroyed = true;
            live.Remove(this);
        }

        internal bool Alive => !destroyed;

        // A destroyed object equals null, as in Unity; `is null` still tests the reference alone.
        public static bool operator ==(Object? a, Object? b)
        {
            bool aGone = a is null || a.destroyed;
            bool bGone = b is null || b.destroyed;
            return aGone || bGone ? aGone && bGone : a!.Pointer == b!.Pointer;
        }

        public static bool operator !=(Object? a, Object? b) => !(a == b);
        public override bool Equals(object? other) => other is Object o && this == o;
        public override int GetHashCode() => Pointer.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool keepOnLoad;

        public GameObject(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Unity throws when the tag is not defined in the project; this stub accepts any string.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Unity's Find skips inactive objects and reads a '/' in the name as a path; here it takes
        /// the first live game object whose name matches exactly.
        /// </summary>
        public static GameObject? Find(string name) => live.OfType<GameObject>().FirstOrDefault(g => g.name == name);

        public T? GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component
        {
            Type type = typeof(T);
            // A mod's own MonoBehaviour only exists on the IL2CPP side once it has been injected.
            if (type.Assembly != typeof(Component).Assembly && !ClassInjector.IsTypeRegisteredInIl2Cpp(type))
            {
                throw new NotSupportedException($"{type.FullName} is not registered with ClassInjector");
            }
            ConstructorInfo? wrapper = type.GetConstructor(new[] { typeof(IntPtr) });
            var component = (T)(wrapper != null ? wrapper.Invoke(new object[] { NewPointer() }) : Activator.CreateInstance(type)!);
            component.gameObject = this;
            // Copied once here. In Unity a component's name is its game object's name, so a later
            // rename shows on both; here it does not.
            component.name = name;
            components.Add(component);
            return component;
        }

        internal override void DestroyNow()
        {
            foreach (Component component in components.ToList())
            {
                component.DestroyNow();
            }
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public Component() { }
        public Component(IntPtr pointer) : base(pointer) { }

        public GameObject gameObject { get; internal set; } = null!;

        public T? GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        /// <summary>Calls a Unity message such as Update or OnDestroy, if the type has it.</summary>
        internal void Send(string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions;
            GetType().GetMethod(message, flags, null, Type.EmptyTypes, null)?.Invoke(this, flags, null, null, null);
        }

        internal override void DestroyNow()
        {
            if (!Alive)
            {
                return;
            }
            Send("OnDestroy");
            gameObject.components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        public Behaviour() { }
        public Behaviour(IntPtr pointer) : base(pointer) { }

        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type)!;
    }

    public class Texture2D : Object
    {
        private readonly int width;
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        /// <summary>
        /// Unity clamps or repeats coordinates outside the texture according to its wrap mode. Here
        /// an x past the width reads the next row, and anything outside the array throws, as
        /// SetPixel does too.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        /// <summary>Uploads the pixels to the GPU; there is none here.</summary>
        public void Apply() { }
    }

    /// <summary>No transforms here: the ray carries nothing, and nothing can be hit.</summary>
    public struct Ray { }

    public sealed class Camera : Behaviour
    {
        public static Camera? main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public Ray ViewportPointToRay(Vector3 position) => default;
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public LightShadows shadows { get; set; }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, whereas Unity reports the real window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; }
        public static CursorLockMode lockState { get; set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
    }

    public static class QualitySettings
    {
        public static int masterTextureLimit { get; set; }
        public static float lodBias { get; set; }
        public static int maximumLODLevel { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static int vSyncCount { get; set; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogDensity { get; set; }
        public static Color fogColor { get; set; }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => default;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new(0f, 0f, 0f);
        public static Color white => new(1f, 1f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }
        public float xMax => x + width;
        public float yMax => y + height;

        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;
        public bool Overlaps(Rect other) => other.xMax > x && other.x < xMax && other.yMax > y && other.y < yMax;
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Abs(float f) => Math.Abs(f);
        public static float Exp(float power) => MathF.Exp(power);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static bool Approximately(float a, float b) =>
            Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), float.Epsilon * 8f);
    }

    /// <summary>Driving side: what the engine itself does, played by the example and the tests.</summary>
    public static class Host
    {
        internal static (int frame, Vector2 at) click = (-1, default);
        internal static (int frame, Vector2 at, float delta) wheel = (-1, default, 0f);
        internal static (int frame, string text) typed = (-1, "");

        /// <summary>Runs at the start of each frame's update; the loader hooks its OnUpdate here.</summary>
        public static event Action? EarlyUpdate;

        /// <summary>A new game: no objects, time at zero, the engine's default settings.</summary>
        public static void Start()
        {
            Object.live.Clear();
            Object.doomed.Clear();
            EarlyUpdate = null;
            Time.frameCount = 0;
            Time.unscaledTime = 0f;
            Time.unscaledDeltaTime = 0f;
            click = (-1, default);
            wheel = (-1, default, 0f);
            typed = (-1, "");
            Keyboard.current = new Keyboard();
            ClassInjector.Reset();
            GUI.Reset();
            SceneManager.Reset();
            GraphicsSettings.defaultRenderPipeline = null;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Application.targetFrameRate = -1;
            QualitySettings.masterTextureLimit = 0;
            QualitySettings.lodBias = 1f;
            QualitySettings.maximumLODLevel = 0;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            QualitySettings.vSyncCount = 1;
            RenderSettings.fog = false;
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogDensity = 0.01f;
            RenderSettings.fogColor = new Color(0.5f, 0.5f, 0.5f);
        }

        /// <summary>A left click at a screen point (origin top left), in the next frame.</summary>
        public static void Click(float x, float y) => click = (Time.frameCount + 1, new Vector2(x, y));

        /// <summary>A wheel turn of delta pixels (down is positive) at a screen point, in the next frame.</summary>
        public static void Wheel(float x, float y, float delta) => wheel = (Time.frameCount + 1, new Vector2(x, y), delta);

        /// <summary>Typed text, in the next frame.</summary>
        public static void Type(string text) => typed = (Time.frameCount + 1, text);

        /// <summary>
        /// Unlike Unity's player loop, a frame sends only Update and OnGUI, with OnGUI sent once.
        /// Awake, Start, OnEnable and LateUpdate are never called here, while Unity may call OnGUI
        /// several times a frame, once per event.
        /// </summary>
        public static void Frame()
        {
            Time.frameCount++;
            // Every frame takes exactly 1/60 s, whatever Application.targetFrameRate says; Unity
            // measures real time.
            Time.unscaledDeltaTime = 1f / 60f;
            Time.unscaledTime += Time.unscaledDeltaTime;
            EarlyUpdate?.Invoke();
            SendToBehaviours("Update");
            GUI.BeginFrame();
            SendToBehaviours("OnGUI");
            while (Object.doomed.Count > 0)
            {
                Object next = Object.doomed[0];
                Object.doomed.RemoveAt(0);
                next.DestroyNow();
            }
        }

        /// <summary>The game quits: the scene's objects are destroyed, then everything else.</summary>
        public static void Quit()
        {
            foreach (GameObject gameObject in Object.live.OfType<GameObject>().ToList())
            {
                gameObject.DestroyNow();
            }
            foreach (Object obj in Object.live.ToList())
            {
                obj.DestroyNow();
            }
            Object.doomed.Clear();
        }

        private static void SendToBehaviours(string message)
        {
            foreach (MonoBehaviour behaviour in Object.live.OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.Alive && behaviour.enabled)
                {
                    behaviour.Send(message);
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene active;

        public static Scene GetActiveScene() => active;

        /// <summary>Destroys every game object not kept with DontDestroyOnLoad; the new scene is the active one.</summary>
        public static void LoadScene(string sceneName)
        {
            // Unity finishes the load in the next frame. Here the old scene's objects are
            // destroyed at once, with their OnDestroy, before this call returns, and any scene
            // name loads.
            foreach (GameObject gameObject in Object.live.OfType<GameObject>().Where(g => !g.keepOnLoad).ToList())
            {
                gameObject.DestroyNow();
            }
            // Unity takes buildIndex from the build settings; here it counts loads from -1, so the
            // first scene is 0 and the next is 1.
            active = new Scene { name = sceneName, buildIndex = active.buildIndex + 1 };
        }

        internal static void Reset() => active = new Scene { name = "", buildIndex = -1 };
    }
}

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset? defaultRenderPipeline { get; set; }
        public static RenderPipelineAsset? currentRenderPipeline => defaultRenderPipeline;
    }
}
