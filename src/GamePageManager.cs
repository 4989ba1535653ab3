/*
 * Abstract base for game pages that ties ad events, app resume, the loading overlay and page
 * sounds together. Start subscribes to the ad and resume events, stores this page in the static
 * instance and begins preloading. When preloading completes, it adds the unlock message listeners,
 * runs the subclass Init, and then removes any current Loading overlay, calling OnLoadingRemoved
 * once that overlay is gone. Interstitial and cross-promo ads pause time while they are showing.
 * OnDestroy undoes the subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public abstract class GamePageManager : BasePageManager
{
    [Header("Particles")]
    public ParticleSystem levelfinishParticle;
    public ParticleSystem togetherParticle;
    public ParticleSystem quanpingParticle;
    public ParticleSystem quanpingsmallParticle;
    [HideInInspector]
    public bool STEP_1 = false;
    [HideInInspector]
    public bool STEP_2 = false;
    [HideInInspector]
    public bool STEP_3 = false;
    [HideInInspector]
    public bool STEP_4 = false;
    [HideInInspector]
    public bool STEP_5 = false;
    [HideInInspector]
    public bool STEP_6 = false;

    /// <summary>
    /// Set in Start, so the page that started most recently overwrites any earlier value.
    /// </summary>
    public static GamePageManager gamePageInstance;

    /// <summary>
    /// Event name sent when a cross-promo ad reports its id. It is reset to this default after each
    /// send, so a subclass can set a different name for just the next send.
    /// </summary>
    protected string mCrossAdsEventName = "mainapp_resume_ads_showed";

    protected abstract void Init();
    protected abstract void OnLoadingRemoved();


    protected virtual void Start()
    {
        PluginManager.Instance.OnAdsShowHandler += OnAdsShowHandler;
        PluginManager.Instance.OnAdsRemoveHandler += OnAdsRemoveHandler;
        PluginManager.Instance.OnAdsShowWithAdIdHandler += OnAdsShowWithAdIdHandler;
        GlobalManager.Instance.onAppResume.AddListener(OnAppResume);
        gamePageInstance = this;
        

        StartPreLoad();
    }

    /// <summary>
    /// Shows nothing on HomePage. When the loading scene name is "level" it shows a cross-promo ad,
    /// and for any other scene a random ad, provided the plugin allows ads on resume.
    /// </summary>
    void OnAppResume()
    {
        if (PluginManager.Instance.CanShowAdOnResume())
        {
            if (UnlockManager.loadingScenes == "HomePage")
            {
                return;
            }

            if (UnlockManager.loadingScenes == "level")
            {
                PluginManager.Instance.adsPlugin.ShowAd((int)Aps.AdsManager.AdType.AdTypeCrossPromoAds);
            }
            else
            {
                PluginManager.Instance.adsPlugin.ShowAd((int)Aps.AdsManager.AdType.AdTypeRandomAds);
            }
        }
    }

    void OnAdsShowWithAdIdHandler(AdType at, string adid)
    {
        if (at == AdType.AdTypeCrossPromoAds)
        {
            Dictionary<string, string> events = new Dictionary<string, string>();
            events.Add("ad_id", adid);

            PluginManager.Instance.analyticsPlugin.SendEvent(mCrossAdsEventName, events);
            mCrossAdsEventName = "mainapp_resume_ads_showed";

        }
    }

    void OnAdsShowHandler(AdType at)
    {
        if (at == AdType.AdTypeInterstitialAds || at == AdType.AdTypeCrossPromoAds)
        {
            // A time scale of zero halts time-scaled updates and tweens while the ad covers the
            // game.
            Time.timeScale = 0;
        }
    }

    protected virtual void OnAdsRemoveHandler(AdType at)
    {
        if (at == AdType.AdTypeInterstitialAds || at == AdType.AdTypeCrossPromoAds)
        {
            // This resets the time scale to 1 whatever it was before the ad, so any slow-motion
            // value set elsewhere is lost.
            Time.timeScale = 1;
        }

        Debug.LogError("Parent OnAdsRemoveHandler");
    }

    /// <summary>
    /// The order matters: listeners and Init run before RemoveLoading, so the page is built while
    /// the overlay still covers it.
    /// </summary>
    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();

        Messenger.AddListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
        Messenger.AddListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);

        Init();
        RemoveLoading();
    }

    protected void RemoveLoading()
    {
        if (Loading.current)
        {
            // Runs only after Loading finishes its fade-out animation, so OnLoadingRemoved sees
            // the overlay already gone.
            Loading.current.OnRemoved += (loading) =>
            {
                OnLoadingRemoved();
            };

            Loading.current.Remove();

        }
        else
        {
            OnLoadingRemoved();
        }
    }

    protected virtual void OnUnlockContents()
    {
    }

    protected virtual void OnUnlockLevels()
    {
    }

    #region Sound

    AudioSource m_soundAudio;

    /// <summary>
    /// Created on first use as a non-looping AudioSource on this GameObject, so pages need no
    /// AudioSource set up in advance.
    /// </summary>
    AudioSource soundAudio
    {
        get
        {
            if (!m_soundAudio)
            {
                m_soundAudio = gameObject.AddComponent<AudioSource>();
                m_soundAudio.loop = false;
                m_soundAudio.playOnAwake = false;

            }

            return m_soundAudio;
        }
    }

    protected string[] sounds = new string[]
    {
        "common 1" ,"common 2" ,"common 3" ,"common 4"
        ,"common 5" ,"common 6" ,"common 7" ,"common 8"
        ,"common 9"
    };

    /// <summary>
    /// -1 means no sound has been picked yet, so the first pick accepts any index.
    /// </summary>
    int m_soundIndex = -1;

    protected int randCount = 3;
    /// <summary>
    /// Starts equal to randCount, so the first PlayRandomSound call plays at once. With randCount 3
    /// the counter goes 3→4, resets to 0 and plays; the next calls give 1 and 2 and skip; the one
    /// after reaches 3 and plays again.
    /// </summary>
    private int m_randCount = 3;

    public void SetSounds(string[] snd)
    {
        sounds = snd;
    }

    public void ResetSoundRandCount()
    {
        m_randCount = randCount;
    }

    public void PlayRandomSound()
    {
        m_randCount++;

        if (m_randCount >= randCount)
        {
            m_randCount = 0;
        }
        else
        {
            return;
        }

        if (m_randCount == 0)
        {
            // Picks again until the index differs from the previous one, so the same clip never
            // plays twice in a row. With fewer than two sounds, any index is accepted.
            while (true)
            {
                int index = UnityEngine.Random.Range(0, sounds.Length);
                if (m_soundIndex != index || sounds.Length < 2)
                {
                    m_soundIndex = index;
                    break;
                }
            }

            AudioClip clip = Resources.Load<AudioClip>(sounds[m_soundIndex]);
            soundAudio.PlayOneShot(clip, 1);
        }
    }

    /// <summary>
    /// Always plays, but still advances the throttle counter. For example, from a count of 1, this
    /// call makes it 2, and the next PlayRandomSound reaches 3 and plays.
    /// </summary>
    public void PlayRandomSoundImmediately()
    {
        m_randCount++;

        while (true)
        {
            int index = UnityEngine.Random.Range(0, sounds.Length);
            if (m_soundIndex != index || sounds.Length < 2)
            {
                m_soundIndex = index;
                break;
            }
        }

        AudioClip clip = Resources.Load<AudioClip>(sounds[m_soundIndex]);
        soundAudio.PlayOneShot(clip, 1);
    }

    /// <summary>
    /// Passing false leaves the throttle counter untouched, so this sound does not bring the next
    /// random sound closer.
    /// </summary>
    public void PlayAudio(string path, bool addRandomCount = true)
    {
        if (addRandomCount)
        {
            m_randCount++;
        }

        AudioClip clip = Resources.Load<AudioClip>(path);
        soundAudio.PlayOneShot(clip, 1);
    }

    public void StopSound()
    {
        soundAudio.Stop();
    }

    #endregion

    /// <summary>
    /// If the scene is locked, the SceneLocked prefab is placed under the Canvas and given the id
    /// and callback, and its controller decides when to call back. If the scene is unlocked, the
    /// callback runs right away.
    /// </summary>
    public void ShowSceneLock(string sceneId, Action onLockRemoved)
    {
        if (!UnlockManager.instance.GetMapSceneUnlockStatus(sceneId))
        {
            Transform obj = Resources.Load<Transform>("SceneLocked");

            Transform lockpopUp = Instantiate<Transform>(obj);

            ScenLockedController controller = lockpopUp.GetComponent<ScenLockedController>();
            controller.unlockId = sceneId;
            controller.removed = onLockRemoved;

            Transform canvas = GameObject.FindWithTag("Canvas").transform;
            lockpopUp.SetParent(canvas);
            // Being the first sibling under the Canvas, the popup draws behind siblings added
            // later.
            lockpopUp.SetAsFirstSibling();
            lockpopUp.localScale = Vector3.one;
            lockpopUp.localPosition = Vector3.zero;
        }
        else
        {
            if (onLockRemoved != null)
                onLockRemoved();
        }
    }

    protected override void OnDestroy()
    {
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);
        PluginManager.Instance.OnAdsShowHandler -= OnAdsShowHandler;
        PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemoveHandler;

        PluginManager.Instance.OnAdsShowWithAdIdHandler -= OnAdsShowWithAdIdHandler;
        // This clears every listener on onAppResume, not only this page's handler.
        GlobalManager.Instance.onAppResume.RemoveAllListeners();
        base.OnDestroy();
    }
}
