// Stand-in for the Unity engine's runtime services: Debug, Application, PlayerPrefs, Resources, SceneManager, Input, Screen, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        /// <summary>
        /// Only the message is printed here, whereas Unity's LogException logs the whole exception
        /// with its stack trace.
        /// </summary>
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e.Message); }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static partial class Application
    {
        /// <summary>
        /// These are fixed values in this stub: never the editor and always a Linux player,
        /// whatever machine the host runs on.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate = -1;
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }
        /// <summary>The host may point this elsewhere; a test uses its own folder.</summary>
        public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
        public static readonly List<string> openedUrls = new List<string>();
        /// <summary>
        /// The URL is recorded and printed but not opened, unlike Unity, which hands it to the
        /// system to open.
        /// </summary>
        public static void OpenURL(string url) { openedUrls.Add(url); Console.WriteLine("OpenURL " + url); }
        /// <summary>
        /// Only a flag is set here for the host to read, whereas Unity's player shuts down on this
        /// call.
        /// </summary>
        public static void Quit() { Host.quitRequested = true; }
    }

    public static partial class PlayerPrefs
    {
        static Dictionary<string, string> s_values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('\t');
                        if (i > 0) s_values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return s_values;
            }
        }

        internal static void Reset() { s_values = null; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v; int r; return Values.TryGetValue(key, out v) && int.TryParse(v, out r) ? r : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); }

        /// <summary>
        /// Nothing reaches the file unless this is called, whereas Unity also writes preferences to
        /// disk when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value)));
        }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static partial class Resources
    {
        static Dictionary<string, Object> s_registered = new Dictionary<string, Object>();

        /// <summary>Host: registers a prefab or asset under a Resources path. A GameObject becomes an asset (out of the scene, never updated).</summary>
        public static void Register(string path, Object asset)
        {
            GameObject go = asset as GameObject ?? (asset is Component ? ((Component)asset).gameObject : null);
            if (go != null)
            {
                bool active = go.m_activeSelf;
                go.m_activeSelf = false;
                Host.UnregisterRoot(go);
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.m_isAsset = true;
                go.m_activeSelf = active;
                asset = go;
            }
            s_registered[path] = asset;
        }

        internal static void Clear() { s_registered.Clear(); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            Object o;
            if (s_registered.TryGetValue(path, out o))
            {
                if (type.IsInstanceOfType(o)) return o;
                GameObject go = o as GameObject;
                if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                return null;
            }
            // Any unregistered path is answered by AudioClip.Placeholder, whereas Unity's Load
            // returns null when no asset exists at the path.
            if (type == typeof(AudioClip)) return AudioClip.Placeholder(path);
            if (type == typeof(Texture2D) || type == typeof(Sprite) || type == typeof(Texture))
            {
                string file = Path.Combine(Application.dataPath, "Resources", path + ".png");
                if (!File.Exists(file)) return null;
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                tex.name = Path.GetFileName(path);
                if (type != typeof(Sprite)) return tex;
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                s.name = tex.name;
                return s;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object o;
            if (s_registered.TryGetValue(path, out o) && o is SpriteSheet)
                return ((SpriteSheet)o).sprites.OfType<T>().ToArray();
            T one = Load<T>(path);
            return one != null ? new[] { one } : new T[0];
        }

        /// <summary>
        /// The load runs at once and the request is complete before it is returned, whereas Unity
        /// may finish the request on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            ResourceRequest rr = new ResourceRequest();
            rr.asset = Load<T>(path);
            rr.Complete();
            return rr;
        }

    }

    public class TextAsset : Object
    {
    }

    /// <summary>Host: a sprite sheet registered with Resources, as Unity's multiple-sprite texture.</summary>
    public class SpriteSheet : Object
    {
        public Sprite[] sprites;
    }

    public static partial class Input
    {
        public static Vector3 mousePosition;
        public static bool multiTouchEnabled = true;
        public static int touchCount;
        static HashSet<int> s_buttons = new HashSet<int>(), s_down = new HashSet<int>();
        static HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();

        /// <summary>Host: presses or releases a mouse button; the press counts as "down" for this frame.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && s_buttons.Add(button)) s_down.Add(button);
            if (!pressed) s_buttons.Remove(button);
        }
        /// <summary>Host: a key pressed in this frame.</summary>
        public static void PressKey(KeyCode key) { s_keysDown.Add(key); }

        public static bool GetMouseButton(int button) { return s_buttons.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return s_down.Contains(button); }
        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }

        internal static void EndOfFrame() { s_down.Clear(); s_keysDown.Clear(); }
        internal static void Reset() { EndOfFrame(); s_buttons.Clear(); mousePosition = Vector3.zero; touchCount = 0; }
    }

    public enum KeyCode { Escape = 27 }

    public static partial class Screen
    {
        /// <summary>
        /// These are plain fields with a fixed starting size, whereas Unity's Screen.width and
        /// height are read-only values taken from the actual display.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    /// <summary>
    /// The type argument is dropped here, so nothing can add the required component the way Unity's
    /// AddComponent does.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static partial class SceneManager
    {
        static Scene s_active = new Scene { name = "LaunchPage" };
        static List<KeyValuePair<string, AsyncOperation>> s_pending = new List<KeyValuePair<string, AsyncOperation>>();

        /// <summary>Raised after a scene load, so that the host can build that scene's objects.</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return s_active; }

        public static void LoadScene(string sceneName) { s_pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, new AsyncOperation())); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AsyncOperation op = new AsyncOperation();
            s_pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        internal static void EndOfFrame()
        {
            foreach (KeyValuePair<string, AsyncOperation> p in s_pending.ToArray())
            {
                if (!p.Value.allowSceneActivation) continue;
                s_pending.Remove(p);
                foreach (GameObject go in Host.Roots())
                    if (!go.m_dontDestroy) Host.DestroyNow(go);
                s_active = new Scene { name = p.Key };
                Console.WriteLine("Scene loaded: " + p.Key);
                p.Value.Complete();
                if (sceneLoaded != null) sceneLoaded(s_active, LoadSceneMode.Single);
            }
        }

        internal static void Reset()
        {
            s_active = new Scene { name = "LaunchPage" };
            s_pending.Clear();
            sceneLoaded = null;
        }
    }
}
