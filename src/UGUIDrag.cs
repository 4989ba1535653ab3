/*
 * Works like SpriteDrag, but its callbacks are C# events that also receive the PointerEventData,
 * and it can report hovering while dragging. Each drag step looks for 2D colliders within
 * triggerRadius of triggerPos, or of the target, and sends the named hover or hover-out message to
 * this object. The return tween slides back to the home taken when a drag began with no return
 * running. OnTweenOverAction fires when that tween finishes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using DG.Tweening;

public class UGUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
    [Header("Drag Setting")]
    public Transform dragTarget;
    public Transform triggerPos;
    public float triggerRadius = 0.5f;
    public bool canDrag = true;

    [Header("Hover Event")]
    public bool sendHoverEvent = false;
    /// <summary>
    /// These methods are called by SendMessage on this object without requiring a receiver, so a
    /// missing method is skipped. The hover method receives the Collider2D array.
    /// </summary>
    public string onHoverMethodName = "OnHover";
    public string onHoverOutMethodName = "OnHoverOut";

    public event Action<UGUIDrag, PointerEventData> OnBeginDragAction;
    public event Action<UGUIDrag, PointerEventData> OnDragAction;
    public event Action<UGUIDrag, PointerEventData> OnEndDragAction;
    public event Action<UGUIDrag> OnTweenOverAction;

    private const float BACK_DURATION = 0.3f;
    private bool m_isDragging = false;
    private bool m_isHovering = false;
    private Vector3 m_originPos;
    private Vector3 m_dragOffset;
    private Tweener m_backTween;

    // 拖动目标相对检测点的偏移：把检测点放到某处时，拖动目标应在 该处+偏移
    public Vector3 orginToTriggerOffset {
        get {
            // For example, a target at (2,0,0) with its trigger at (2,−1,0) gives (0,1,0).
            return triggerPos != null ? dragTarget.position - triggerPos.position : Vector3.zero;
        }
    }

    void Awake() {
        if(dragTarget == null) {
            dragTarget = transform;
        }
        m_originPos = dragTarget.localPosition;
    }

    #region drag main program

    public void OnBeginDrag(PointerEventData eventData) {
        if(!canDrag || !isActiveAndEnabled) return;

        if(m_backTween == null) {
            // Home is taken again only when no return tween is running, so interrupting a slide
            // back keeps the earlier home.
            m_originPos = dragTarget.localPosition;
        }
        m_backTween.Kill();
        m_backTween = null;
        m_isDragging = true;
        // The offset is measured from the press point, so the target moves exactly as far as the
        // pointer has travelled since the press, including the distance already covered before the
        // drag began.
        m_dragOffset = dragTarget.position - ScreenToWorld(eventData.pressPosition);

        if(OnBeginDragAction != null) {
            OnBeginDragAction(this, eventData);
        }
    }

    public void OnDrag(PointerEventData eventData) {
        if(!m_isDragging) return;
        // 拖动中被禁用：不再跟随（工具可能正被动画移走），松手时照常结束
        if(!canDrag || !isActiveAndEnabled) {
            return;
        }

        dragTarget.position = ScreenToWorld(eventData.position) + m_dragOffset;
        if(OnDragAction != null) {
            OnDragAction(this, eventData);
        }
        // canDrag is checked again because OnDragAction handlers, which run just before, may have
        // turned dragging off.
        if(sendHoverEvent && canDrag) {
            CheckHover();
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        bool wasDragging = m_isDragging;
        m_isDragging = false;
        if(!wasDragging) return;

        // A hover still active at release is closed with the hover-out message before
        // OnEndDragAction runs.
        if(m_isHovering) {
            m_isHovering = false;
            SendMessage(onHoverOutMethodName, null, SendMessageOptions.DontRequireReceiver);
        }
        if(OnEndDragAction != null) {
            OnEndDragAction(this, eventData);
        }
        // A drag that ends while dragging is off or the component is disabled leaves the target
        // where it is.
        if(canDrag && isActiveAndEnabled) {
            BackPosition();
        }
    }

    // 拖动中被隐藏：收不到松手事件，在这里结束这次拖动
    void OnDisable() {
        // eventData is null here, so OnEndDragAction handlers must accept a null event.
        OnEndDrag(null);
    }

    #endregion

    private void CheckHover() {
        Transform trigger = triggerPos != null ? triggerPos : dragTarget;
        Collider2D[] hoverObjs = Physics2D.OverlapCircleAll(trigger.position, triggerRadius);
        // The hover message is sent on every drag step while anything is inside the circle, not
        // just on entry.
        if(hoverObjs.Length > 0) {
            m_isHovering = true;
            SendMessage(onHoverMethodName, hoverObjs, SendMessageOptions.DontRequireReceiver);
        } else if(m_isHovering) {
            m_isHovering = false;
            SendMessage(onHoverOutMethodName, null, SendMessageOptions.DontRequireReceiver);
        }
    }

    // 屏幕坐标转为拖动目标所在平面的世界坐标（没有主相机时为 Overlay 画布，屏幕坐标即世界坐标）
    private Vector3 ScreenToWorld(Vector2 screenPos) {
        Vector3 pos = screenPos;
        if(Camera.main != null) {
            pos = Camera.main.ScreenToWorldPoint(pos);
        }
        pos.z = dragTarget.position.z;
        return pos;
    }

    public void BackPosition() {
        m_backTween.Kill();
        // Home is local, so it is turned into world space through the current parent, and DOMove
        // tweens the world position over 0.3 s.
        Vector3 worldPos = dragTarget.parent != null ? dragTarget.parent.TransformPoint(m_originPos) : m_originPos;
        m_backTween = dragTarget.DOMove(worldPos, BACK_DURATION);
        m_backTween.OnComplete(() => {
            m_backTween = null;
            if(OnTweenOverAction != null) {
                OnTweenOverAction(this);
            }
        });
    }
}
