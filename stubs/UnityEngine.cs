// Stand-in for the Unity engine, which is the host program and is not rebuilt here. It holds only
// the types and members that src/ uses; EnginePlayer (EnginePlayer.cs) sets the state that the
// engine would set each frame.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unity has many more key codes than the few listed here. These are numbered from zero in the
    /// order shown, while Unity's values differ (A is 97 there).
    /// </summary>
    public enum KeyCode
    {
        A, C, D, L, M, O, R, S, U, V, Z,
        Space, Return, KeypadEnter, Tab, Backspace, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Home, End,
        LeftControl, RightControl, LeftAlt, RightAlt,
        F1, F11, F12
    }

    /// <summary>
    /// Keys pressed in this frame count as both held and down; the player clears them for the next
    /// frame.
    /// </summary>
    public static class Input
    {
        public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static string inputString = string.Empty;
        public static bool anyKeyDown;

        public static bool GetKey(KeyCode k)
        {
            return keys.Contains(k);
        }

        public static bool GetKeyDown(KeyCode k)
        {
            return keys.Contains(k);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Screen
    {
        public static int width;
        public static int height;
    }

    public static class Random
    {
        static System.Random s_random = new System.Random();

        /// <summary>
        /// From min inclusive to max exclusive; min when max is not above min.
        /// </summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : s_random.Next(min, max);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output here, while Unity sends the message to its console and log.
        /// </summary>
        public static void Log(object o)
        {
            Console.WriteLine(o);
        }
    }

    public static class Application
    {
        /// <summary>
        /// Here the URL is only printed, while Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer = string.Empty;
    }

    /// <summary>
    /// Public fields to JSON and back, handed on to Newtonsoft.Json. Private constructors are used,
    /// and loaded lists replace the ones a constructor made.
    /// </summary>
    public static class JsonUtility
    {
        static JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object o)
        {
            return JsonConvert.SerializeObject(o, s_settings);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, s_settings);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float width, height;

        public Rect(float width, float height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Camera
    {
        public static Camera main;

        public Rect rect;
        public float orthographicSize;
        public float aspect;
    }

    public class GameObject
    {
        static List<GameObject> s_objects = new List<GameObject>();

        public string name;
        List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            s_objects.Add(this);
        }

        public static GameObject Find(string name)
        {
            return s_objects.Find(o => o.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            m_components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)m_components.Find(c => c is T);
        }
    }

    public class Component
    {
        public GameObject gameObject;

        /// <summary>
        /// Null here unless a Transform or RectTransform was added by hand, while in Unity every
        /// GameObject always has a Transform.
        /// </summary>
        public Transform transform
        {
            get { return GetComponent<Transform>(); }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Rect rect
        {
            get { return new Rect(sizeDelta.x, sizeDelta.y); }
        }
    }

    public class Shader
    {
        static List<string> s_properties = new List<string>();

        /// <summary>
        /// Gives IDs 0, 1, 2 in the order names are first asked for. Unity's IDs are other numbers,
        /// though there too each name keeps one ID.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!s_properties.Contains(name))
            {
                s_properties.Add(name);
            }
            return s_properties.IndexOf(name);
        }
    }

    public class Material
    {
        public Shader shader;
        public Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetColor(int id, Color c)
        {
            colors[id] = c;
        }
    }

    public class Mesh
    {
        public Vector3[] vertices;
        public int[] triangles;

        public void Clear()
        {
            vertices = null;
            triangles = null;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }
}
