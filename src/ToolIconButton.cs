/*
 * Tool icon that can be locked behind an in-app purchase or a video. Start connects an attached
 * Toggle and applies the lock state through OnSetLock, which asks UnlockManager and shows the lock
 * image and disables the Toggle and Button while the icon is locked. A click on a locked icon
 * opens the video or purchase popup. Otherwise a non-toggle icon raises onClickEvent, while a
 * toggle raises it through OnToggleChange when switched on. A video unlock saves the state and
 * plays unlock effects.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;


public class ToolIconButton : MonoBehaviour, IPointerClickHandler
{
    public enum LockType
    {
        None,
        Iap,
        Video
    }

    [Header("Unlock Setting")]
    public string id;
    public LockType lockType;
    public Sprite iapUnlockSprite;
    public Sprite adUnlockSprite;
    public Material unlockMat;
    public Vector2 lockImgPos;
    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Decora;
    public float lockImgScale = 1f;

    Toggle m_tg;
    /// <summary>
    /// Last known toggle value, used to tell a real off-to-on change from a repeated value.
    /// </summary>
    bool m_tg_default;
    Image m_lockImg;
    Button m_button;

    [SerializeField]
    [Header("Call Funtions")]
    private UnityEngine.Events.UnityEvent m_onClick = new UnityEngine.Events.UnityEvent();

    public UnityEngine.Events.UnityEvent onClickEvent
    {
        get
        {
            return m_onClick;
        }
    }

    void Start()
    {
        m_tg = this.GetComponent<Toggle>();
        if (m_tg)
        {
            m_tg.onValueChanged.AddListener(OnToggleChange);
            m_tg_default = m_tg.isOn;
        }
        OnSetLock();
    }

    public void OnSetLock()
    {
        if (lockType != LockType.None)
        {
            // The sprite is only applied when the lock image is first created, so later changes to
            // lockType do not change it.
            Sprite lockSprite = lockType == LockType.Iap ? iapUnlockSprite : adUnlockSprite;

            if (!UnlockManager.instance.GetSideIconUnlockStatus(this))
            {

                if (m_lockImg)
                {
                    m_lockImg.gameObject.SetActive(true);
                }
                else
                {
                    m_lockImg = new GameObject("lockImg").AddComponent<Image>();
                    m_lockImg.raycastTarget = false;
                    m_lockImg.sprite = lockSprite;
                    m_lockImg.material = unlockMat;
                    m_lockImg.rectTransform.SetParent(this.transform);
                    // A small negative z keeps the lock image just in front of the icon.
                    m_lockImg.transform.localPosition = new Vector3(lockImgPos.x, lockImgPos.y, -0.01f);
                    m_lockImg.transform.localScale = Vector3.one * lockImgScale;
                    m_lockImg.SetNativeSize();
                }

                if (m_tg)
                {
                    m_tg.interactable = false;
                }
                // m_button is only looked up here, so the unlocked branch below can only re-enable
                // a button found by an earlier locked call.
                m_button = this.transform.gameObject.GetComponent<Button>();
                if (m_button)
                {
                    m_button.enabled = false;
                }
            }
            else
            {
                if (m_lockImg)
                {
                    m_lockImg.gameObject.SetActive(false);
                }

                if (m_tg)
                {
                    m_tg.interactable = true;
                }

                if (m_button)
                {
                    m_button.enabled = true;
                }
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks on a locked icon never reach onClickEvent. The sprite checks below open a popup
        // only when the shown sprite matches the lock type.
        if (m_lockImg != null && m_lockImg.gameObject.activeSelf && lockType != LockType.None)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 1, 0);
            if (lockType == LockType.Video && m_lockImg.sprite == adUnlockSprite)
            {
                if (!eventData.dragging)
                {
                    ShowVideoAlert();
                }
            }
            else if (lockType == LockType.Iap && m_lockImg.sprite == iapUnlockSprite)
            {
                if (!eventData.dragging)
                {
                    ShowIapPopUp();
                }

            }
            return;
        }

        // Toggles are left out here, because OnToggleChange already raises the event for them.
        if (m_tg == null)
        {
            onClickEvent.Invoke();
        }
    }

    void ShowVideoAlert()
    {
        var iap = BasePopUp.Show<IapPopUp>("MiniIapPopup");
        iap.shopType = iapShopType;
        // OnUnlock runs once the video completes, using this icon's id.
        iap.SetVideoUnlockCallback(id, OnUnlock);
    }

    void ShowIapPopUp()
    {
        Transform iap = Instantiate<Transform>(Resources.Load<Transform>("IapPopUp"));
        iap.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
        iap.localScale = Vector3.one;
        iap.localPosition = Vector3.zero;
    }

    void OnUnlock()
    {
        Unlock();
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock", 1, 0);
        Transform iconparticle = Instantiate<Transform>(Resources.Load<Transform>("IconParticle"));
        iconparticle.transform.SetParent(this.transform);
        iconparticle.transform.localScale = Vector3.one;
        iconparticle.transform.localPosition = Vector3.zero;
        Destroy(iconparticle.gameObject, 3);

        var seq = DOTween.Sequence();
        // Both targets read the current scale when the sequence is built. For example, a scale of
        // 1 grows to 1.2 and then returns to 1.
        seq.Append(transform.DOScale(transform.localScale.x + 0.2f, 0.2f));
        seq.Append(transform.DOScale(transform.localScale.x, 0.2f));
        seq.Play();

        Button btn = this.transform.gameObject.GetComponent<Button>();
        if (btn)
        {
            btn.enabled = true;
        }
    }

    /// <summary>
    /// Passing false only updates the visuals and leaves the saved unlock state untouched.
    /// </summary>
    public void Unlock(bool save = true)
    {
        if (save)
        {
            UnlockManager.instance.SaveSideIconUnlock(this);
        }

        if (m_lockImg)
        {
            m_lockImg.gameObject.SetActive(false);
        }

        if (m_tg)
        {
            m_tg.interactable = true;
        }

        Button btn = this.transform.gameObject.GetComponent<Button>();
        if (btn)
        {
            btn.enabled = true;
        }
    }

    /// <summary>
    /// Fires only on an off-to-on change; turning off, or a repeated true, does not raise the
    /// event.
    /// </summary>
    void OnToggleChange(bool flag)
    {
        if (flag && m_tg_default != flag)
        {
            this.onClickEvent.Invoke();
        }
        m_tg_default = flag;
    }
}
