/*
 * Checks UnlockManager's saved progress and unlock rules, the full store popup, the mini popup
 * that unlocks through an ad, locked icons and tools, and the scene-lock overlay. Fresh resets the
 * scene and registers the prefabs these classes load by name. The popup prefab is built in code,
 * with buttons bound by persistent listeners to its own methods. Store, ad and network results are
 * driven through PluginManager's plugins and netAvailable, and alert dialogs are read back as the
 * SDK's last event string.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Shop = IapPopUp.IapShopType;
using Lock = ToolIconButton.LockType;

public class UnlockTests
{
    static UnlockManager U => UnlockManager.instance;
    static PluginManager Sdk => PluginManager.Instance;
    static Transform Canvas => TestScene.canvas.transform;
    /// <summary>
    /// The last event string the SDK recorded, or null if there is none; alerts appear here
    /// prefixed with popAlertDialog.
    /// </summary>
    static string Alert => Sdk.internalSDk.events.LastOrDefault();
    static IapPopUp[] Popups => Canvas.GetComponentsInChildren<IapPopUp>();
    /// <summary>
    /// Local time h hours ago as a ticks string, the form in which the test stores video-unlock
    /// times in PlayerPrefs.
    /// </summary>
    static string Ago(int h) { return DateTime.Now.AddHours(-h).Ticks.ToString(); }

    /// <summary>
    /// The no_ads value set here differs from Reset's, so the store test can see this exact id
    /// among the requests.
    /// </summary>
    static void Fresh()
    {
        TestScene.Reset();
        Messenger.Cleanup();
        UnlockManager.no_ads = "noads";
        Resources.Register("BlockLayer", new GameObject("BlockLayer", typeof(RectTransform)));
        Resources.Register("IconParticle", new GameObject("IconParticle", typeof(RectTransform)));
        Resources.Register("IapPopUp", Popup("IapPopUp"));
        Resources.Register("MiniIapPopup", Popup("MiniIapPopup"));
    }

    static Image Img(Transform parent, string name)
    {
        Image i = new GameObject(name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        i.transform.SetParent(parent, false);
        return i;
    }

    /// <summary>
    /// The button's object is named after the method it calls, and the scene-lock test finds the
    /// map button by that name.
    /// </summary>
    static Button Btn(Transform parent, MonoBehaviour target, string method)
    {
        Button b = Img(parent, method).gameObject.AddComponent<Button>();
        b.onClick.AddPersistentListener(target, method);
        return b;
    }

    static GameObject Popup(string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        IapPopUp p = go.AddComponent<IapPopUp>();
        Transform c = p.container = Img(go.transform, "container").rectTransform;
        p.store499 = Img(c, "499"); p.discount = Img(c, "off");
        p.btnFullVersion = Btn(c, p, "OnClickGetFullVersion"); p.btnAllLevel = Btn(c, p, "OnClickGetAllLevel");
        p.btnDecoration = Btn(c, p, "OnClickGetAllContent"); p.btnNoAds = Btn(c, p, "OnClickGetNoAds");
        p.btnRestore = Btn(c, p, "OnClickRestore"); p.btnVideo = Btn(c, p, "OnClickVideo");
        p.btnStore = Btn(c, p, "OnClickStore"); p.btnClose = Btn(c, p, "Close");
        string[] sprites = { "Store499", "StoreDiscount", "BtnFullversion", "BtnClose", "BtnLevels", "BtnDecoration", "BtnNoads", "BtnRestore", "BtnStore", "BtnVideo" };
        // Paths under comm/store/ that the popup preloads; the store test checks that the BtnNoads
        // sprite ends up on its button.
        p.preLoadTextures = sprites.Select(s => new BasePageManager.Asset { path = "comm/store/" + s + ".png" }).ToArray();
        return go;
    }

    /// <summary>
    /// Unlike TestScene.Create, this sets the fields after AddComponent, so the component's Awake
    /// and OnEnable run with defaults.
    /// </summary>
    static ToolIconButton Icon(Lock l, Shop s, string id)
    {
        ToolIconButton i = new GameObject(id).AddComponent<ToolIconButton>();
        i.lockType = l; i.iapShopType = s; i.id = id;
        return i;
    }

    [Fact]
    public void ProgressAndUnlockRulesKeepToPlayerPrefs()
    {
        TestScene.Reset();
        // With no saved data, the first Init gives level 1.
        U.Init();
        Assert.Equal(1, UnlockManager.currentLv);
        // A saved level 3 survives Init, and the map level stays 4 after a later SetMapLevel(2).
        UnlockManager.currentLv = 3; U.SaveCurrentlv(); U.Init(); U.SetMapLevel(4); U.SetMapLevel(2);
        Assert.Equal(new[] { 3, 4 }, new[] { UnlockManager.currentLv, U.GetUnlockMapLevel() });
        // ResetMapLevel sets both values to 1, and the next Init still reads 1.
        U.ResetMapLevel();
        Assert.Equal(new[] { 1, 1 }, new[] { U.GetUnlockMapLevel(), UnlockManager.currentLv });
        U.Init(); // the next start
        Assert.Equal(1, UnlockManager.currentLv);

        // A video unlock stamped 23 hours ago counts, one from 25 hours ago does not, and the same
        // stamp does not unlock an Iap icon.
        PlayerPrefs.SetString("new", Ago(23));
        PlayerPrefs.SetString("old", Ago(25));
        Assert.True(U.GetSideIconUnlockStatus(Icon(Lock.Video, Shop.All, "new")));
        Assert.False(U.GetSideIconUnlockStatus(Icon(Lock.Video, Shop.All, "old")));
        Assert.False(U.GetSideIconUnlockStatus(Icon(Lock.Iap, Shop.All, "new")));
        BaseTool tool = new GameObject("t").AddComponent<BaseTool>();

        // All-content unlocks the Full_Decora icon but not the Full_Level one. All-level unlocks
        // that icon and Iap tools. Neither counts as the full version, which IsAdRemovedByIAP
        // alone turns on here.
        ToolIconButton decora = Icon(Lock.Iap, Shop.Full_Decora, "d"), level = Icon(Lock.Iap, Shop.Full_Level, "l");
        Assert.False(U.GetUnlockAllContent() || U.GetSideIconUnlockStatus(decora));
        U.SaveUnlockAllContent();
        Assert.True(U.GetUnlockAllContent() && U.GetSideIconUnlockStatus(decora));
        Assert.False(U.GetSideIconUnlockStatus(level));
        tool.lockType = BaseTool.LockType.Iap;
        Assert.False(U.GetToolUnlockStatus(tool));
        U.SaveUnlockAllLevel();
        Assert.True(U.GetSideIconUnlockStatus(level) && U.GetToolUnlockStatus(tool) && !U.GetUnlockFullVersion());
        Sdk.IsAdRemovedByIAP = true;
        Assert.True(U.GetUnlockFullVersion());
        // After the prefs are cleared, saving only the full version still makes all content
        // unlocked.
        PlayerPrefs.DeleteAll();
        U.SaveUnlockFullVersion();
        Assert.True(U.GetUnlockAllContent() && U.GetSideIconUnlockStatus(decora));
    }

    [Fact]
    public void StoreAsksBillingAndUnlocksOnlyWhatTheStoreReports()
    {
        Fresh();
        int content = 0, level = 0;
        Messenger.AddListener("event_unlock_content", () => content++);
        Messenger.AddListener("event_unlock_level", () => level++);
        IapPopUp pop = BasePopUp.Show<IapPopUp>("IapPopUp");
        Host.RunSeconds(1);
        // One second is enough for the preloaded BtnNoads sprite to reach the no-ads button.
        Assert.Same(pop.loadedSprite["comm/store/BtnNoads.png"], pop.btnNoAds.image.sprite);

        // A purchase click puts a BlockLayer on the canvas, and it is gone within 0.6 seconds.
        Host.Click(pop.btnFullVersion.gameObject);
        Assert.NotNull(Canvas.Find("BlockLayer(Clone)"));
        Host.RunSeconds(0.6f);
        Assert.Null(Canvas.Find("BlockLayer(Clone)"));
        foreach (Button b in new[] { pop.btnDecoration, pop.btnNoAds, pop.btnRestore }) Host.Click(b.gameObject);
        // Four clicks give three requests: full_version, all_content and the noads id from Fresh.
        // Restore adds nothing to this list, and the requests alone unlock nothing and send no
        // unlock message.
        Assert.Equal(new[] { "full_version", "all_content", "noads" }, Sdk.iapPlugin.requests);
        Assert.False(U.GetUnlockAllContent() || U.GetUnlockFullVersion() || Sdk.IsAdRemovedByIAP || content + level > 0);
        // Offline, a purchase click gives only the internet alert.
        PluginManager.netAvailable = false;
        Host.Click(pop.btnDecoration.gameObject);
        Assert.Equal("popAlertDialog Please connect to internet and try again!", Alert);
        PluginManager.netAvailable = true;

        // A reported all_content unlocks it, sends event_unlock_content once and greys the
        // decoration button. Clicking it again gives the already-purchased alert.
        Sdk.iapPlugin.ReportPurchaseForTest(UnlockManager.all_content);
        Assert.True(U.GetUnlockAllContent() && content == 1 && pop.btnDecoration.image.color == Color.gray);
        pop.OnClickGetAllContent();
        Assert.Equal("popAlertDialog You've already purchased this item.", Alert);
        // full_version sends both messages, bringing content to 2 and level to 1. It also removes
        // ads and greys the no-ads button, so restore then reports that all items are bought.
        Sdk.iapPlugin.ReportPurchaseForTest(UnlockManager.full_version);
        Assert.Equal(new[] { 2, 1 }, new[] { content, level });
        Assert.True(U.GetUnlockFullVersion() && Sdk.IsAdRemovedByIAP && pop.btnNoAds.image.color == Color.gray);
        Host.Click(pop.btnRestore.gameObject);
        Assert.Equal("popAlertDialog You've already purchased all items.", Alert);
    }

    /// <summary>
    /// Shows the mini popup for a shop type, with a video-unlock callback under the key Level3, and
    /// runs the given seconds so it can open.
    /// </summary>
    static IapPopUp Mini(Shop shop, Action unlocked, float seconds = 1)
    {
        IapPopUp p = BasePopUp.Show<IapPopUp>("MiniIapPopup");
        p.shopType = shop;
        p.SetVideoUnlockCallback("Level3", unlocked);
        Host.RunSeconds(seconds);
        return p;
    }

    [Fact]
    public void MiniPopupUnlocksOnlyAfterAWatchedAd()
    {
        int unlocked = 0;
        Fresh();
        // For Full_Level the decoration button is hidden. Video clicks with no ad ready and then
        // offline add no unlock; the offline one gives the connection alert.
        IapPopUp pop = Mini(Shop.Full_Level, () => unlocked++);
        Assert.False(pop.btnDecoration.gameObject.activeSelf);
        Host.Click(pop.btnVideo.gameObject);
        PluginManager.netAvailable = false;
        Host.Click(pop.btnVideo.gameObject);
        Assert.StartsWith("popAlertDialog Unlocking requires an internet connection", Alert);
        // A second after the store button is clicked, the only popup left is the full IapPopUp.
        Host.Click(pop.btnStore.gameObject);
        Host.RunSeconds(1);
        Assert.Equal("IapPopUp(Clone)", Popups.Single().name);

        // With the network still off and only 0.05 seconds run, the returned popup already tests
        // false as a destroyed Unity object.
        Assert.False(Mini(Shop.Full_Decora, () => unlocked++, 0.05f));
        // An interstitial is readied before each showing. Closing it skipped and then watched
        // gives one unlock in all.
        foreach (bool skip in new[] { true, false })
        {
            Sdk.adsPlugin.ReadyAdForTest(AdType.AdTypeInterstitialAds);
            Mini(Shop.Full_Decora, () => unlocked++, 0.05f);
            Sdk.adsPlugin.CloseAdForTest(skip);
        }
        Assert.Equal(1, unlocked);
    }

    [Fact]
    public void LockedIconsAndToolsOpenTheStoreUntilUnlocked()
    {
        Fresh();
        int clicks = 0;
        // A video-locked icon with a Button and an Iap-locked icon with a Toggle; onClickEvent
        // counts only the clicks that get through.
        ToolIconButton video = TestScene.Create<ToolIconButton>("video", i =>
        { i.gameObject.AddComponent<Button>(); i.lockType = Lock.Video; i.id = "dress1"; i.onClickEvent.AddListener(() => clicks++); }, Canvas);
        ToolIconButton iap = TestScene.Create<ToolIconButton>("iap", i =>
        { i.gameObject.AddComponent<Toggle>(); i.lockType = Lock.Iap; i.onClickEvent.AddListener(() => clicks++); }, Canvas);
        Host.Step();
        // While locked, lockImg is shown, the Button is disabled and the Toggle is not
        // interactable. The Iap click opens the first IapPopUp listed below.
        Assert.True(video.transform.Find("lockImg").gameObject.activeSelf);
        Assert.False(video.GetComponent<Button>().enabled || iap.GetComponent<Toggle>().interactable);
        Host.Click(iap.gameObject);

        // With a rewarded ad ready, the video icon's ad plays on click. Closing it saves a
        // PlayerPrefs key under the icon's id and unlocks the icon.
        Sdk.adsPlugin.ReadyAdForTest(AdType.AdTypeRewardedAds);
        Host.Click(video.gameObject);
        Host.Step();
        Sdk.adsPlugin.CloseAdForTest();
        Assert.True(PlayerPrefs.HasKey("dress1") && video.GetComponent<Button>().enabled);
        Assert.False(video.transform.Find("lockImg").gameObject.activeSelf);
        // After unlocking, three clicks, one on the video icon and two on the iap icon after
        // Unlock(false), add up to two counted clicks.
        Host.Click(video.gameObject);
        iap.Unlock(false);
        Host.Click(iap.gameObject);
        Host.Click(iap.gameObject);
        Assert.Equal(2, clicks);

        BaseTool tool = TestScene.Create<BaseTool>("tool", t =>
        {
            t.gameObject.AddComponent<UGUIDrag>();
            t.lockType = BaseTool.LockType.Video; t.id = "tool1";
            t.lockImg = new GameObject("lock");
        }, Canvas);
        BaseTool paid = TestScene.Create<BaseTool>("paid", t => { t.gameObject.AddComponent<UGUIDrag>(); t.lockType = BaseTool.LockType.Iap; }, Canvas);
        Host.RunSeconds(1);
        Vector2 from = Camera.main.WorldToScreenPoint(tool.transform.position), to = from + new Vector2(200, 0);
        Host.Drag(tool.gameObject, from, to);
        // The locked tool stays at x 0 when dragged 200 pixels and keeps its lock image. Clicking
        // it opens the mini popup, and the Iap tool opens the full store.
        Assert.True(tool.lockImg.activeSelf && tool.transform.position.x == 0);
        Host.Click(tool.gameObject);
        Host.Click(paid.gameObject);
        Host.RunSeconds(1);
        Assert.Equal(new[] { "IapPopUp(Clone)", "MiniIapPopup(Clone)", "IapPopUp(Clone)" }, Popups.Select(p => p.name));
        // After Unlock, the lock image is hidden and the same drag moves the tool more than half a
        // unit.
        tool.Unlock();
        Assert.True(U.GetToolUnlockStatus(tool) && !tool.lockImg.activeSelf);
        Host.Drag(tool.gameObject, from, to);
        Assert.True(tool.transform.position.x > 0.5f);
    }

    [Fact]
    public void SceneLockOpensTheVideoPopupAndGoesOnUnlock()
    {
        Fresh();
        // The lock prefab is built in code: a mask image, a lock button and a map button named
        // OnClickMap.
        GameObject prefab = new GameObject("SceneLocked", typeof(RectTransform));
        ScenLockedController p = prefab.AddComponent<ScenLockedController>();
        p.mask = Img(prefab.transform, "mask");
        p.lockBtn = Btn(prefab.transform, p, "OnClickLock").transform;
        Btn(prefab.transform, p, "OnClickMap");
        Resources.Register("SceneLocked", prefab);
        int removed = 0;
        Func<ScenLockedController> show = () =>
        {
            ScenLockedController c = UnityEngine.Object.Instantiate(Resources.Load<ScenLockedController>("SceneLocked"));
            c.unlockId = "Level4";
            c.removed = () => removed++;
            c.transform.SetParent(Canvas);
            return c;
        };

        // After 1.2 seconds the lock has opened a Full_Level popup. A watched rewarded ad then
        // saves Level4, destroys the lock and calls removed once.
        ScenLockedController lk = show();
        Host.RunSeconds(1.2f);
        IapPopUp pop = Popups.Single();
        Assert.Equal(Shop.Full_Level, pop.shopType);
        Host.RunSeconds(1);
        Sdk.adsPlugin.ReadyAdForTest(AdType.AdTypeRewardedAds);
        Host.Click(pop.btnVideo.gameObject);
        Sdk.adsPlugin.CloseAdForTest();
        Host.RunSeconds(1.2f);
        Assert.True(PlayerPrefs.HasKey("Level4") && !lk && removed == 1);

        lk = show();
        Host.RunSeconds(1.2f);
        // event_unlock_level also removes a lock that is showing.
        Messenger.DispatchEvent("event_unlock_level");
        Host.RunSeconds(1);
        Assert.True(!lk && removed == 2);

        lk = show();
        Host.Step();
        // The map button loads LoadingPage and replaces HomePage with MapPage in loadingScenes.
        UnlockManager.loadingScenes = "HomePage";
        Host.Click(lk.transform.Find("OnClickMap").gameObject);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoadingPage", 1));
        Assert.Equal("MapPage", UnlockManager.loadingScenes);
    }
}
