// Stand-in for Unity's runtime services (UnityEngine, UnityEngine.SceneManagement): Time, Debug, Application,
// PlayerPrefs (a JSON file), Resources, Input, Screen, SceneManager, and the asset, audio, render, light and
// camera types, which hold values only except where noted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
        /// <summary>
        /// Only prints a line here, unlike Unity, where it pauses the editor.
        /// </summary>
        public static void Break() { Console.WriteLine("Debug.Break"); }
        /// <summary>
        /// DrawLine and DrawRay draw nothing in this stub, unlike Unity, which shows the line in
        /// the Scene view (and in the Game view with gizmos on).
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        /// <summary>UNITY_DATA_PATH, else ./Assets.</summary>
        public static string dataPath
        {
            get { return Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.GetFullPath("Assets"); }
        }
        public static void Quit() { Engine.s_quit = true; }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; private set; }
    }

    public static class Resources
    {
        /// <summary>dataPath/Resources/NAME.bytes as a TextAsset, or null.</summary>
        public static Object Load(string path)
        {
            string file = Path.Combine(Application.dataPath, "Resources", path + ".bytes");
            return File.Exists(file) ? new TextAsset(File.ReadAllBytes(file)) { name = path } : null;
        }
    }

    /// <summary>Kept in memory and written by Save to UNITY_PLAYERPREFS (else ./PlayerPrefs.json), read back at start.</summary>
    public static class PlayerPrefs
    {
        public sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store s_store = Read();

        static string FilePath { get { return Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? Path.GetFullPath("PlayerPrefs.json"); } }

        static Store Read()
        {
            try { return JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)); }
            catch (IOException) { return new Store(); }
        }

        static void Remove(string key) { s_store.Ints.Remove(key); s_store.Floats.Remove(key); s_store.Strings.Remove(key); }

        public static void SetInt(string key, int value) { Remove(key); s_store.Ints[key] = value; }
        public static void SetFloat(string key, float value) { Remove(key); s_store.Floats[key] = value; }
        public static void SetString(string key, string value) { Remove(key); s_store.Strings[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { int v; return s_store.Ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { float v; return s_store.Floats.TryGetValue(key, out v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { string v; return s_store.Strings.TryGetValue(key, out v) ? v : defaultValue; }
        public static bool HasKey(string key) { return s_store.Ints.ContainsKey(key) || s_store.Floats.ContainsKey(key) || s_store.Strings.ContainsKey(key); }
        public static void DeleteAll() { s_store = new Store(); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(s_store)); }
        /// <summary>Host: reads the file again, as a new run of the player does.</summary>
        public static void Reload() { s_store = Read(); }
    }

    public enum KeyCode { None = 0, E = 101, L = 108, M = 109, N = 110, P = 112 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        static readonly HashSet<string> s_buttons = new HashSet<string>(), s_buttonsDown = new HashSet<string>();
        internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }
        public static bool GetButton(string name) { return s_buttons.Contains(name); }
        public static bool GetButtonDown(string name) { return s_buttonsDown.Contains(name); }
        public static float GetAxis(string name) { float v; return s_axes.TryGetValue(name, out v) ? v : 0f; }

        internal static void SetButton(string name, bool held)
        {
            if (held && s_buttons.Add(name)) s_buttonsDown.Add(name);
            if (!held) s_buttons.Remove(name);
        }
        internal static void EndFrame() { s_keysDown.Clear(); s_buttonsDown.Clear(); }
        internal static void Reset() { EndFrame(); s_buttons.Clear(); s_axes.Clear(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] float m_Volume = 1f;
        public AudioClip clip;
        public float pitch = 1f, minDistance = 1f, spatialBlend;
        public bool loop;

        /// <summary>Clamped to 0..1, as Unity does.</summary>
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which starts playing the clip.
        /// </summary>
        public void Play() { }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which creates a temporary audio source at the
        /// position, plays the clip and then destroys that source.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new Shader with the given name, unlike Unity, which returns null when
        /// no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        [NonSerialized] Material m_instance;
        public Bounds bounds;

        /// <summary>A per-renderer copy of sharedMaterial, made on first use.</summary>
        public Material material
        {
            get { if (m_instance == null && sharedMaterial != null) sharedMaterial = m_instance = new Material(sharedMaterial); return m_instance; }
            set { sharedMaterial = m_instance = value; }
        }
    }
    public class MeshRenderer : Renderer { }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Always returns true without playing anything, unlike Unity, which returns false when
        /// there is no default clip to play.
        /// </summary>
        public bool Play() { return true; }
        public void Rewind() { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>Perspective projection to pixels; z is the depth along the camera's forward.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z, aspect = (float)Screen.width / Screen.height;
            return new Vector3((v.x / (h * aspect) + 1f) * 0.5f * Screen.width, (v.y / h + 1f) * 0.5f * Screen.height, v.z);
        }
    }

    public class GUIStyle { public int fontSize; }
    public class GUISkin { public GUIStyle label = new GUIStyle(), box = new GUIStyle(); }

    /// <summary>Immediate-mode GUI: drawing does nothing here.</summary>
    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin = new GUISkin();
        public static void DrawTexture(Rect position, Texture image) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.s_pendingScene = sceneBuildIndex; }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation { m_scene = sceneBuildIndex };
            Engine.s_loads.Add(op);
            return op;
        }
    }
}
