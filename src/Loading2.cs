/*
 * A loading overlay that survives scene changes. The caller sets delay, nextScene and isAutoLoad
 * and starts ShowLoading. ShowLoading picks a title, story, typing time and music from nextScene,
 * fades in and types the story. It then raises OnLoadStart and, when auto-loading, runs LoadScene.
 * LoadScene loads asynchronously, records the level for analytics and raises OnLoadEnd.
 * RemoveLoading then fades out, restores the audio volume, destroys the overlay and raises
 * OnRemoved. Update removes an idle overlay when PluginManager.Instance.isIap is true.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.UI;

public class Loading2 : MonoBehaviour
{
    public float tweenTime = 0.5f;
    /// <summary>
    /// Set in Awake to the most recently created overlay.
    /// </summary>
    public static Loading2 Instance;

    public CanvasGroup group;
    public float delay;
    private float storyTime;

    public string nextScene;
    private string musicPath;
    private string story;
    private string titleText;

    public Text text1;
    public Text text2;
    public Text text3;
    public Text text4;
    public Text title;

    public bool isAutoLoad;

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
        // Keeps the overlay alive through the single-mode scene swap in LoadScene. RemoveLoading
        // is what destroys it.
        DontDestroyOnLoad(gameObject);
    }

    public IEnumerator ShowLoading()
    {
        // Each level name picks its title, story line, typing time and rule music. "End" sets only
        // a story and a time.
        if (nextScene == "Level1")
        {
            titleText = "Rule No.1:";
            story = "Birthday needs a Cake. Really?!";
            storyTime = 5.0f;
            musicPath = "Map/Rule No.1";
        }
        else if (nextScene == "Level2")
        {
            titleText = "Rule No.2:";
            story = "Never Trust A Cheerleader!";
            storyTime = 5.0f;
            musicPath = "Map/Rule No.2";
        }
        else if (nextScene == "Level3")
        {
            titleText = "Rule No.3:";
            story = "“Happy Ever After” is a fairy tale.";
            storyTime = 5.0f;
            musicPath = "Map/Rule No.3";
        }
        else if (nextScene == "Level4")
        {
            titleText = "Rule No.4:";
            story = "Know When It’s Time to Move On.";
            storyTime = 5.0f;
            musicPath = "Map/Rule No.4";
        }
        else if (nextScene == "Level5")
        {
            titleText = "Rule No.5:";
            story = "It’s Never Too late to be a COOL GIRL!";
            storyTime = 5.0f;
            musicPath = "Map/Rule No.5";
        }
        else if (nextScene == "Level6")
        {
            titleText = "Rule No.6:";
            story = "No and Goodbye!";
            storyTime = 4.0f;
            musicPath = "Map/Rule No.6";
        }
        else if (nextScene == "End")
        {
            story = "Lisa gonna have her new life now. A life without Jack!\nEverything is NEW NEW NEW!!! What suggestions Lisa will get from her BFF later?\nThe biggest opportunity is waiting for Lisa. And a new guy…….\nStay tuned to our next App!";
            storyTime = 17.0f;
        }

        // Starts fully transparent and waits the caller-set delay before fading in.
        group.alpha = 0;
        yield return new WaitForSeconds(delay);
        AudioManager.Instance.StopBgMusic();
        if (nextScene != "End")
        {
            AudioManager.Instance.PlayMusic(musicPath, 1, false, false);
            title.text = titleText;
            // Typing begins only after the fade-in completes, so the whole storyTime runs on a
            // visible overlay.
            yield return group.DOFade(1, tweenTime).WaitForCompletion();
            // The typing sound starts here and is stopped by path when the story tween completes.
            AudioManager.Instance.PlayMusic("UI/Type", 1, true, false);
            text1.DOText(story, storyTime).OnComplete(() =>
            {
                AudioManager.Instance.StopMusicByPath("UI/Type");
                if (OnLoadStart != null)
                {
                    OnLoadStart();
                }
                // Without isAutoLoad nothing here starts LoadScene.
                if (isAutoLoad)
                    StartCoroutine(LoadScene());
            });
        }
        else
        {
            // The End sequence actually loads MapPage, because nextScene is overwritten before
            // LoadScene reads it.
            nextScene = "MapPage";
            yield return group.DOFade(1, tweenTime).WaitForCompletion();
            AudioManager.Instance.PlayMusic("UI/Type", 1, true, false);
            AudioManager.Instance.PlayMusic("End/end1", 1, false, false);
            // Four lines type one after another, each started in the previous tween's OnComplete
            // with its own voice clip: 3.5 + 5.5 + 3.5 + 2 = 14.5 s of typing.
            text1.DOText("Lisa gonna have her new life now. A life without Jack!", 3.5f).OnComplete(() =>
            {
                AudioManager.Instance.PlayMusic("End/end2", 1, false, false);
                text2.DOText("Everything is NEW NEW NEW!!! What suggestions Lisa will get from her BFF later?", 5.5f).OnComplete(() =>
                {
                    AudioManager.Instance.PlayMusic("End/end3", 1, false, false);
                    text3.DOText("The biggest opportunity is waiting for Lisa. And a new guy…….", 3.5f).OnComplete(() =>
                    {
                        AudioManager.Instance.PlayMusic("End/end4", 1, false, false);
                        text4.DOText("Stay tuned to our next App!", 2f).OnComplete(() =>
                        {
                            AudioManager.Instance.StopMusicByPath("UI/Type");
                            if (OnLoadStart != null)
                            {
                                OnLoadStart();
                            }
                            if (isAutoLoad)
                                StartCoroutine(LoadScene());
                        });
                    });
                });
            });
        }
    }

    public IEnumerator LoadScene()
    {
        if (OnLoading != null)
        {
            OnLoading();
        }
        // Single mode unloads every current scene. The overlay stays only because of
        // DontDestroyOnLoad.
        m_ao = SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Single);
        // Yields one frame at a time until the load finishes, while Update logs the progress.
        while (!m_ao.isDone)
        {
            yield return 0;
        }
        // Records the loaded scene name in lowercase as the analytics "level" property. The End
        // path gives "mappage".
        PluginManager.Instance.analyticsPlugin.SetUserProperty("level", nextScene.ToLower());
        // Clearing m_ao switches Update from progress logging to its idle check.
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
        title.DOFade(0, tweenTime);
        text1.DOFade(0, tweenTime);
        text2.DOFade(0, tweenTime);
        text3.DOFade(0, tweenTime);
        text4.DOFade(0, tweenTime);
        // The texts start fading immediately. The group fades after a 0.2 s delay, and the
        // coroutine waits for the group before destroying anything.
        yield return group.DOFade(0, tweenTime).SetDelay(0.2f).WaitForCompletion();
        // The start and end values are both the saved audio setting (default 1), so the volume
        // simply ends at that value, 0 or 1, over tweenTime.
        DOTween.To(() => PlayerPrefs.GetInt("audio", 1), x => AudioListener.volume = x, PlayerPrefs.GetInt("audio", 1), tweenTime);
        Destroy(gameObject);
        // Unity destroys the object at the end of the frame, so OnRemoved handlers still run while
        // it exists.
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
            // When no load is running and a scene name is set, the overlay removes itself while
            // isIap is true.
            Destroy(gameObject);
        }
    }
}
