/*
 * Lets the player drag a tool that wipes away foam spawned by a linked SpriteFoamTool. On each
 * drag frame the tool's height is clamped to maxY and foam near the trigger point is removed. Once
 * the foam tool reports that no foam is left, Over stops the tool and sends it back, and
 * onComplete fires only when that return tween ends.
 */
using UnityEngine;
using System;

public class SpriteFoamCleanTool : MonoBehaviour {

	public Sprite used;
	
	public ParticleSystem dragParticle;
	public SpriteFoamTool foamTool;

	public float triggerRadius = 0.5f;
	public Action onComplete;
	
	public GameObject tip;
	public GameObject draggingTip;
	// 滑动到超出区域，超出位置即用不变
	public float maxY;
	
	[Header("Sound Effect")]
	public string startDragSoundPath;
	public string dragingToolSoundPath;
	public string startDragSoundTipPath;
	
	
	protected SpriteDrag m_drag;
	private int m_count = 0;
	private bool m_isOver;
	private Sprite m_default;
	private SpriteRenderer m_render;
	void Start(){
		m_drag = GetComponent<SpriteDrag>();
		m_drag.OnTweenBackAction += OnTweenBackAction;
		m_drag.OnDragAction += OnDragAction;
		m_drag.OnBeginDragAction += OnBeginDragAction;
		m_drag.OnEndDragAction += OnEndDragAction;
		
		// The sprite that is swapped during use belongs to dragTarget when one is set, and
		// otherwise to this object.
		if(m_drag.dragTarget){
			m_render = m_drag.dragTarget.GetComponent<SpriteRenderer>();
		}else{
			m_render = transform.GetComponent<SpriteRenderer>();
		}
		m_default = m_render.sprite;
	}

	void OnTweenBackAction (SpriteDrag obj)
	{
		// m_isOver is only set in Over, so a tween back after an ordinary release restores the
		// sprite without reporting completion.
		if(m_isOver && onComplete != null){
			onComplete();
		}
		
		m_render.sprite = m_default;
	}

	protected virtual void OnDragAction (SpriteDrag obj)
	{
		Vector3 pos = obj.dragTarget.localPosition;
		// Only upward movement is clamped: with maxY 2, a drag to local y 3.5 holds the tool at y
		// 2 while x still follows the pointer.
		if(pos.y > maxY){
			pos.y = maxY;
		}
		
		obj.dragTarget.localPosition = pos;
		
		Transform trigger = obj.triggerPos?obj.triggerPos : obj.dragTarget; // 碰撞检测位置
		foamTool.RemoveFoam(trigger.position,triggerRadius);

		if(foamTool.IsCleanOver()){
			Over();
		}
	}
	
	protected void Over(){
		if(!string.IsNullOrEmpty(dragingToolSoundPath)){
			AudioManager.Instance.StopMusicByPath(dragingToolSoundPath);
		}
		m_drag.canDrag = false;
		m_isOver = true;
		m_drag.BackPosition();
		// Removing the collider keeps the finished tool from being picked up again.
		Destroy(GetComponent<Collider2D>());
		if(dragParticle){
			dragParticle.Stop();
		}
		if(tip){
			tip.SetActive(false);
		}
		if(draggingTip){
			draggingTip.SetActive(false);
		}
	}


	protected virtual void OnBeginDragAction (SpriteDrag drag)
	{
		if(used){
			m_render.sprite = used;
		}
		if(tip){
			tip.SetActive(false);
		}
		if(draggingTip){
			draggingTip.SetActive(true);
		}
		
		if(dragParticle){
			dragParticle.Play();
		}
		// 开始拖拽工具
		if(!string.IsNullOrEmpty(startDragSoundPath)){
			AudioManager.Instance.PlaySoundEffect(startDragSoundPath);
		}
		if(!string.IsNullOrEmpty(dragingToolSoundPath)){
			AudioManager.Instance.PlayMusic(dragingToolSoundPath,1f,true,false);
		}
		if(!string.IsNullOrEmpty(startDragSoundTipPath)){
			AudioManager.Instance.PlayMusic(startDragSoundTipPath,1f,false,false);
		}
	}
	
	protected virtual void OnEndDragAction (SpriteDrag drag)
	{
		if(!string.IsNullOrEmpty(dragingToolSoundPath)){
			AudioManager.Instance.StopMusicByPath(dragingToolSoundPath);
		}
		if(draggingTip){
			draggingTip.SetActive(false);
		}
		if(dragParticle){
			dragParticle.Stop();
		}
	}
}
