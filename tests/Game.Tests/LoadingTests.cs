/*
 * Tests the three loading screens. Loading is a singleton reached through Loading.current and
 * built from a Resources prefab. Loading2 types a rule before loading. Loading3 fades and mutes.
 * Prefabs are assembled in code and registered with Resources, then the host is advanced in
 * simulated time. Each test appends to a list from the OnLoadStart, OnLoadEnd and OnRemoved events
 * (and the next page's hook), so one assert fixes both the order and the state seen at each step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LoadingTests
{
    /// <summary>A page of the next scene: its preload completes at once and hands over to the loading.</summary>
    class ProbePage : GamePageManager
    {
        /// <summary>
        /// Static because the page is created by the sceneLoaded handler rather than by the test,
        /// which sets the list before loading starts.
        /// </summary>
        public static List<string> log;
        protected override void Init() { }
        /// <summary>
        /// Records whether Loading.current was already cleared when the new page was told the
        /// loading was removed.
        /// </summary>
        protected override void OnLoadingRemoved() { log.Add("page " + (Loading.current == null)); }
    }

    /// <summary>
    /// Builds the Loading prefab while inactive, so the component's Awake does not run before its
    /// fields are assigned, then activates it once wired.
    /// </summary>
    static Loading RegisterLoading()
    {
        GameObject prefab = new GameObject("Loading", typeof(RectTransform));
        prefab.SetActive(false);
        Loading l = prefab.AddComponent<Loading>();
        l.canvas = prefab.AddComponent<Canvas>();
        l.block = TestScene.Create<Image>("Block", null, prefab.transform);
        l.content = TestScene.Create<Image>("Content", null, prefab.transform).gameObject;
        TestScene.Create<Image>("Bg", null, l.content.transform);
        l.girl1 = TestScene.Create<Image>("Girl1", null, l.content.transform);
        l.girl2 = TestScene.Create<Image>("Girl2", null, l.content.transform);
        l.girl3 = TestScene.Create<Image>("Girl3", null, l.content.transform);
        // The girls start hidden so the test can watch them appear one by one.
        foreach (Image g in new[] { l.girl1, l.girl2, l.girl3 }) g.gameObject.SetActive(false);
        Resources.Register("Loading", prefab);
        prefab.SetActive(true);
        // Cleared so the next Loading.Create starts with no current loading.
        Loading.current = null;
        return l;
    }

    /// <summary>The Loading2 prefab as the scenes hold it (also used by the Level 6 test).</summary>
    internal static void RegisterLoading2()
    {
        GameObject prefab = new GameObject("Loading2", typeof(RectTransform));
        prefab.SetActive(false);
        Loading2 l = prefab.AddComponent<Loading2>();
        l.group = prefab.AddComponent<CanvasGroup>();
        l.title = TestScene.Create<Text>("Title", null, prefab.transform);
        l.text1 = TestScene.Create<Text>("Text1", null, prefab.transform);
        l.text2 = TestScene.Create<Text>("Text2", null, prefab.transform);
        l.text3 = TestScene.Create<Text>("Text3", null, prefab.transform);
        l.text4 = TestScene.Create<Text>("Text4", null, prefab.transform);
        Resources.Register("Loading2", prefab);
        prefab.SetActive(true);
    }

    [Fact]
    public void LoadingShowsGirlsLoadsLevelThenThePageRemovesIt()
    {
        TestScene.Reset();
        Messenger.Cleanup();
        RegisterLoading();
        List<string> log = ProbePage.log = new List<string>();
        // Every loaded scene gets a camera and canvas, and only Level1 gets the probe page.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            TestScene.AddCameraAndCanvas();
            if (scene.name == "Level1") TestScene.Create<ProbePage>("Level1Page");
        };

        Loading l = Loading.Create("Level1");
        // While a loading is current, Create returns the same instance; the log later shows Level1
        // loading, so the second scene name was not taken.
        Assert.Same(l, Loading.Create("Level2"));
        Assert.Same(l, Loading.current);
        Assert.True(InputUtil.isOnUI);
        l.OnLoadStart += x => log.Add("start " + SceneManager.GetActiveScene().name);
        // Logs whether the analytics plugin had already received the level1 user property when
        // OnLoadEnd fired.
        l.OnLoadEnd += x => log.Add("end " + SceneManager.GetActiveScene().name + " "
            + PluginManager.Instance.analyticsPlugin.events.Contains("SetUserProperty level=level1"));
        l.OnRemoved += x => log.Add("removed " + (Loading.current == null));

        // The girls appear one per interval: at 0.25 s only girl1 is shown, and by 0.75 s girl2 is
        // shown but not girl3.
        Host.RunSeconds(0.25f);
        Assert.True(l.girl1.gameObject.activeSelf);
        Assert.False(l.girl2.gameObject.activeSelf);
        Host.RunSeconds(0.5f);
        Assert.True(l.girl2.gameObject.activeSelf);
        Assert.False(l.girl3.gameObject.activeSelf);

        // The block fades to opaque before the scene switch.
        Assert.True(Host.RunUntil(() => l.block.color.a > 0.99f, 3f));
        Assert.True(Host.RunUntil(() => log.Count == 4, 2f));
        // Start fires while LaunchPage is still active. End fires in Level1 after the property was
        // set. Removed fires after current is cleared, and the page hook comes last.
        Assert.Equal(new[] { "start LaunchPage", "end Level1 True", "removed True", "page True" }, log);
        Assert.Equal(0f, l.block.color.a);
        Assert.False(InputUtil.isOnUI);
        // One more frame is needed before the destroyed loading reads as null and leaves the
        // canvas empty.
        Host.Step();
        Assert.True(!l && TestScene.canvas.transform.childCount == 0);
    }

    [Fact]
    public void LaunchLoadingSkipsTheGirls()
    {
        TestScene.Reset();
        RegisterLoading();
        // A null scene with isLaunchLoading set still raises OnLoadStart within two frames but
        // never shows girl1 or girl3.
        Loading l = Loading.Create(null);
        l.isLaunchLoading = true;
        bool started = false;
        l.OnLoadStart += x => started = true;

        Host.RunFrames(2);
        Assert.True(started);
        Assert.False(l.girl1.gameObject.activeSelf || l.girl3.gameObject.activeSelf);
    }

    [Fact]
    public void RuleScreenTypesTheRuleThenLoadsItsLevel()
    {
        TestScene.Reset();
        RegisterLoading2();
        PlayerPrefs.SetInt("audio", 1);
        AudioListener.volume = 0;
        // Instantiated straight from the prefab and started by hand through ShowLoading, rather
        // than through a Create factory.
        Loading2 l = Object.Instantiate(Resources.Load<GameObject>("Loading2")).GetComponent<Loading2>();
        l.nextScene = "Level1";
        l.isAutoLoad = true;
        List<string> log = new List<string>();
        AudioSource type = null;
        l.OnLoadStart += () => log.Add("start " + l.text1.text + " " + type.isPlaying);
        l.OnLoadEnd += () => log.Add("end " + SceneManager.GetActiveScene().name);
        l.OnRemoved += () => log.Add("removed");
        l.StartCoroutine(l.ShowLoading());

        Host.RunSeconds(1f);
        // After 1 s exactly the rule sound then the typing sound have played.
        Assert.Equal(new[] { "Rule No.1", "Type" }, AudioSource.played);
        Assert.Equal("Rule No.1:", l.title.text);
        type = AudioManager.Instance.GetComponents<AudioSource>().First(s => s.clip != null && s.clip.name == "Type");
        Assert.True(type.isPlaying);
        Host.RunSeconds(2f);
        // After 3 s the text is partly typed, 1 to 30 characters.
        Assert.InRange(l.text1.text.Length, 1, 30);

        Assert.True(Host.RunUntil(() => log.Count == 3, 6f));
        // By load start the full sentence is typed and the typing sound has stopped.
        Assert.Equal(new[] { "start Birthday needs a Cake. Really?! False", "end Level1", "removed" }, log);
        Host.Step();
        Assert.Equal(1f, AudioListener.volume);
        Assert.True(!l);
    }

    [Fact]
    public void FadeLoadingMutesLoadsAndRestoresVolume()
    {
        TestScene.Reset();
        // Level4 is made active first so Loading3.preSceneName can be checked as the scene left
        // behind.
        SceneManager.LoadScene("Level4");
        Host.Step();
        Loading3 l = TestScene.Create<Loading3>("Loading3", x =>
        {
            x.group = x.gameObject.AddComponent<CanvasGroup>();
            x.nextScene = "Level5";
            x.isAutoLoad = true;
        });
        List<string> log = new List<string>();
        // Logs alpha and volume at load start; the expected "1 0" means fully faded in and fully
        // muted.
        l.OnLoadStart += () => log.Add("start " + l.group.alpha + " " + AudioListener.volume);
        l.OnLoadEnd += () => log.Add("end " + SceneManager.GetActiveScene().name + " " + Loading3.preSceneName);
        l.OnRemoved += () => log.Add("removed " + l.group.alpha);
        l.StartCoroutine(l.ShowLoading());

        Host.RunSeconds(0.25f);
        // Partway through the fade, 0.25 s in, the volume is between full and silent.
        Assert.InRange(AudioListener.volume, 0.1f, 0.9f);
        Assert.True(Host.RunUntil(() => log.Count == 3, 3f));
        Assert.Equal(new[] { "start 1 0", "end Level5 Level4", "removed 0" }, log);
        Host.Step();
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void LoadingNotYetLoadingGoesWhenAPurchaseOpens()
    {
        TestScene.Reset();
        // isAutoLoad is left unset, so this screen waits and does not load.
        Loading3 l = TestScene.Create<Loading3>("Loading3", x => x.nextScene = "Level5");
        Host.Step();
        PluginManager.Instance.PurchaseById(UnlockManager.full_version, SkuType.Managed);
        // Opening a full-version purchase destroys the waiting screen, but only by the next frame.
        Assert.True(l);
        Host.Step();
        Assert.False(l);
    }
}
