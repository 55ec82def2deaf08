// Stand-in for the Unity engine (UnityEngine): the small value types, time, logging, player
// preferences, media components and the Android bridge, only as the game's scripts call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:0.0}, {y:0.0})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) => random = new System.Random(seed);
        /// <summary>From min up to max, max excluded.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static int frameCount => Engine.frame;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static int targetFrameRate;
        internal static void Log(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Log);
        public static void LogError(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Error);
        public static void LogException(Exception e) => Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) => Engine.guiLabels.Add(text);
    }

    /// <summary>Kept in a JSON file outside the repository; PLAYERPREFS_PATH or FilePath moves it.</summary>
    public static class PlayerPrefs
    {
        static string path;
        static Dictionary<string, JsonElement> values;

        public static string FilePath
        {
            get => path ??= Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is string p && p != ""
                ? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "StarGame", "PlayerPrefs.json");
            set { path = value; values = null; }
        }

        static Dictionary<string, JsonElement> Values => values ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? v.GetInt32() : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v.GetString() : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        static void Set(string key, object value)
        {
            // Every set writes the whole file at once, whereas Unity keeps changes in memory until
            // `Save` or quit.
            Values[key] = JsonSerializer.SerializeToElement(value);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads a PNG's size from its header; false for anything that is not a PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only a PNG's width and height are read; no pixels are decoded, and JPG data, which
            // Unity loads, gives false here.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        /// <summary>
        /// The pivot is ignored here, whereas Unity stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Animation : Behaviour
    {
        public float length = 1;
        [NonSerialized] double playedAt = double.NegativeInfinity;
        public bool isPlaying => Engine.time - playedAt < length;
        public bool Play()
        {
            playedAt = Engine.time;
            return true;
        }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1;
        [NonSerialized] double playedAt = double.NegativeInfinity;
        public bool isPlaying => Engine.time - playedAt < duration;
        public void Play() => playedAt = Engine.time;
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Only the name is kept; the length, channels, frequency and stream arguments are ignored,
        /// unlike Unity, which builds a clip of that shape.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>
        /// The clip is stored in `clip` here, whereas Unity plays it once without changing `clip`.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => this.clip = clip;
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>A Java object of the phone. The Java classes are stand-ins registered in
    /// AndroidClasses.cs; any other class name throws, as it does off the phone.</summary>
    public class AndroidJavaObject
    {
        static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>
        {
            ["com.pelvevel.xiaoxiaole.Unity2Android"] = typeof(Android.Unity2Android),
            ["com.pelvevel.eliminate.MainActivity"] = typeof(Android.MainActivity),
        };
        readonly object instance;

        public AndroidJavaObject(string className, params object[] args)
        {
            if (!classes.TryGetValue(className, out var type))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            instance = Activator.CreateInstance(type, args);
        }

        public T Call<T>(string methodName, params object[] args) =>
            (T)instance.GetType().GetMethod(methodName, args.Select(a => a.GetType()).ToArray()).Invoke(instance, args);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() => Engine.roots.Where(r => !r.hidden).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
