/*
 * Shows a loading overlay that survives scene loads, with at most one instance reachable through
 * current. Create reuses that instance or builds one from the Loading prefab. Start optionally
 * shows three images in turn, raises OnLoadStart, and if a target scene is set, loads LoadingPage
 * and then the target, raising OnLoading between the two and OnLoadEnd after. Remove fades out,
 * raises OnRemoved and destroys the overlay. InputUtil.isOnUI stays true from Awake until removal.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class Loading : MonoBehaviour
{
    public static Loading current;

    public static string prevSceneName = string.Empty;

    public Canvas canvas;
    public Image block;
    public Image girl1;
    public Image girl2;
    public Image girl3;
    public GameObject content;

    public float tweenTime = 0.5f;

    public float delay;
    public float nextDelay;

    public string nextScene;

    public bool isLaunchLoading;

    public event System.Action<Loading> OnLoadStart;
    public event System.Action<Loading> OnLoading;
    public event System.Action<Loading> OnLoadEnd;

    public event System.Action<Loading> OnRemoved;

    void Awake()
    {
        GameObject.DontDestroyOnLoad(gameObject);

        Vector3 postion = transform.position;
        // An early depth based on the main camera's position and near clip plane; Start sets the
        // position again once the canvas camera is assigned.
        postion.z = Camera.main.transform.position.z + Camera.main.nearClipPlane - 100;
        transform.position = postion;

        current = this;
        InputUtil.isOnUI = true;
    }

    // Use this for initialization
    IEnumerator Start()
    {
        canvas.worldCamera = Camera.main;
        // Places the overlay one unit past the near clip plane, measured from the camera's z.
        transform.position = new Vector3(0, 0, Camera.main.nearClipPlane + 1 + Camera.main.transform.position.z);
        block.color = new Color(0, 0, 0, 0);
        AddCanvasBlock();

        yield return new WaitForSeconds(delay);

        // A normal load shows the three images 0.5 s apart, 1.5 s in all. A launch load skips them
        // and clears nextDelay, so it goes straight to the scene load.
        if (!isLaunchLoading)
        {
            girl1.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);

            girl2.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);

            girl3.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            nextDelay = 0;
        }

        if (OnLoadStart != null)
        {
            OnLoadStart(this);
        }

        if (!string.IsNullOrEmpty(nextScene))
        {
            StartCoroutine(LoadNextScene());
        }
    }

    void CheckAdShow()
    {
        if (string.IsNullOrEmpty(nextScene))
        {
            Remove();
        }
        else
        {
            StartCoroutine(LoadNextScene());
        }
    }

    AsyncOperation m_ao;

    IEnumerator LoadNextScene()
    {
        // Saved before leaving, so the next scene can read which scene came before it.
        prevSceneName = SceneManager.GetActiveScene().name;

        Messenger.Cleanup();

        // Loading LoadingPage first unloads the old scene before the target scene loads.
        m_ao = SceneManager.LoadSceneAsync("LoadingPage");

        while (!m_ao.isDone)
        {
            yield return 0;
        }


        // Camera.main can be a different camera after a scene load, so the canvas is pointed at it
        // again.
        canvas.worldCamera = Camera.main;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (nextDelay > 0)
        {
            yield return new WaitForSeconds(nextDelay);
        }

        if (OnLoading != null)
        {
            OnLoading(this);
        }

        m_ao = SceneManager.LoadSceneAsync(nextScene);

        while (!m_ao.isDone)
        {
            yield return 0;
        }

        PluginManager.Instance.analyticsPlugin.SetUserProperty("level", nextScene.ToLower());

        // Turns the background black, so the remaining overlay hides the new scene until Remove
        // fades it out.
        transform.Find("Content/Bg").GetComponent<Image>().color = Color.black;

        canvas.worldCamera = Camera.main;
        transform.position = new Vector3(0, 0, Camera.main.nearClipPlane + 1 + Camera.main.transform.position.z);

        // Adds a new block under the new scene's Canvas, and m_canvasBlock now refers to this one.
        AddCanvasBlock();

        yield return new WaitForEndOfFrame();
        m_ao = null;
        if (OnLoadEnd != null)
        {
            OnLoadEnd(this);
        }
    }

    public void Remove()
    {
        StartCoroutine(RemoveAnim());
    }

    /// <summary>
    /// The block fades to opaque before content is destroyed, so the removal happens while the
    /// screen is covered. It then fades back to clear.
    /// </summary>
    IEnumerator RemoveAnim()
    {
        yield return block.DOFade(1, tweenTime).WaitForCompletion();

        Destroy(content);

        yield return block.DOFade(0, tweenTime).WaitForCompletion();

        current = null;


        if (OnRemoved != null)
        {
            OnRemoved(this);
        }

        // Destroy takes effect at the end of the frame, so the lines after it still run.
        Destroy(gameObject);
        InputUtil.isOnUI = false;

        if (m_canvasBlock)
        {
            Destroy(m_canvasBlock.gameObject);
        }

    }

    Image m_canvasBlock;

    /// <summary>
    /// Adds a 2048×2048 transparent Image under the Canvas. With Image's default raycast target, it
    /// catches UI clicks while loading.
    /// </summary>
    void AddCanvasBlock()
    {
        GameObject bg = new GameObject("___block");
        m_canvasBlock = bg.AddComponent<Image>();
        m_canvasBlock.color = new Color(0, 0, 0, 0);
        m_canvasBlock.rectTransform.sizeDelta = new Vector2(2048, 2048);

        bg.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);

        bg.transform.localScale = Vector3.one;
        bg.transform.localPosition = Vector3.zero;
    }



    /// <summary>
    /// Returns the existing overlay while one exists, in which case nextScene and delay are
    /// ignored. Otherwise it builds a new overlay from the Loading prefab.
    /// </summary>
    public static Loading Create(string nextScene, float delay = 0)
    {
        if (current == null)
        {
            var loading = Instantiate<Loading>(Resources.Load<Loading>("Loading"));
            loading.nextScene = nextScene;
            loading.delay = delay;

            return loading;
        }
        return current;
    }
}
