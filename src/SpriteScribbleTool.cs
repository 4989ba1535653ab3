/*
 * Lets the player drag a tool that paints into one or more RenderTexturePainter objects, each
 * paired by index with a PaintCompleteChecker on the same object. On every drag frame the
 * trigger's screen position goes to all painters and checkers. The tool finishes when every
 * checker reaches checkOverRate, and then calls onComplete right away rather than after the return
 * tween.
 */
using UnityEngine;
using System;

public class SpriteScribbleTool : MonoBehaviour {

	public System.Action onComplete;
	public System.Action<float> onProgress;

	public Sprite usedSprite;
	public RenderTexturePainter[] painters;
	public float checkOverRate = 0.9f;
	
	public GameObject tip;
	public GameObject draggingTip;
	
	
	[Header("Sound Effect")]
	public string startDragSoundPath;
	public string dragingToolSoundPath;
	
	
	PaintCompleteChecker[] m_checkers;
	SpriteDrag m_drag;
	private Sprite m_default;
	private SpriteRenderer m_render;
	void Start(){
		m_drag = GetComponent<SpriteDrag>();
		m_render = GetComponent<SpriteRenderer>();
		m_default = m_render.sprite;
		m_drag.OnDragAction += OnDragAction;
		m_drag.OnBeginDragAction += OnBeginDragAction;
		m_drag.OnEndDragAction += OnEndDragAction;
		
		// m_checkers[i] is taken from painters[i], and the loops below rely on that index pairing.
		m_checkers = new PaintCompleteChecker[painters.Length];
		for(int i = 0; i < painters.Length; i++){
			m_checkers[i] = painters[i].GetComponent<PaintCompleteChecker>();
		}
	}

	private void OnBeginDragAction (SpriteDrag obj)
	{
		if(tip){
			tip.SetActive(false);
		}
		if(draggingTip){
			draggingTip.SetActive(true);
		}
		
		if(usedSprite){
			m_render.sprite = usedSprite;
		}
		
		// 开始拖拽工具
		if(!string.IsNullOrEmpty(startDragSoundPath)){
			AudioManager.Instance.PlaySoundEffect(startDragSoundPath);
		}
		if(!string.IsNullOrEmpty(dragingToolSoundPath)){
			AudioManager.Instance.PlayMusic(dragingToolSoundPath,1,true);
		}
	}

	void OnDragAction (SpriteDrag obj)
	{
		Transform trigger = obj.triggerPos?obj.triggerPos : obj.dragTarget;
		Vector3 screenPos = Camera.main.WorldToScreenPoint(trigger.position);
		
		bool isFinished = true;
		float progress = 0;
		for(int i = 0; i < painters.Length; i++){
			painters[i].Drawing(screenPos);
			m_checkers[i].Drawing(screenPos);
			// A single checker below the rate keeps the tool going even if all the others are
			// done.
			if(m_checkers[i].Progress < checkOverRate){
				isFinished = false;
			}
			progress += m_checkers[i].Progress;
		}
		if(isFinished){
			OnOver();
		}else{
			if(onProgress != null){
				// The averaged progress is shifted by 1 - checkOverRate: two checkers at 0.8 and
				// 0.6 with a rate of 0.9 report 0.7 + 0.1 = 0.8. The frame that finishes reports
				// no progress and goes straight to OnOver.
				onProgress(progress/painters.Length + (1 - checkOverRate));
			}
		}
	}
	void OnOver(){
		for(int i = 0; i < painters.Length; i++){
			painters[i].EndDraw();
			m_checkers[i].EndDraw();
		}
		
		
		if(!string.IsNullOrEmpty(dragingToolSoundPath)){
			AudioManager.Instance.StopMusicByPath(dragingToolSoundPath);
		}
		m_drag.canDrag = false;
		m_drag.BackPosition();
		m_drag.transform.localScale = Vector3.one;
		m_render.sprite = m_default;
		
		if(draggingTip){
			draggingTip.SetActive(false);
		}
		
		if(onComplete != null){
			onComplete();
		}
	}

	private void OnEndDragAction (SpriteDrag obj)
	{
		m_render.sprite = m_default;
		
		for(int i = 0; i < painters.Length; i++){
			painters[i].EndDraw();
			m_checkers[i].EndDraw();
		}
		
		if(!string.IsNullOrEmpty(dragingToolSoundPath)){
			AudioManager.Instance.StopMusicByPath(dragingToolSoundPath);
		}
	}
}
