/*
 * Base for a draggable tool. It takes the UGUIDrag on the same object in Awake and, in Start,
 * subscribes to its begin, drag, end and return-tween events. Beginning a drag swaps in the used
 * sprite, shows the dragging tip and starts the drag sounds. Each drag step marks this tool as
 * current, ending the drag stops the looped sound, and the end of the return tween restores the
 * default look. A tool with a lockType other than None that UnlockManager doesn't report unlocked
 * starts locked: it can't be dragged, its lock image shows, and a click opens a store popup.
 * Subclasses extend the virtual handlers and the empty ResetStatus/InitStatus.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BaseTool : MonoBehaviour, IPointerClickHandler {
    public enum LockType {
        None,
        Iap,
        Video
    }

    /// <summary>
    /// Static, so one tool is current at a time across the scene; this class sets it but never
    /// clears it.
    /// </summary>
    public static BaseTool currentTool;

    [Header("Base Tool")]
    public Image tool_default_Image;
    public Sprite tool_used_sprite;
    public GameObject draggingTip;
    public bool keepStatus = false;

    [Header("Sound Effect")]
    public AudioClip dragingToolSound;
    public string dragingToolSoundPath;

    [Header("Unlock Setting")]
    public string id;
    public LockType lockType;
    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Level;
    public GameObject lockImg;

    [SerializeField]
    protected UnityEvent m_OnToolStart = new UnityEvent();
    [SerializeField]
    protected UnityEvent m_OnToolEnd = new UnityEvent();

    protected UGUIDrag m_drag;
    /// <summary>
    /// The sprite the image had at Start, put back by ResetAnim.
    /// </summary>
    protected Sprite m_tool_default_sprite;
    protected string m_dragingToolSoundId;
    private bool m_isLocked = false;

    public UGUIDrag drager {
        get {
            return m_drag;
        }
    }

    void Awake() {
        // Start subscribes to m_drag with no null check, so a UGUIDrag must be on the same object.
        m_drag = GetComponent<UGUIDrag>();
    }

    protected virtual void Start() {
        m_drag.OnBeginDragAction += OnDragToolBegin;
        m_drag.OnDragAction += OnDragTool;
        m_drag.OnEndDragAction += OnDragToolEnd;
        m_drag.OnTweenOverAction += OnDragToolTweenOver;

        if(tool_default_Image) {
            m_tool_default_sprite = tool_default_Image.sprite;
        }
        if(draggingTip) {
            draggingTip.SetActive(false);
        }

        // UnlockManager is only asked about lockable tools; a tool with lockType None is never
        // locked.
        m_isLocked = lockType != LockType.None && !UnlockManager.instance.GetToolUnlockStatus(this);
        if(lockImg) {
            lockImg.SetActive(m_isLocked);
        }
        if(m_isLocked) {
            // A locked tool stays undraggable until Unlock, because SetDragEnable also checks
            // m_isLocked.
            m_drag.canDrag = false;
        }
    }

    #region drag main program

    protected virtual void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData) {
        if(tool_used_sprite && tool_default_Image) {
            tool_default_Image.sprite = tool_used_sprite;
        }
        if(draggingTip) {
            draggingTip.SetActive(true);
        }

        if(!string.IsNullOrEmpty(dragingToolSoundPath)) {
            // Looped so it lasts the whole drag; PlayMusic restarts it from the beginning and
            // fades it in.
            AudioManager.Instance.PlayMusic(dragingToolSoundPath, 1, true);
        }
        if(dragingToolSound) {
            m_dragingToolSoundId = dragingToolSound.name;
            AudioManager.Instance.PlaySoundEffect(dragingToolSound);
        }
    }

    // 拖动中才成为当前工具：开始拖另一个工具时（如花洒）它还能结束上一个工具（FoamTool.DisableCurrentFoamTool）
    protected virtual void OnDragTool(UGUIDrag drag, PointerEventData eventData) {
        BaseTool.currentTool = this;
    }

    protected virtual void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData) {
        // The used sprite stays until the return tween finishes (OnDragToolTweenOver), so the tool
        // still looks in use while sliding back.
        HideDraggingTip();
        if(!string.IsNullOrEmpty(dragingToolSoundPath)) {
            AudioManager.Instance.StopMusicByPath(dragingToolSoundPath);
        }
    }

    protected virtual void OnDragToolTweenOver(UGUIDrag drag) {
        ResetAnim();
    }

    #endregion

    // 工具回到原样：换回默认图片，隐藏拖动提示
    public void ResetAnim() {
        if(tool_default_Image && m_tool_default_sprite) {
            tool_default_Image.sprite = m_tool_default_sprite;
        }
        HideDraggingTip();
    }

    public void HideDraggingTip() {
        if(draggingTip) {
            draggingTip.SetActive(false);
        }
    }

    public void SetDragEnable(bool enable = true) {
        if(m_drag) {
            // Enabling never overrides the lock: passing true to a locked tool still leaves
            // canDrag false.
            m_drag.canDrag = enable && !m_isLocked;
        }
    }

    public virtual void ResetStatus() {
    }

    public virtual void InitStatus() {
    }

    #region lock

    public void OnPointerClick(PointerEventData eventData) {
        // Only locked tools react to clicks, and a click that arrives during a drag is ignored.
        if(!m_isLocked || eventData.dragging) return;

        AudioManager.Instance.PlaySoundEffect("UI/button_common", 1, 0);
        if(lockType == LockType.Video) {
            // For a video lock, the mini popup gets this tool's shop type, and OnVideoUnlock is
            // handed to it together with this tool's id.
            IapPopUp iap = BasePopUp.Show<IapPopUp>("MiniIapPopup");
            iap.shopType = iapShopType;
            iap.SetVideoUnlockCallback(id, OnVideoUnlock);
        } else {
            BasePopUp.Show<IapPopUp>("IapPopUp"); // the full store, as ToolIconButton opens it
        }
    }

    private void OnVideoUnlock() {
        Unlock();
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock", 1, 0);
    }

    public void Unlock() {
        // The unlock is saved through UnlockManager first, then the lock image is hidden and
        // dragging is turned back on.
        UnlockManager.instance.SaveToolUnlock(this);
        m_isLocked = false;
        if(lockImg) {
            lockImg.SetActive(false);
        }
        SetDragEnable(true);
    }

    #endregion
}
