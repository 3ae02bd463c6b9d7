// Stand-in for Il2CppInterop, which can't be had here: the type registry that AddComponent checks,
// and the base of every game object, with a pointer unique per object.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime.Injection;

public static class ClassInjector
{
    internal static readonly HashSet<Type> Registered = new();

    public static void RegisterTypeInIl2Cpp<T>() where T : class => Registered.Add(typeof(T));
}

public class Il2CppObjectBase
{
    private static long _next;

    public IntPtr Pointer { get; } = (IntPtr)Interlocked.Increment(ref _next);

    /// <summary>Null when the object is not a T.</summary>
    public T? TryCast<T>() where T : Il2CppObjectBase => this as T;
}
