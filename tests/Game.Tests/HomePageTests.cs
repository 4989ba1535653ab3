/*
 * Tests the home page, its bouncing logo and the page-level ad handling by building each scene by
 * hand with TestScene, advancing frames or seconds with Host, and asserting on scene names, played
 * audio, analytics events, opened URLs and Time.timeScale. Home resets the scene, sets
 * UnlockManager.loadingScenes to "HomePage" and fills the manager's fields in the creation
 * callback. Ready waits for the loaded background and the enabled play button, and the play test
 * needs that wait before its clicks take effect. The back-key test adds a Loading object and then
 * removes it to show that the quit prompt is held back while loading is present. The ad test
 * resumes the app under different loadingScenes values and checks which ads appear, the pause and
 * restore of time scale, and what happens once the page is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using AT = BasePageManager.AssetType;

public class HomePageTests
{
    /// <summary>
    /// Creates a named object with a RectTransform under parent. GetComponent is tried before
    /// AddComponent, so asking for RectTransform returns the one the constructor already added
    /// instead of adding a second.
    /// </summary>
    static T Child<T>(Transform parent, string name) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static BasePageManager.Asset Asset(string path, AT type)
    {
        return new BasePageManager.Asset { path = path, type = type };
    }

    static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Optional girl textures become the materials' starting mainTexture, so a caller can check
    /// that the page puts them back. The three preload assets are the background sprite and two
    /// skeleton textures, which the page later assigns to bg and the two materials.
    /// </summary>
    static HomePageManager Home(Texture girl1 = null, Texture girl2 = null)
    {
        TestScene.Reset();
        UnlockManager.loadingScenes = "HomePage";
        Transform canvas = TestScene.canvas.transform;
        return TestScene.Create<HomePageManager>("HomePage", h =>
        {
            h.preLoadTextures = new[]
            {
                Asset("bg/homebg.png", AT.Sprite),
                Asset("animation/home/skeleton.png", AT.Texture2D),
                Asset("animation/home/skeleton2.png", AT.Texture2D),
            };
            // Two separate materials, each built on the Spine/Skeleton shader, so each girl's
            // texture can be swapped and checked on its own.
            h.girlMat1 = new Material(Shader.Find("Spine/Skeleton")) { mainTexture = girl1 };
            h.girlMat2 = new Material(Shader.Find("Spine/Skeleton")) { mainTexture = girl2 };
            h.logoAnimator = Child<Animator>(canvas, "logo");
            h.btnPlay = Child<Image>(canvas, "btnPlay");
            // Play clicks reach OnClickPlay through this listener, and Ready later polls this
            // Button's enabled flag.
            h.btnPlay.gameObject.AddComponent<Button>().onClick.AddListener(h.OnClickPlay);
            // The particle child is found with GetComponentInChildren after a valid play click,
            // and the test expects it to be playing.
            Child<Particle2DUGUI>(h.btnPlay.transform, "particle");
            h.bg = new GameObject("bg").AddComponent<SpriteRenderer>();
            // One object serves as both the store and the rate-us button.
            h.btnStore = h.btnRateus = Child<RectTransform>(canvas, "btns");
            h.privacyUrl = "https://x.io/privacy";
        });
    }

    /// <summary>
    /// Vectors within 0.01 of each other pass, so a tweened scale of (0.995, 1, 1) matches
    /// Vector3.one.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.01f);
    }

    /// <summary>
    /// Polls for up to 6 seconds. The test fails unless the background sprite is set and the play
    /// button's Button is enabled.
    /// </summary>
    static void Ready(HomePageManager home)
    {
        Assert.True(Host.RunUntil(() => home.bg.sprite != null && home.btnPlay.GetComponent<Button>().enabled, 6f));
    }

    /// <summary>
    /// Steps one frame after the key press so the page's update sees Escape.
    /// </summary>
    static void Escape() { Input.PressKey(KeyCode.Escape); Host.Step(); }

    [Fact]
    public void HomeAnimatesInAndRestoresGirls()
    {
        // Each 1x1 texture is a distinct instance, so Assert.Same and == can tell the originals
        // from the loaded ones.
        Texture girl1 = new Texture2D(1, 1), girl2 = new Texture2D(1, 1);
        HomePageManager home = Home(girl1, girl2);

        // Within a second the preload finishes, and the page uses the very instances stored in the
        // shared loadedSprite and loadedTexture2D registries.
        Assert.True(Host.RunUntil(() => home.bg.sprite != null, 1f));
        Assert.Same(BasePageManager.loadedSprite["bg/homebg.png"], home.bg.sprite);
        var loaded = BasePageManager.loadedTexture2D;
        Assert.Same(loaded["animation/home/skeleton.png"], home.girlMat1.mainTexture);
        Assert.Same(loaded["animation/home/skeleton2.png"], home.girlMat2.mainTexture);
        // The play button starts at zero scale and only grows to one later in the intro, as
        // checked below with Near.
        Assert.Equal(Vector3.zero, home.btnPlay.transform.localScale);
        // Entering the home page logs exactly one module event.
        Assert.Equal(new[] { "salon2.0_cover" }, ModuleManager.Instance.events);

        // The intro plays "breakup" and then "freedom", in that order and with nothing else.
        Host.RunUntil(() => AudioSource.played.Contains("freedom"), 6f);
        Assert.Equal(new[] { "breakup", "freedom" }, AudioSource.played);
        // At the end of the intro the logo rests at y -467 (two decimals) with its animator in the
        // "animation" state.
        Assert.Equal(-467f, home.logoAnimator.transform.localPosition.y, 2);
        Assert.Equal("animation", home.logoAnimator.currentState);
        Near(Vector3.one, home.btnPlay.transform.localScale);
        Assert.True(home.btnPlay.GetComponent<Button>().enabled);

        // Deactivating the page puts back the textures the materials had before loading.
        home.gameObject.SetActive(false);
        Assert.True(home.girlMat1.mainTexture == girl1 && home.girlMat2.mainTexture == girl2);
    }

    [Fact]
    public void PlayGoesToStoryOnceReady()
    {
        HomePageManager home = Home();
        // Cleared so that the value the page sets on leaving can be checked.
        HomePageManager.currentSceneName = "";
        Assert.True(Host.RunUntil(() => home.bg.sprite != null, 1f));
        // A click before Ready is ignored: three frames later currentSceneName is still empty.
        Host.Click(home.btnPlay.gameObject);
        Host.RunFrames(3);
        Assert.Equal("", HomePageManager.currentSceneName);

        Ready(home);
        Host.Click(home.btnPlay.gameObject);
        // A valid click starts the particle at once and switches to LoadingPage within 0.1 s, with
        // StoryPage as the target and HomePage as the scene left.
        Assert.True(home.btnPlay.GetComponentInChildren<Particle2DUGUI>().isPlaying);
        Assert.True(Host.RunUntil(() => Scene == "LoadingPage", 0.1f));
        Assert.Equal("StoryPage", UnlockManager.loadingScenes);
        Assert.Equal("HomePage", HomePageManager.currentSceneName);

        // On a fresh home page with a cross-promo ad ready under id "open", play shows the ad
        // instead of loading.
        home = Home();
        Ready(home);
        PluginManager.Instance.adsPlugin.ReadyAdForTest(AdType.AdTypeCrossPromoAds, "open", 2723);
        Host.Click(home.btnPlay.gameObject);
        Host.RunFrames(10);
        Assert.NotEqual("LoadingPage", Scene);
        Assert.Contains("SendEvent open_ads_showed ad_id=open", PluginManager.Instance.analyticsPlugin.events);
        PluginManager.Instance.adsPlugin.CloseAdForTest();
        // After the ad closes, time scale is back to 1, and only then does the switch to
        // LoadingPage happen.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Host.RunUntil(() => Scene == "LoadingPage", 0.1f));
    }

    [Fact]
    public void RateUsAndPrivacyOpen()
    {
        HomePageManager home = Home();
        // The RateUsPopUp prefab is registered under the name the page loads it by.
        GameObject prefab = new GameObject("RateUsPopUp", typeof(RectTransform));
        Resources.Register("RateUsPopUp", prefab);
        prefab.AddComponent<RateUsPopUp>();
        Application.openedUrls.Clear();

        // Rate us places a RateUsPopUp under the canvas.
        home.OnClickRateus();
        Assert.NotNull(TestScene.canvas.GetComponentInChildren<RateUsPopUp>());

        // Privacy opens the configured privacy address, exactly once.
        home.OnClickPrivacy();
        Assert.Equal(new[] { "https://x.io/privacy" }, Application.openedUrls);
    }

    [Fact]
    public void BackKeyAsksToQuitWithoutLoading()
    {
        Home();
        GameObject prefab = new GameObject("ConfirmPopUp", typeof(RectTransform));
        Resources.Register("ConfirmPopUp", prefab);
        ConfirmPopUpController alert = prefab.AddComponent<ConfirmPopUpController>();
        alert.mask = Child<Image>(alert.transform, "mask");
        alert.container = Child<RectTransform>(alert.transform, "container");
        alert.word = Child<Text>(alert.container, "word");
        // The Loading object has a 99 s delay, so it stays present for the first Escape, which
        // opens no prompt.
        Loading loading = TestScene.Create<Loading>("Loading", l =>
        {
            l.canvas = l.gameObject.AddComponent<Canvas>();
            l.block = Child<Image>(l.transform, "block");
            l.delay = 99f;
        });

        Escape();
        Assert.Null(ConfirmPopUpController.instance);

        // With Loading gone, two Escapes still leave a single ConfirmPopUpController: a second
        // press does not stack another prompt.
        Object.DestroyImmediate(loading.gameObject);
        Escape();
        Escape();
        Assert.Single(TestScene.canvas.GetComponentsInChildren<ConfirmPopUpController>());
        // No closes the prompt, and 0.6 s later no quit has been requested.
        ConfirmPopUpController.instance.OnClickNo();
        Host.RunSeconds(0.6f);
        Assert.False(Host.quitRequested);

        // A later Escape opens the prompt again with the quit question, and Yes requests quit
        // after 0.6 s.
        Escape();
        Assert.Equal("Are you sure you want to quit the game?", ConfirmPopUpController.instance.word.text);
        ConfirmPopUpController.instance.OnClickYes();
        Host.RunSeconds(0.6f);
        Assert.True(Host.quitRequested);
    }

    [Fact]
    public void LogoBouncesOnce()
    {
        TestScene.Reset();
        // The logo starts at 0.8 scale, the rest size it returns to after a bounce.
        LogoController logo = TestScene.Create<LogoController>("logo", l => l.transform.localScale = Vector3.one * 0.8f, TestScene.canvas.transform);
        Host.Step();

        // The first click squashes the logo to about (0.85, 0.75) within 0.15 s.
        Host.Click(logo.gameObject);
        Host.RunSeconds(0.15f);
        Near(new Vector3(0.85f, 0.75f, 1f), logo.transform.localScale);
        // A second click during the bounce is ignored. The logo is disabled until the bounce ends,
        // then back at 0.8 with one "breakup" sound.
        Host.Click(logo.gameObject);
        Assert.True(Host.RunUntil(() => logo.enabled, 1f));
        Near(new Vector3(0.8f, 0.8f, 1f), logo.transform.localScale);
        Assert.Equal(new[] { "breakup" }, AudioSource.played);
    }

    [Fact]
    public void PageAdsPauseReportAndStopOnDestroy()
    {
        // Ad behaviour on app resume depends on UnlockManager.loadingScenes and on whether a page
        // is still alive. The OnAdsShowHandler list records each ad type shown.
        TestScene.Reset();
        AdsPlugin ads = PluginManager.Instance.adsPlugin;
        var events = PluginManager.Instance.analyticsPlugin.events;
        Level6PageManager page = TestScene.Create<Level6PageManager>("Level6", p =>
            p.preLoadTextures = new[] { Asset("bg/schoolbg.png", AT.Sprite) });
        Host.Step();
        var shown = new List<AdType>();
        PluginManager.Instance.OnAdsShowHandler += shown.Add;

        // Under "level", with a random ad and a cross-promo ad both ready, resume shows the
        // cross-promo ad (id x7). Time scale is 0 while it shows, one resume event is logged, and
        // closing the ad sets time scale back to 1.
        UnlockManager.loadingScenes = "level";
        ads.ReadyAdForTest(AdType.AdTypeRandomAds);
        ads.ReadyAdForTest(AdType.AdTypeCrossPromoAds, "x7");
        Host.ApplicationPause(false);
        Host.Step();
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(new[] { "SendEvent mainapp_resume_ads_showed ad_id=x7" }, events);
        ads.CloseAdForTest();
        Assert.Equal(1f, Time.timeScale);

        // Under "Level6" a resume shows nothing, since shown still has two entries at the end.
        // Under "HomePage" the random ad is shown.
        UnlockManager.loadingScenes = "Level6";
        Host.ApplicationPause(false);
        ads.CloseAdForTest();
        UnlockManager.loadingScenes = "HomePage";
        ads.ReadyAdForTest(AdType.AdTypeRandomAds);
        Host.ApplicationPause(false);
        Host.Step();
        Assert.Equal(new[] { AdType.AdTypeCrossPromoAds, AdType.AdTypeRandomAds }, shown);

        // Once the page is destroyed, a resume shows no ad. A direct ShowAd neither pauses time
        // nor logs an event, and closing it leaves a time scale of 0.5 set from outside unchanged.
        Object.DestroyImmediate(page.gameObject);
        UnlockManager.loadingScenes = "level";
        ads.ReadyAdForTest(AdType.AdTypeCrossPromoAds, "x8");
        Host.ApplicationPause(false);
        Assert.Equal(2, shown.Count);
        ads.ShowAd((int)AdType.AdTypeCrossPromoAds);
        Host.Step();
        Assert.Equal(1f, Time.timeScale);
        Assert.Single(events);
        Time.timeScale = 0.5f;
        ads.CloseAdForTest();
        Assert.Equal(0.5f, Time.timeScale);
    }
}
