using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What a scene holds for every test: a fresh player, a main camera and a canvas.</summary>
public static class TestScene
{
    /// <summary>
    /// Set by AddCameraAndCanvas on every Reset. Create and the tests parent UI objects under it,
    /// so it must be set before they run.
    /// </summary>
    public static GameObject canvas;

    public static void Reset()
    {
        Host.Reset();
        // Each Reset gets its own temporary folder ("N" gives 32 hex digits with no dashes). Files
        // saved by one test never reach the next.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        // the game's static state as a new process starts it
        UnlockManager.full_version = "full_version";
        UnlockManager.all_content = "all_content";
        UnlockManager.all_level = "all_level";
        UnlockManager.no_ads = "no_ads";
        InputUtil.isOnUI = false;
        Messenger.Cleanup();
        AddCameraAndCanvas();
    }

    /// <summary>What every scene holds: a camera tagged MainCamera and a canvas tagged Canvas (call again in a newly loaded scene).</summary>
    public static void AddCameraAndCanvas()
    {
        // Camera.main finds the camera by the MainCamera tag. S, Move and the tests all convert
        // world points through it.
        GameObject cameraObject = new GameObject("Main Camera", typeof(Camera));
        cameraObject.tag = "MainCamera";
        canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        canvas.tag = "Canvas";
    }

    /// <summary>Adds a component on a new inactive object, lets the caller wire it as the scene would, then activates it.</summary>
    public static T Create<T>(string name, Action<T> wire = null, Transform parent = null) where T : Component
    {
        // The object stays inactive while wire runs, so Awake and OnEnable see the wired fields.
        // Activating first would run them on defaults.
        GameObject go = new GameObject(name);
        go.SetActive(false);
        // With worldPositionStays false, the object keeps its local values under the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        T c = go.AddComponent<T>();
        if (wire != null) wire(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>A tool's serialized start or end event (m_OnToolStart, m_OnToolEnd), which the scene wires.</summary>
    public static UnityEvent ToolEvent(BaseTool tool, string field)
    {
        // Looks only at non-public instance fields declared on BaseTool. A misspelt name makes
        // GetField return null and the cast throw.
        return (UnityEvent)typeof(BaseTool).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tool);
    }

    /// <summary>The host as EventSystem: a press on a tool, a move through world points (5 frames each, then holding), a release.</summary>
    public static PointerEventData Press(Component tool) { PointerEventData d = Host.PointerDown(tool.gameObject); Host.Step(); return d; }

    public static void Move(PointerEventData d, params Vector3[] path) { Move(d, 0, path); }

    public static void Move(PointerEventData d, int hold, params Vector3[] path)
    {
        foreach (Vector3 to in path)
        {
            // Each leg starts from where the pointer is now. The five steps at i/5 = 0.2, 0.4 …
            // 1.0 end exactly on the target.
            Vector2 from = d.position, end = Camera.main.WorldToScreenPoint(to);
            for (int i = 1; i <= 5; i++) { Host.PointerMove(d, Vector2.Lerp(from, end, i / 5f)); Host.Step(); }
            Host.RunFrames(hold);
        }
    }

    /// <summary>
    /// The default 0.5 s gives a released tool time to tween back. The drag test waits the same
    /// time before checking the start position.
    /// </summary>
    public static void Release(PointerEventData d, float wait = 0.5f) { Host.PointerUp(d); Host.RunSeconds(wait); }
}
