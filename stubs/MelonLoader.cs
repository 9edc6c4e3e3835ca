// Stand-in for MelonLoader, the loader that starts the mod inside the game. MelonAssembly.LoadMod is
// the loader's side: it finds the mod through the assembly's MelonInfo, creates it, gives it its
// logger, hooks its OnUpdate into the engine's frames and calls OnInitializeMelon.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
        }

        public Type SystemType { get; }
        public string Name { get; }
    }

    public abstract class MelonMod
    {
        public MelonInfoAttribute Info { get; internal set; } = null!;
        public MelonLogger.Instance LoggerInstance { get; internal set; } = null!;

        public virtual void OnInitializeMelon() { }
        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
    }

    public static class Melon<T> where T : MelonMod
    {
        public static T Instance { get; internal set; } = null!;
        public static MelonLogger.Instance Logger => Instance.LoggerInstance;
    }

    public static class MelonLogger
    {
        /// <summary>Where the lines go: the console, unless the host points them elsewhere.</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        public class Instance
        {
            private readonly string name;

            public Instance(string name)
            {
                this.name = name;
            }

            public void Msg(string text) => Out.WriteLine($"[{name}] {text}");
            public void Warning(string text) => Out.WriteLine($"[{name}] [WARNING] {text}");
            public void Error(string text) => Out.WriteLine($"[{name}] [ERROR] {text}");
        }
    }

    public static class MelonAssembly
    {
        public static MelonMod LoadMod(Assembly assembly)
        {
            MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>()
                ?? throw new BadImageFormatException($"{assembly.GetName().Name} has no MelonInfo attribute");
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
            mod.Info = info;
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            typeof(Melon<>).MakeGenericType(info.SystemType).GetProperty("Instance")!.SetValue(null, mod);
            Host.EarlyUpdate += mod.OnUpdate;
            mod.OnInitializeMelon();
            return mod;
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        /// <summary>Set by the host: the game's UserData folder.</summary>
        public static string UserDataDirectory { get; set; } = Path.Combine(Environment.CurrentDirectory, "UserData");
    }
}
