/*
 * Moves a transform with the pointer through the EventSystem drag callbacks and slides it back
 * home when the drag ends. It reports the begin, each drag step, the end and the finished return
 * to optional Action fields. Home is a position local to the parent, taken again at the begin of a
 * drag only when no return tween is running. A drag that interrupts the slide back therefore still
 * returns to the first home. Every conversion goes through Camera.main.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using System;

public class SpriteDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

	public Transform dragTarget;
	public Transform triggerPos;
	public bool canDrag = true;
	
	public Action<SpriteDrag> OnBeginDragAction;
	public Action<SpriteDrag> OnDragAction;
	public Action<SpriteDrag> OnEndDragAction;
	public Action<SpriteDrag> OnTweenBackAction;
	
	private const float BACK_DURATION = 0.3f;
	private bool m_isDragging;
	private Vector3 m_originPos;
	private Vector3 m_dragOffset;
	private Tweener m_backTween;
	void Awake(){
		// 没有指定拖动目标时拖动自身
		if(!dragTarget){
			dragTarget = transform;
		}
		m_originPos = dragTarget.localPosition;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if(!canDrag || !isActiveAndEnabled) return;
		
		if(m_backTween == null){
			m_originPos = dragTarget.localPosition;
		}
		m_backTween.Kill();
		m_backTween = null;
		m_isDragging = true;
		// The offset keeps the grab point under the pointer instead of snapping the target's pivot
		// to it.
		m_dragOffset = dragTarget.position - ScreenToWorld(eventData.pressPosition);
		if(OnBeginDragAction != null){
			OnBeginDragAction(this);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if(!m_isDragging) return;
		// 拖动中被禁用：不再跟随，松手时照常结束
		if(!canDrag || !isActiveAndEnabled){
			return;
		}
		
		dragTarget.position = ScreenToWorld(eventData.position) + m_dragOffset;
		if(OnDragAction != null){
			OnDragAction(this);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		bool wasDragging = m_isDragging;
		m_isDragging = false;
		if(!wasDragging) return;
		
		if(OnEndDragAction != null){
			OnEndDragAction(this);
		}
		// A drag that ends while dragging is off or the component is disabled leaves the target
		// where it is, with no return tween.
		if(canDrag && isActiveAndEnabled){
			BackPosition();
		}
	}

	// 拖动中被隐藏：收不到松手事件，在这里结束这次拖动
	void OnDisable(){
		OnEndDrag(null);
	}

	Vector3 ScreenToWorld(Vector2 screenPos){
		Vector3 pos = Camera.main.ScreenToWorldPoint(screenPos);
		pos.z = dragTarget.position.z;
		return pos;
	}

	public void BackPosition(){
		m_backTween.Kill();
		Vector3 worldPos = dragTarget.parent ? dragTarget.parent.TransformPoint(m_originPos) : m_originPos;
		m_backTween = dragTarget.DOMove(worldPos, BACK_DURATION);
		m_backTween.OnComplete(()=>{
			m_backTween = null;
			if(OnTweenBackAction != null){
				OnTweenBackAction(this);
			}
		});
	}
}
