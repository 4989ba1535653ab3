/*
 * Covers a locked scene with a dimmed mask and a pulsing lock button, offers a video-unlock popup,
 * and takes itself away once the scene is unlocked. Start plays the intro in a fixed order, and
 * only then enables the button and listens for EVENT_UNLOCK_LEVEL. Remove drops that listener,
 * animates out, fires removed and destroys the object. Instance points at this lock from Start
 * until the fade-out finishes.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ScenLockedController : MonoBehaviour
{
    public static ScenLockedController Instance;
    private Tween m_yoyoTween;
    public Image mask;
    public Transform lockBtn;

    [HideInInspector]
    public string unlockId;

    public Action removed;

    private Vector3 m_LockSc;

    IEnumerator Start()
    {
        (transform as RectTransform).offsetMin = new Vector2(0, 0);
        (transform as RectTransform).offsetMax = new Vector2(0, 0);

        Instance = this;
        // The prefab's scale is read before it is zeroed, so the pop-in and the 1.1x pulse are
        // relative to it.
        m_LockSc = lockBtn.localScale;
        mask.color = new Color(0, 0, 0, 0);
        lockBtn.localScale = Vector3.zero;

        lockBtn.GetComponent<Button>().enabled = false;
        yield return mask.DOFade(0.7f, 0.25f).WaitForCompletion();
        yield return lockBtn.DOScale(m_LockSc, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
        m_yoyoTween = lockBtn.transform.DOScale(m_LockSc * 1.1f, 1).SetLoops(-1, LoopType.Yoyo);
        yield return new WaitForSeconds(0.25f);
        ShowVideoAlert();
        lockBtn.GetComponent<Button>().enabled = true;
        Messenger.AddListener(GameManager.EVENT_UNLOCK_LEVEL, Remove);
    }

    void ShowVideoAlert()
    {
        var tsf = GameObject.Instantiate(Resources.Load<Transform>("MiniIapPopup"));
        tsf.SetParent(transform.parent);
        tsf.localScale = Vector3.one * 0.75f;
        tsf.localPosition = Vector3.zero;

        IapPopUp pop = tsf.GetComponent<IapPopUp>();
        pop.shopType = IapPopUp.IapShopType.Full_Level;

        pop.SetVideoUnlockCallback(this.unlockId, OnUnlock);
    }

    void OnUnlock()
    {
        // Reached through the popup's video-unlock callback for unlockId: the unlock is saved
        // first, then the lock animates away.
        UnlockManager.instance.SaveMapSceneUnlocked(unlockId);
        Remove();
    }


    public void OnClickMap()
    {
        UnlockManager.loadingScenes = "MapPage";
        SceneManager.LoadScene("LoadingPage");
    }

    public void OnClickLock()
    {
        // m_yoyoTween is non-null only from the end of the intro until Remove, so clicks during
        // the intro or after removal are ignored.
        if (enabled && m_yoyoTween != null)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            ShowVideoAlert();
        }
    }

    /// <summary>
    /// 移除锁
    /// </summary>
    public void Remove()
    {
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock");
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_LEVEL, Remove);
        enabled = false;
        m_yoyoTween.Kill();
        m_yoyoTween = null;
        lockBtn.GetComponent<Button>().interactable = false;
        lockBtn.DOScale(0, 0.4f).SetEase(Ease.InBack);
        // The fade starts 0.3 s after Remove and lasts 0.25 s, so removed fires and the object is
        // destroyed about 0.55 s after Remove is called.
        mask.DOFade(0, 0.25f).SetDelay(0.3f).OnComplete(() =>
        {
            if (removed != null)
                removed();
            Destroy(gameObject);
            Instance = null;
        });
    }
}
