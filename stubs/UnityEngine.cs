// Stand-in for Unity's engine, which is not rebuilt here: plain objects with the members the
// plug-in and the game stand-in call, and PlayerLoop.Step, the host's frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.Injection;

namespace UnityEngine;

public enum HideFlags
{
    HideAndDontSave = 61,
}

#pragma warning disable CS0660, CS0661 // equality is by reference, as Unity's
public class Object : Il2CppObjectBase
{
    private bool _destroyed;

    public HideFlags hideFlags { get; set; }

    public int GetInstanceID() => (int)Pointer;

    // A destroyed object, or a component of a destroyed GameObject, equals null.
    private static bool Alive(Object? o) => o is not null && !o._destroyed && (o is not Component c || !c.gameObject._destroyed);

    public static bool operator ==(Object? a, Object? b) => ReferenceEquals(Alive(a) ? a : null, Alive(b) ? b : null);
    public static bool operator !=(Object? a, Object? b) => !(a == b);

    public static void Destroy(Object obj) => obj._destroyed = true;

    // One scene here: nothing is unloaded.
    public static void DontDestroyOnLoad(Object target) { }

    public static T[] FindObjectsOfType<T>() where T : Component =>
        GameObject.All.Where(g => g != null).SelectMany(g => g.Components).OfType<T>().ToArray();

    /// <summary>A new GameObject with a copy of the fields that T itself declares.</summary>
    public static T Instantiate<T>(T original) where T : Component
    {
        var copy = new GameObject(original.gameObject.name).AddComponent<T>();
        foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            field.SetValue(copy, field.GetValue(original));
        return copy;
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> All = new();
    internal readonly List<Component> Components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        All.Add(this);
    }

    public string name { get; }
    public Transform transform { get; }

    /// <summary>The plug-in's injected types are made through their IntPtr constructor, and only once registered.</summary>
    public T AddComponent<T>() where T : Component
    {
        var injected = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
        if (injected != null && !ClassInjector.Registered.Contains(typeof(T)))
            throw new InvalidOperationException($"{typeof(T)} is not registered with ClassInjector.");
        var component = (T)(injected?.Invoke(new object[] { IntPtr.Zero }) ?? Activator.CreateInstance(typeof(T), true)!);
        component.gameObject = this;
        Components.Add(component);
        return component;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive) =>
        All.Where(g => g != null && g.transform.IsChildOf(transform)).SelectMany(g => g.Components).OfType<T>().ToArray();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    public MonoBehaviour() { }
    public MonoBehaviour(IntPtr ptr) { }
}

public class Transform : Component
{
    public Vector3 position { get; set; }
    public Transform? parent { get; set; }

    public bool IsChildOf(Transform parent)
    {
        for (var t = this; t != null; t = t.parent)
            if (t == parent) return true;
        return false;
    }
}

public class Collider : Component { }

public class Renderer : Component
{
    public Bounds bounds { get; set; }
}

public struct Bounds
{
    public Vector3 size;
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float fixedDeltaTime { get; } = 0.02f;
}

/// <summary>The host's frame, as Unity's player loop runs it.</summary>
public static class PlayerLoop
{
    /// <summary>Moves Time on by one frame, then calls Update and LateUpdate, by name, on each live, enabled MonoBehaviour.</summary>
    public static void Step(float seconds)
    {
        GameObject.All.RemoveAll(g => g == null);
        Time.time += seconds;
        Time.deltaTime = seconds;
        Call("Update");
        Call("LateUpdate");
    }

    private static void Call(string name)
    {
        // Objects made during this call get theirs from the next one.
        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            if (behaviour != null && behaviour.enabled)
                behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }
}
