// The host's part for the first scene (LaunchPage): builds what the scene holds, then runs frames.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        // Runs before any object is built, so the scene below starts from a reset host.
        Host.Reset();
        // The tags matter: Camera.main looks for MainCamera, and BlockLayer and BasePopUp find
        // their parent with FindGameObjectWithTag("Canvas").
        GameObject cameraObject = new GameObject("Main Camera", typeof(Camera));
        cameraObject.tag = "MainCamera";
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        canvas.tag = "Canvas";

        GameObject launch = new GameObject("LaunchPageManager");
        // The object is inactive while the component is added, so, as in Unity, the manager's
        // Awake waits for SetActive(true), after the four iOS ids are set.
        launch.SetActive(false);
        LaunchPageManager manager = launch.AddComponent<LaunchPageManager>();
        manager.ios_full_version = "girlfriends.fullversion";
        manager.ios_all_content = "girlfriends.allcontent";
        manager.ios_all_level = "girlfriends.alllevel";
        manager.ios_no_ads = "girlfriends.noads";
        launch.SetActive(true);

        PluginManager.Instance.AddNetworkCheckCallBack(delegate
        {
            Console.WriteLine("Network check done at " + Time.time.ToString("F2") + " s");
        });
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        // One frame lets the manager's Start run before the UnlockManager values are printed.
        Host.RunFrames(1);
        Console.WriteLine("IAP ids in force: full version '" + UnlockManager.full_version + "', all content '" + UnlockManager.all_content
            + "', all level '" + UnlockManager.all_level + "', no ads '" + UnlockManager.no_ads + "'");
        Console.WriteLine("Current level: " + UnlockManager.currentLv + ", next scene: " + UnlockManager.loadingScenes);

        // The exit code is 0 only when the active scene becomes HomePage before RunUntil stops
        // waiting.
        bool home = Host.RunUntil(() => SceneManager.GetActiveScene().name == "HomePage", 30f);
        Console.WriteLine(home ? "Reached HomePage at " + Time.time.ToString("F2") + " s" : "HomePage not reached");
        Environment.ExitCode = home ? 0 : 1;
    }
}
