// Stand-in for the maker's plugin SDK (PluginManager with its ads, billing, analytics, share and native-dialog plugins): no store, ad network or phone behind it.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public partial class PluginManager
{
    static PluginManager s_instance;

    /// <summary>The network check's answer. The stand-in's network is up; a test may set it false.</summary>
    public static bool netAvailable = true;

    public static PluginManager Instance { get { if (s_instance == null) s_instance = new PluginManager(); return s_instance; } }

    static PluginManager()
    {
        Host.Resetting += () => { s_instance = null; netAvailable = true; };
        Host.Tick += (dt, unscaledDt) => { if (s_instance != null) s_instance.RunNextFrame(); };
    }

    public AdsPlugin adsPlugin;
    public IapPlugin iapPlugin;
    public AnalyticsPlugin analyticsPlugin = new AnalyticsPlugin();
    public SharePlugin sharePlugin;
    public InternalSDK internalSDk = new InternalSDK();

    public event Action<AdType> OnAdsShowHandler;
    public event Action<AdType> OnAdsRemoveHandler;
    public event Action<AdType, string> OnAdsShowWithAdIdHandler;
    public event Action<string, int, bool> OnAdsRewardHandler;
    public event Action OnStartIapEvent;
    public event Action OnEndIapEvent;
    public event Action<string> OnPurchaseSuccessEvent;
    public event Action<string[]> OnRestoreQuerySuccessEvent;
    public event Action OnImageSaveFailed;
    public event Action OnImageSaveSuccessed;
    public Action<bool, string> OnPermissionAction;

    public bool IsAdRemovedByIAP { get; set; }
    /// <summary>True while a purchase or restore request is with the store.</summary>
    public bool isIap { get; private set; }

    /// <summary>What the SDK answers on the next frame: network checks, ad shown events, store answers.</summary>
    List<Action> m_nextFrame = new List<Action>();

    PluginManager()
    {
        adsPlugin = new AdsPlugin(this);
        iapPlugin = new IapPlugin(this);
        sharePlugin = new SharePlugin(this);
    }

    /// <summary>The callback runs once the network check is done, on the next frame.</summary>
    public void AddNetworkCheckCallBack(Action callBack)
    {
        m_nextFrame.Add(callBack);
    }

    void RunNextFrame()
    {
        if (m_nextFrame.Count == 0) return;
        Action[] done = m_nextFrame.ToArray();
        m_nextFrame.Clear();
        foreach (Action a in done) a();
    }

    public bool CanShowAdOnResume()
    {
        return adsPlugin.IsReady(a => a.placement == (int)AdType.AdTypeCrossPromoAds || a.placement == (int)AdType.AdTypeRandomAds);
    }

    public bool ShowRewardAdOrShowCrossIfRewardNotReady(string adPosition)
    {
        return adsPlugin.Show(a => a.type == AdType.AdTypeRewardedAds) != null
            || adsPlugin.Show(a => a.type == AdType.AdTypeCrossPromoAds) != null;
    }

    /// <summary>Calls back false when no ad is ready, else shows it and calls back when it closes (true unless skipped).</summary>
    public void ShowInterstitialRewardAd(Action<bool> callBack)
    {
        AdsPlugin.Ad ad = adsPlugin.Show(a => a.type == AdType.AdTypeRewardedAds || a.type == AdType.AdTypeInterstitialAds);
        if (ad == null) callBack(false);
        else ad.onClosed = callBack;
    }

    /// <summary>The store answers unpaid: the request begins now and ends on the next frame without a purchase.</summary>
    public void PurchaseById(string id, SkuType skuType)
    {
        iapPlugin.requests.Add(id);
        BeginIap();
        m_nextFrame.Add(EndIap);
    }

    /// <summary>Reports the purchases the store knows of (none unless a test reported one).</summary>
    public void RestoreAllPurchases()
    {
        BeginIap();
        if (OnRestoreQuerySuccessEvent != null) OnRestoreQuerySuccessEvent(iapPlugin.m_owned.ToArray());
        EndIap();
    }

    public void RequestPermission()
    {
        if (OnPermissionAction != null) OnPermissionAction(true, "storage");
    }

    public void QuitGame()
    {
        Debug.Log("[Plugin] QuitGame");
        Application.Quit();
    }

    void BeginIap() { isIap = true; if (OnStartIapEvent != null) OnStartIapEvent(); }
    void EndIap() { isIap = false; if (OnEndIapEvent != null) OnEndIapEvent(); }

    internal void RaisePurchased(string id) { if (OnPurchaseSuccessEvent != null) OnPurchaseSuccessEvent(id); }

    internal void RaiseImageSaved(bool ok)
    {
        Action a = ok ? OnImageSaveSuccessed : OnImageSaveFailed;
        if (a != null) a();
    }

    /// <summary>The ad network reports the ad shown on the next frame.</summary>
    internal void RaiseAdShown(AdType type, string adId)
    {
        m_nextFrame.Add(() =>
        {
            if (OnAdsShowHandler != null) OnAdsShowHandler(type);
            if (OnAdsShowWithAdIdHandler != null) OnAdsShowWithAdIdHandler(type, adId);
        });
    }

    internal void RaiseAdClosed(AdType type, string adId, bool skipped)
    {
        if (type == AdType.AdTypeRewardedAds && OnAdsRewardHandler != null) OnAdsRewardHandler(adId, 1, skipped);
        if (OnAdsRemoveHandler != null) OnAdsRemoveHandler(type);
    }
}

public partial class AdsPlugin
{
    internal class Ad { public AdType type; public string adId; public int placement; public Action<bool> onClosed; }

    PluginManager m_owner;
    List<Ad> m_ready = new List<Ad>();
    Ad m_showing;

    internal AdsPlugin(PluginManager owner) { m_owner = owner; }

    /// <summary>Shows the ad readied for this placement (an AdType number or a placement id); false when none is ready.</summary>
    public bool ShowAd(int placement)
    {
        return Show(a => a.placement == placement) != null;
    }

    /// <summary>Test only: readies an ad of the type; ShowAd(placement) finds it (placement defaults to the type's number).</summary>
    public void ReadyAdForTest(AdType type, string adId = "test-ad", int placement = -1)
    {
        m_ready.Add(new Ad { type = type, adId = adId, placement = placement < 0 ? (int)type : placement });
    }

    /// <summary>Test only: the user closes the ad on screen; a rewarded ad pays its reward first.</summary>
    public void CloseAdForTest(bool skipped = false)
    {
        if (m_showing == null) throw new InvalidOperationException("No ad is on screen.");
        Ad ad = m_showing;
        m_showing = null;
        m_owner.RaiseAdClosed(ad.type, ad.adId, skipped);
        if (ad.onClosed != null) ad.onClosed(!skipped);
    }

    internal bool IsReady(Predicate<Ad> match) { return m_ready.Exists(match); }

    internal Ad Show(Predicate<Ad> match)
    {
        Ad ad = m_showing == null ? m_ready.Find(match) : null;
        if (ad == null) return null;
        m_ready.Remove(ad);
        m_showing = ad;
        Debug.Log("[Ads] showing " + ad.type + " " + ad.adId);
        m_owner.RaiseAdShown(ad.type, ad.adId);
        return ad;
    }
}

public partial class IapPlugin
{
    PluginManager m_owner;
    internal List<string> m_owned = new List<string>();
    /// <summary>Every product id a purchase was asked for.</summary>
    public List<string> requests = new List<string>();

    internal IapPlugin(PluginManager owner) { m_owner = owner; }

    /// <summary>Test only: the store reports the product as bought (OnPurchaseSuccessEvent; restores report it too).</summary>
    public void ReportPurchaseForTest(string id)
    {
        if (!m_owned.Contains(id)) m_owned.Add(id);
        m_owner.RaisePurchased(id);
    }
}

public partial class AnalyticsPlugin
{
    public List<string> events = new List<string>();

    public void SendEvent(string eventName, Dictionary<string, string> parameters)
    {
        string e = "SendEvent " + eventName;
        if (parameters != null) foreach (KeyValuePair<string, string> p in parameters) e += " " + p.Key + "=" + p.Value;
        Record(e);
    }

    public void SetUserProperty(string name, string value) { Record("SetUserProperty " + name + "=" + value); }

    void Record(string e) { events.Add(e); Debug.Log("[Analytics] " + e); }
}

public partial class SharePlugin
{
    PluginManager m_owner;
    /// <summary>Paths of the images saved.</summary>
    public List<string> savedFiles = new List<string>();

    internal SharePlugin(PluginManager owner) { m_owner = owner; }

    /// <summary>Writes the PNG bytes under Application.persistentDataPath, then raises OnImageSaveSuccessed (or OnImageSaveFailed).</summary>
    public void SaveImage(string title, byte[] bytes, int length)
    {
        string path = Path.Combine(Application.persistentDataPath, title + ".png");
        try
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (FileStream f = File.Create(path)) f.Write(bytes, 0, length);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.Log("[Share] save failed: " + e.Message);
            m_owner.RaiseImageSaved(false);
            return;
        }
        savedFiles.Add(path);
        Debug.Log("[Share] saved " + path);
        m_owner.RaiseImageSaved(true);
    }
}

public partial class InternalSDK
{
    public List<string> events = new List<string>();

    public void popAlertDialog(string message) { Record("popAlertDialog " + message); }

    public void rateUs() { Record("rateUs"); }

    void Record(string e) { events.Add(e); Debug.Log("[InternalSDK] " + e); }
}
