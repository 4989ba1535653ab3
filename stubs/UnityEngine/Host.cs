// Stand-in for the Unity engine's player loop: the host (example or test) drives frames through Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Host
    {
        public const float FrameTime = 1f / 60f;

        static List<GameObject> s_roots = new List<GameObject>();
        static List<MonoBehaviour> s_toStart = new List<MonoBehaviour>();
        static List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        static Dictionary<string, MethodInfo> s_messageCache = new Dictionary<string, MethodInfo>();

        /// <summary>Raised each frame after Update with (scaled delta, unscaled delta): DOTween's clock.</summary>
        internal static event Action<float, float> Tick;
        /// <summary>Raised by Reset so that other stand-ins clear their static state.</summary>
        internal static event Action Resetting;
        internal static List<Action> endOfFrame = new List<Action>();

        public static bool quitRequested;

        /// <summary>Destroys every object and clears the engine's static state (a fresh player).</summary>
        public static void Reset()
        {
            // objects made by OnDestroy during teardown (a lazy singleton's Instance) go too
            for (int pass = 0; pass < 3 && s_roots.Count > 0; pass++)
                foreach (GameObject go in s_roots.ToArray()) DestroyNow(go);
            s_roots.Clear();
            s_toStart.Clear();
            s_pendingDestroy.Clear();
            endOfFrame.Clear();
            Time.Reset();
            quitRequested = false;
            Resources.Clear();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Input.Reset();
            // The screen size goes back to a fixed 1920 by 1080 here, whereas Unity's Screen
            // reports the real display or window.
            Screen.width = 1920;
            Screen.height = 1080;
            if (Resetting != null) Resetting();
        }

        /// <summary>Runs one frame of FrameTime seconds.</summary>
        public static void Step()
        {
            // Every frame here lasts exactly FrameTime and Step sends no FixedUpdate, whereas
            // Unity's player has varying frame lengths and calls FixedUpdate on its own fixed
            // timestep.
            Time.Advance(FrameTime);
            foreach (MonoBehaviour mb in s_toStart.ToArray())
                if (mb && !mb.m_started && mb.isActiveAndEnabled) StartBehaviour(mb);
            foreach (MonoBehaviour mb in AllBehaviours())
            {
                if (!mb || !mb.isActiveAndEnabled) continue;
                if (!mb.m_started) continue;
                CallMessage(mb, "Update");
            }
            foreach (MonoBehaviour mb in AllBehaviours())
            {
                if (!mb || !mb.gameObject.activeInHierarchy) continue;
                RunInvokes(mb);
                foreach (Coroutine co in mb.m_coroutines.ToArray()) co.Resume(false);
            }
            if (Tick != null) Tick(Time.deltaTime, Time.unscaledDeltaTime);
            foreach (MonoBehaviour mb in AllBehaviours())
                if (mb && mb.isActiveAndEnabled && mb.m_started) CallMessage(mb, "LateUpdate");
            foreach (MonoBehaviour mb in AllBehaviours())
            {
                if (!mb || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine co in mb.m_coroutines.ToArray()) co.Resume(true);
            }
            foreach (Action a in endOfFrame.ToArray()) a();
            endOfFrame.Clear();
            foreach (KeyValuePair<Object, float> d in s_pendingDestroy.ToArray())
            {
                if (d.Value > Time.time) continue;
                s_pendingDestroy.Remove(d);
                if (d.Key) DestroyNow(d.Key);
            }
            SceneManager.EndOfFrame();
            Input.EndOfFrame();
        }

        public static void RunFrames(int count) { for (int i = 0; i < count && !quitRequested; i++) Step(); }

        /// <summary>Runs frames for the given game seconds (unscaled).</summary>
        public static void RunSeconds(float seconds)
        {
            float end = Time.unscaledTime + seconds - FrameTime / 2;
            while (Time.unscaledTime < end && !quitRequested) Step();
        }

        /// <summary>Runs frames until the condition holds or the time limit passes; answers the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || quitRequested) return false;
                Step();
            }
            return true;
        }

        /// <summary>Sends OnApplicationPause to every active behaviour, as the player does when the app goes to or leaves the background.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in AllBehaviours())
                if (mb && mb.isActiveAndEnabled) CallMessage(mb, "OnApplicationPause", paused);
        }

        internal static IEnumerable<GameObject> Roots() { return s_roots.Where(g => g).ToArray(); }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in s_roots.ToArray()) Walk(root.transform, list);
            return list;
        }

        static void Walk(Transform t, List<GameObject> list)
        {
            if (t.m_destroyed) return;
            list.Add(t.gameObject);
            foreach (Transform ch in t.m_children.ToArray()) Walk(ch, list);
        }

        static List<MonoBehaviour> AllBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in AllSceneObjects())
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        internal static void RegisterRoot(GameObject go) { if (!go.m_isAsset && !s_roots.Contains(go)) s_roots.Add(go); }
        internal static void UnregisterRoot(GameObject go) { s_roots.Remove(go); }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo found;
            if (s_messageCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            s_messageCache[key] = found;
            return found;
        }

        internal static object CallMessage(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMessage(mb.GetType(), name);
            if (m == null) return null;
            object ret;
            try
            {
                ret = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            // Any message that returns an IEnumerator, Update and LateUpdate included, is started
            // as a coroutine here, whereas Unity runs Start as a coroutine but reports an error
            // for an Update coroutine.
            if (ret is IEnumerator && mb.gameObject.activeInHierarchy) mb.StartCoroutine((IEnumerator)ret);
            return ret;
        }

        internal static void SendMessageTo(MonoBehaviour mb, string name) { CallMessage(mb, name); }

        internal static void Awaken(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.m_awoken) return;
            mb.m_awoken = true;
            CallMessage(mb, "Awake");
            if (mb.m_destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) CallMessage(mb, "OnEnable");
            s_toStart.Add(mb);
        }

        static void StartBehaviour(MonoBehaviour mb)
        {
            mb.m_started = true;
            s_toStart.Remove(mb);
            CallMessage(mb, "Start");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            List<GameObject> list = new List<GameObject>();
            Walk(go.transform, list);
            foreach (GameObject g in list)
            {
                if (g != go && !g.m_activeSelf) continue;
                if (active && !g.activeInHierarchy) continue;
                foreach (Component c in g.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_destroyed) continue;
                    if (active)
                    {
                        if (!mb.m_awoken) Awaken(mb);
                        else if (mb.enabled) CallMessage(mb, "OnEnable");
                    }
                    else if (mb.m_awoken)
                    {
                        mb.StopAllCoroutines();
                        if (mb.enabled) CallMessage(mb, "OnDisable");
                    }
                }
            }
        }

        /// <summary>Wakes a new hierarchy: Awake and OnEnable on every active behaviour.</summary>
        internal static void AwakenHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            List<GameObject> list = new List<GameObject>();
            Walk(go.transform, list);
            foreach (GameObject g in list)
                if (g.activeInHierarchy)
                    foreach (Component c in g.m_components.ToArray()) Awaken(c);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) ActivationChanged(go, false);
                DestroyTree(go.transform);
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                s_roots.Remove(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_awoken)
                {
                    mb.StopAllCoroutines();
                    if (mb.isActiveAndEnabled) CallMessage(mb, "OnDisable");
                    CallMessage(mb, "OnDestroy");
                }
                c.m_destroyed = true;
                c.gameObject.m_components.Remove(c);
                return;
            }
            obj.m_destroyed = true;
        }

        static void DestroyTree(Transform t)
        {
            foreach (Transform ch in t.m_children.ToArray()) DestroyTree(ch);
            foreach (Component c in t.gameObject.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_awoken)
                {
                    mb.StopAllCoroutines();
                    mb.m_invokes.Clear();
                    CallMessage(mb, "OnDestroy");
                }
                c.m_destroyed = true;
            }
            t.gameObject.m_destroyed = true;
        }

        internal class Invocation
        {
            public string method;
            public float time;
            public float repeat;
            public Invocation(string method, float time, float repeat) { this.method = method; this.time = time; this.repeat = repeat; }
        }

        static void RunInvokes(MonoBehaviour mb)
        {
            foreach (Invocation inv in mb.m_invokes.ToArray())
            {
                if (inv.time > Time.time || !mb) continue;
                if (inv.repeat > 0) inv.time += inv.repeat;
                else mb.m_invokes.Remove(inv);
                CallMessage(mb, inv.method);
            }
        }
    }
}
