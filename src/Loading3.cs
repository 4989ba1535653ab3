/*
 * A plain fade overlay with the same load flow as Loading2 but no story text. ShowLoading fades
 * the overlay in while fading global audio to zero, then raises OnLoadStart. With isAutoLoad, it
 * continues into LoadScene and RemoveLoading, which reloads the audio volume from the saved
 * setting.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class Loading3 : MonoBehaviour
{
    public float tweenTime = 0.5f;
    public static Loading3 Instance;

    public CanvasGroup group;
    public float delay;

    public string nextScene;

    public bool isAutoLoad;

    /// <summary>
    /// Static, so it survives the scene change and tells the new scene which scene was active
    /// before the load.
    /// </summary>
    public static string preSceneName = string.Empty;

    public event Action OnLoadStart;
    public event Action OnLoading;
    public event Action OnLoadEnd;
    public event Action OnRemoved;

    private AsyncOperation m_ao;
    public AsyncOperation asyncOperation
    {
        get
        {
            return m_ao;
        }
    }

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public IEnumerator ShowLoading()
    {
        group.alpha = 0;
        yield return new WaitForSeconds(delay);
        // Fades the global AudioListener volume to 0 alongside the overlay fade-in. RemoveLoading
        // sets it back.
        DOTween.To(() => AudioListener.volume, x => AudioListener.volume = x, 0, tweenTime);
        yield return group.DOFade(1, tweenTime).WaitForCompletion();
        if (OnLoadStart != null)
        {
            OnLoadStart();
        }
        if (isAutoLoad)
            StartCoroutine(LoadScene());
    }

    public IEnumerator LoadScene()
    {
        // Recorded before LoadSceneAsync, since once the load finishes the active scene is the new
        // one.
        preSceneName = SceneManager.GetActiveScene().name;
        if (OnLoading != null)
        {
            OnLoading();
        }
        m_ao = SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Single);
        while (!m_ao.isDone)
        {
            yield return 0;
        }
        PluginManager.Instance.analyticsPlugin.SetUserProperty("level", nextScene.ToLower());
        m_ao = null;
        if (OnLoadEnd != null)
        {
            OnLoadEnd();
        }
        if (isAutoLoad)
            StartCoroutine(RemoveLoading());
    }

    public IEnumerator RemoveLoading()
    {
        // Fades out after a 0.2 s delay, and destroys the overlay only once the fade completes.
        yield return group.DOFade(0, tweenTime).SetDelay(0.2f).WaitForCompletion();
        DOTween.To(() => PlayerPrefs.GetInt("audio", 1), x => AudioListener.volume = x, PlayerPrefs.GetInt("audio", 1), tweenTime);
        Destroy(gameObject);
        if (OnRemoved != null)
        {
            OnRemoved();
        }
    }

    void Update()
    {
        if (m_ao != null)
        {
            print("Loading scene ..." + m_ao.progress);
        }
        else if (!string.IsNullOrEmpty(nextScene) && PluginManager.Instance.isIap)
        {
            Destroy(gameObject);
        }
    }
}
