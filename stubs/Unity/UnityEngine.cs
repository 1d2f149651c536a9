// Stand-in for the Unity engine: the objects, components, math types and services that src/ and the
// host call. It renders nothing; the host (host/) runs the frames and feeds the input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Models Unity's object layer with plain managed classes: a GameObject keeps its components in
    /// a list, SendMessage finds methods by reflection, and each coroutine is a stack of
    /// enumerators that the host steps once a frame. Vectors and quaternions are computed directly,
    /// and Input, Time and Screen are statics that the host drives or that return fixed values.
    /// </summary>
    public enum IndexFormat
    {
        UInt16,
        UInt32,
    }
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspectorAttribute : Attribute { }

    public enum Space
    {
        World,
        Self,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public class Object
    {
        public string name { get; set; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Calls the named method, private ones included, when this component has it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // Only this component's own method is looked up, and a missing one is skipped
            // silently; Unity's SendMessage calls every MonoBehaviour on the game object and by
            // default logs an error when none has the method.
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();

        /// <summary>
        /// Runs to the next yield. A yielded IEnumerator runs to its end before the outer one goes on.
        /// Returns false once the coroutine has ended.
        /// </summary>
        internal bool Step()
        {
            while (m_Stack.Count > 0)
            {
                var top = m_Stack.Peek();
                // Any yielded value that is not an IEnumerator waits exactly one frame, where
                // Unity gives wait instructions such as WaitForSeconds their own timing.
                if (!top.MoveNext())
                    m_Stack.Pop();
                else if (top.Current is IEnumerator inner)
                    m_Stack.Push(inner);
                else
                    return true;
            }
            return false;
        }
    }

    public class MonoBehaviour : Component
    {
        readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public int runningCoroutines => m_Coroutines.Count;

        /// <summary>
        /// The routine does not run until the host's next StepCoroutines, whereas Unity runs it to
        /// its first yield inside StartCoroutine.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine();
            coroutine.m_Stack.Push(routine);
            m_Coroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Called by the host once a frame. An exception ends that coroutine and is thrown on.
        /// </summary>
        public void StepCoroutines()
        {
            foreach (var coroutine in m_Coroutines.ToArray())
            {
                bool running = false;
                try
                {
                    running = coroutine.Step();
                }
                finally
                {
                    if (!running) m_Coroutines.Remove(coroutine);
                }
            }
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> m_Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        /// <summary>
        /// Adds the component without calling Awake: the host calls it once the scene's fields are set.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            m_Components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return m_Components.OfType<T>().FirstOrDefault();
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 right => rotation * new Vector3(1, 0, 0);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var turn = Quaternion.AngleAxis(angle, axis);
            rotation = relativeTo == Space.World ? turn * rotation : rotation * turn;
        }
    }

    public class Camera : Component
    {
        const float FieldOfView = 60f;

        /// <summary>
        /// The camera made last.
        /// </summary>
        public static Camera main { get; private set; }

        /// <summary>
        /// Unity's Camera.main is the first enabled camera tagged MainCamera; here each new Camera
        /// replaces it.
        /// </summary>
        public Camera()
        {
            main = this;
        }

        /// <summary>
        /// A perspective ray from the camera through a pixel counted from the bottom left.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = MathF.Tan(FieldOfView * 0.5f * MathF.PI / 180f);
            float x = (pos.x / Screen.width * 2f - 1f) * tan * Screen.width / Screen.height;
            float y = (pos.y / Screen.height * 2f - 1f) * tan;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    public class Mesh : Object
    {
        public Rendering.IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        /// <summary>
        /// Any index array is accepted as it is; Unity refuses triangles that reference vertices
        /// beyond the vertex array.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            normals = new Vector3[0];
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
        }
    }

    public class MeshRenderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }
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

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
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

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        /// <summary>
        /// A zero vector stays zero.
        /// </summary>
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : new Vector3();

        public void Normalize()
        {
            this = normalized;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * MathF.PI / 360f;
            Vector3 v = axis.normalized * MathF.Sin(half);
            return new Quaternion(v.x, v.y, v.z, MathF.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2w(u x v) + 2u x (u x v), with u the vector part.
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector3 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public static class Mathf
    {
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);

        /// <summary>
        /// Equal ends give 0.
        /// </summary>
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp((value - a) / (b - a), 0f, 1f) : 0f;
    }

    public static class Random
    {
        static System.Random s_Random = new System.Random();

        /// <summary>
        /// Backed by System.Random, so a seed gives a different sequence than Unity's generator.
        /// </summary>
        public static void InitState(int seed)
        {
            s_Random = new System.Random(seed);
        }

        /// <summary>
        /// Both ends included.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)(s_Random.Next() / (double)(int.MaxValue - 1)) * (maxInclusive - minInclusive);
        }

        /// <summary>
        /// The top is excluded.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? s_Random.Next(minInclusive, maxExclusive) : minInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * MathF.PI);
                float radius = MathF.Sqrt(Range(0f, 1f));
                return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
            }
        }
    }

    public static class Input
    {
        // Set by the host from its commands.
        public static Vector3 mousePosition { get; set; }
        public static readonly bool[] mouseButtons = new bool[3];
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetMouseButton(int button) => mouseButtons[button];

        /// <summary>
        /// An axis never set reads 0 here; Unity throws for an axis name that is not set up.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
    }

    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static TimeSpan s_FrameStart;

        public static float deltaTime { get; private set; }

        /// <summary>
        /// Called by the host as each frame starts: deltaTime is the time since the last start.
        /// </summary>
        public static void NextFrame()
        {
            var now = s_Clock.Elapsed;
            // Not capped: Unity limits deltaTime to Time.maximumDeltaTime, while here a long frame
            // reports its whole length.
            deltaTime = (float)(now - s_FrameStart).TotalSeconds;
            s_FrameStart = now;
        }
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public static class SystemInfo
    {
        public static string processorType => CpuInfo("model name") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorFrequency => (int)double.Parse(CpuInfo("cpu MHz") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
        public static int processorCount => Environment.ProcessorCount;
        public static string graphicsDeviceName => "No GPU (compute shaders are not run)";
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        static string CpuInfo(string key)
        {
            if (!File.Exists("/proc/cpuinfo"))
                return null;
            var line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith(key));
            return line?.Substring(line.IndexOf(':') + 1).Trim();
        }
    }

    public static class Application
    {
        /// <summary>
        /// The working directory, where Unity's dataPath is the project's Assets folder in the
        /// editor.
        /// </summary>
        public static string dataPath => Directory.GetCurrentDirectory();
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }
}
