// Stand-in for the Unity engine: only what AgentMovement and the start call, with unit cubes for colliders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Equality here is exact field by field, unlike Unity's Vector3, whose == accepts differences
/// below about 1e-5.
/// </summary>
public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 right => new(1, 0, 0);
    public static Vector3 left => new(-1, 0, 0);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 back => new(0, 0, -1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    float Length => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => Length == 0 ? zero : this * (1 / Length);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).Length;
    public override string ToString() => $"({x}, {y}, {z})";
}

public record struct Ray(Vector3 origin, Vector3 direction);
public record struct RaycastHit(BoxCollider collider);

public class Object { public string name; }

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component { }
public class Transform : Component { public Vector3 localPosition; public Vector3 position => localPosition; }
public class BoxCollider : Component { }
public class Collision { public GameObject gameObject; }

public class GameObject : Object
{
    public static readonly List<GameObject> Scene = new();
    public string tag;
    public readonly Transform transform;
    readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Scene.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public bool CompareTag(string tag) => this.tag == tag;
    public static GameObject[] FindGameObjectsWithTag(string tag) => Scene.Where(o => o.CompareTag(tag)).ToArray();

    /// <summary>
    /// A method name that no component has does nothing here, where Unity by default logs an error
    /// for a message without a receiver.
    /// </summary>
    public void SendMessage(string methodName, object value = null)
    {
        foreach (var c in components)
            c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, value == null ? null : new[] { value });
    }
}

public class Rigidbody : Component
{
    public Vector3 velocity, angularVelocity;
    public Vector3 position => transform.localPosition;
    public void MovePosition(Vector3 position) => transform.localPosition = position;
}

public static class Physics
{
    static HashSet<(GameObject, GameObject)> contacts = new();
    static IEnumerable<BoxCollider> Colliders => GameObject.Scene.Select(o => o.GetComponent<BoxCollider>()).Where(c => c != null);

    public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) =>
        (hit = new(Colliders.Where(c => Near(ray, c) <= maxDistance).MinBy(c => Near(ray, c)))).collider != null;

    static float Near(Ray ray, BoxCollider c)
    {
        Vector3 o = ray.origin - c.transform.localPosition, d = ray.direction;
        float near = 0, far = float.MaxValue;
        foreach (var (start, step) in new[] { (o.x, d.x), (o.y, d.y), (o.z, d.z) })
        {
            float t1 = (-0.5f - start) / step, t2 = (0.5f - start) / step;
            near = MathF.Max(near, MathF.Min(t1, t2));
            far = MathF.Min(far, MathF.Max(t1, t2));
        }
        // near stays 0 inside a cube and for a zero direction: no hit.
        return near > 0 && near <= far ? near : float.MaxValue;
    }

    /// <summary>
    /// Only objects with a Rigidbody get OnCollisionEnter here, and overlap means centres closer
    /// than 1 on every axis; Unity also sends the message to the other object.
    /// </summary>
    public static void Simulate(float step)
    {
        var now = Colliders.Where(a => a.GetComponent<Rigidbody>() != null).SelectMany(a => Colliders
            .Where(b => a != b && Overlap(a.transform.localPosition - b.transform.localPosition))
            .Select(b => (a.gameObject, b.gameObject))).ToHashSet();
        foreach (var (a, b) in now.Except(contacts).ToList())
            a.SendMessage("OnCollisionEnter", new Collision { gameObject = b });
        contacts = now;
    }

    static bool Overlap(Vector3 gap) => MathF.Abs(gap.x) < 1 && MathF.Abs(gap.y) < 1 && MathF.Abs(gap.z) < 1;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.Error.WriteLine(message);
}

/// <summary>
/// timeScale starts at 0 here, not 1 as in Unity.
/// </summary>
public static class Time { public static float timeScale; }
public enum KeyCode { W, A, S, D }

public static class Input
{
    public static readonly HashSet<KeyCode> Held = new();
    public static bool GetKey(KeyCode key) => Held.Contains(key);
}
