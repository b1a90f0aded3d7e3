// A plain stand-in for the Unity engine (not Unity's code): the members the game calls, a frame loop, box physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

#pragma warning disable CS9113
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent(Type type) : Attribute { }
public class SerializeField : Attribute { }
public class HeaderAttribute(string header) : Attribute { }
public class TooltipAttribute(string tooltip) : Attribute { }

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 zero => default;
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public float this[int axis]
    {
        get => axis == 0 ? x : axis == 1 ? y : z;
        set { if (axis == 0) x = value; else if (axis == 1) y = value; else z = value; }
    }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
}

public struct Quaternion { }

public struct Color(float r, float g, float b)
{
    public float r = r, g = g, b = b;
}

public struct Bounds
{
    public Vector3 min, max;
    public Vector3 center => (min + max) * 0.5f;
}

public static class Mathf
{
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
}

public static class Random
{
    public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
}

public static class Time
{
    public static float timeScale = 1f, fixedDeltaTime = 0.02f, time;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message, Object context) => Log(message);
    public static void LogError(object message, Object context) => Log(message);
}

public static class Application
{
    public static bool quitRequested;
    /// <summary>
    /// Only sets the flag that Program's loop checks; Unity closes the player.
    /// </summary>
    public static void Quit() => quitRequested = true;
}

public class Object
{
    public string name;
    /// <summary>
    /// Removes the object from the scene at once and ignores anything that is not a GameObject;
    /// Unity delays destruction until after the current frame's updates and destroys components
    /// too.
    /// </summary>
    public static void Destroy(Object obj) => Engine.objects.Remove(obj as GameObject);
}

public class ScriptableObject : Object { }
public class Texture2D : Object { }
public enum PrimitiveType { Cube }

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public readonly Transform transform;
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        GameObject primitive = new GameObject(type.ToString());
        primitive.AddComponent<Renderer>();
        primitive.AddComponent<BoxCollider>();
        return primitive;
    }

    // Awake runs at once.
    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this, name = name };
        components.Add(component);
        Engine.Send(component, "Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// Only flips the flag here; Unity also sends OnEnable and OnDisable.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    /// <summary>
    /// Includes inactive objects here, whereas Unity's default skips them.
    /// </summary>
    public T GetComponentInChildren<T>() =>
        Engine.objects.Where(o => Chain(o.transform).Contains(transform)).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    public T GetComponentInParent<T>() => Chain(transform).Select(t => t.GetComponent<T>()).FirstOrDefault(c => c != null);

    private static IEnumerable<Transform> Chain(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            yield return t;
        }
    }
}

public class Transform : Component
{
    public Vector3 position, localScale = new Vector3(1f, 1f, 1f);
    public Transform parent;
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool started;
    /// <summary>
    /// Returns nothing here, unlike Unity's Coroutine handle; a routine that yields null or
    /// anything other than WaitForSeconds or WaitForFixedUpdate is never resumed, whereas Unity
    /// resumes after null on the next frame.
    /// </summary>
    public void StartCoroutine(IEnumerator routine) => Engine.Advance(this, routine);
}

public enum RigidbodyInterpolation { None, Interpolate }
public enum RigidbodyConstraints { None, FreezeRotation }

public class Rigidbody : Component
{
    public bool useGravity = true, isKinematic;
    public Vector3 linearVelocity, angularVelocity;
    public RigidbodyInterpolation interpolation;
    public RigidbodyConstraints constraints;
    public Quaternion rotation;
    internal HashSet<Collider> touching = new();
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public void MovePosition(Vector3 target) => position = target;
}

// A unit box around the position, scaled by localScale.
public class Collider : Component
{
    public Bounds bounds => new Bounds { min = transform.position - transform.localScale * 0.5f, max = transform.position + transform.localScale * 0.5f };
}

public class BoxCollider : Collider { }

public class Material
{
    public Color color = new(1f, 1f, 1f);
}

public class Renderer : Component
{
    public Material material = new();
}

public class Animator : Behaviour
{
    public bool applyRootMotion;
    /// <summary>
    /// Uses string.GetHashCode, which .NET randomises per process, unlike Unity's fixed hash for a
    /// given name.
    /// </summary>
    public static int StringToHash(string name) => name.GetHashCode();
    public void SetBool(int id, bool value) { }
}

public class Canvas : Behaviour { }

public struct ContactPoint
{
    public Vector3 normal;
}

// A box meets a box in one face, so a collision holds one contact.
public class Collision
{
    public Collider collider;
    public ContactPoint contact;
    public int contactCount => 1;
    public ContactPoint GetContact(int index) => contact;
}

public class WaitForSeconds(float seconds)
{
    public readonly float seconds = seconds;
}

public class WaitForFixedUpdate { }

public static class Physics
{
    public static void SyncTransforms() { }

    // Gravity and motion, then each box that a body overlaps pushes it out along the axis of least overlap.
    internal static void Step()
    {
        List<Collider> boxes = Engine.Live<Collider>();
        foreach (Rigidbody body in Engine.Live<Rigidbody>().Where(b => !b.isKinematic))
        {
            body.linearVelocity.y -= body.useGravity ? 9.81f * Time.fixedDeltaTime : 0f;
            body.position += body.linearVelocity * Time.fixedDeltaTime;
            HashSet<Collider> touched = new();
            foreach (Collider box in boxes.Where(c => c.gameObject != body.gameObject))
            {
                Bounds a = body.GetComponent<Collider>().bounds, b = box.bounds;
                float[] overlaps = Enumerable.Range(0, 3).Select(i => Math.Min(a.max[i], b.max[i]) - Math.Max(a.min[i], b.min[i])).ToArray();
                int axis = Array.IndexOf(overlaps, overlaps.Min());
                if (overlaps[axis] <= 0f)
                {
                    continue;
                }

                Vector3 normal = Vector3.zero, position = body.position;
                normal[axis] = a.center[axis] > b.center[axis] ? 1f : -1f;
                position[axis] += normal[axis] * overlaps[axis];
                body.position = position;
                body.linearVelocity[axis] = 0f;
                touched.Add(box);
                Collision collision = new Collision { collider = box, contact = new ContactPoint { normal = normal } };
                foreach (MonoBehaviour script in body.gameObject.components.OfType<MonoBehaviour>())
                {
                    // Messages go only to the moving body's own scripts, and no OnCollisionExit is
                    // ever sent; Unity notifies both objects and sends an exit when contact ends.
                    Engine.Send(script, body.touching.Contains(box) ? "OnCollisionStay" : "OnCollisionEnter", collision);
                }
            }
            body.touching = touched;
        }
    }
}

// The host's side: the scene's objects, the coroutines and the frame loop that the start drives.
public static class Engine
{
    public static readonly List<GameObject> objects = new();
    private static readonly List<(MonoBehaviour owner, IEnumerator body, float wakeTime)> routines = new();

    // One 0.02 s frame in the engine's order; a key press lasts this one frame.
    public static void Frame()
    {
        SendAll("Start", false);
        if (Time.timeScale > 0f)
        {
            SendAll("FixedUpdate");
            Physics.Step();
            Resume(r => r.body.Current is WaitForFixedUpdate);
        }

        SendAll("Update");
        Time.time += Time.fixedDeltaTime * Time.timeScale;
        Resume(r => r.body.Current is WaitForSeconds && Time.time >= r.wakeTime);
        InputSystem.Keyboard keys = InputSystem.Keyboard.current;
        keys.aKey.wasPressedThisFrame = keys.dKey.wasPressedThisFrame = keys.escapeKey.wasPressedThisFrame = false;
    }

    internal static List<T> Live<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToList();

    // Message methods are private in the scripts, so they are found by name.
    internal static void Send(Component target, string message, object argument = null)
    {
        MethodInfo method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        method?.Invoke(target, argument == null ? null : new[] { argument });
    }

    // Start goes once to each enabled script that has not started; the rest only to started ones.
    private static void SendAll(string message, bool started = true)
    {
        foreach (MonoBehaviour script in Live<MonoBehaviour>().Where(s => s.enabled && s.started == started))
        {
            script.started = true;
            Send(script, message);
        }
    }

    internal static void Advance(MonoBehaviour owner, IEnumerator body)
    {
        if (body.MoveNext())
        {
            routines.Add((owner, body, Time.time + (body.Current is WaitForSeconds wait ? wait.seconds : 0f)));
        }
    }

    // A coroutine ends when its object has left the scene.
    private static void Resume(Func<(MonoBehaviour owner, IEnumerator body, float wakeTime), bool> due)
    {
        // Deactivating the owner leaves its coroutines running here, while Unity stops them.
        routines.RemoveAll(r => !objects.Contains(r.owner.gameObject));
        foreach (var routine in routines.Where(due).ToList())
        {
            routines.Remove(routine);
            Advance(routine.owner, routine.body);
        }
    }
}
