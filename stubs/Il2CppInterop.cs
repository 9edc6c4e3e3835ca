// Stand-in for Il2CppInterop (Il2CppInterop.Runtime), which wraps the game's IL2CPP objects for
// managed code. Nothing of IL2CPP runs here: each object gets a native pointer of its own, and
// class injection is a record of the registered types, which AddComponent checks.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long lastPointer;

        public Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer;
        }

        public IntPtr Pointer { get; }

        internal static IntPtr NewPointer() => new IntPtr(++lastPointer * 16);

        public T Cast<T>() where T : Il2CppObjectBase =>
            this as T ?? throw new InvalidCastException($"{GetType().Name} is no {typeof(T).Name}");

        public T? TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Type Of<T>() => typeof(T);
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> registered = new();

        /// <summary>Driving side: whether the IL2CPP runtime is up. Injection throws while it is not.</summary>
        public static bool RuntimeRunning { get; set; } = true;

        public static void RegisterTypeInIl2Cpp<T>() where T : class
        {
            if (!RuntimeRunning)
            {
                throw new InvalidOperationException("The IL2CPP runtime is not running");
            }
            registered.Add(typeof(T));
        }

        public static bool IsTypeRegisteredInIl2Cpp(Type type) => registered.Contains(type);

        internal static void Reset()
        {
            registered.Clear();
            RuntimeRunning = true;
        }
    }
}
