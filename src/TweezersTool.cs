/*
 * Tweezers that remove the object under them once it has stayed hovered for 100 frames, fading its
 * sprite and destroying the object half a second later. While hovering, the tool image also
 * switches between two sprites.
 */
using UnityEngine;
using DG.Tweening;

public class TweezersTool : CollisionTriggerTool {

	[Space]
	[Header("Tweezers Tool")]
	public ParticleSystem usingParticle;

	public Sprite usedSprite1;
	public Sprite usedSprite2;
	private Collider2D m_currCollider;
	private int m_hoverTime;
	
	
	public int m_CompleteNum;
	
	private int m_tick;
	protected override void OnToolHover(Collider2D[] hoverObjs)
	{
		// Only the first hovered collider is tracked, and moving onto a different one restarts the
		// count.
		if(hoverObjs[0] != m_currCollider){
			m_currCollider = hoverObjs[0];
			m_hoverTime = 0;
			
			if(usingParticle){
				usingParticle.Play();
			}
		}
	}
	protected override void OnToolHoverOut()
	{
		m_hoverTime = 0;
		m_currCollider = null;
		if(usingParticle){
			usingParticle.Stop();
		}
	}

	protected override void OnDragToolEnd (UGUIDrag drag, UnityEngine.EventSystems.PointerEventData eventData)
	{
		base.OnDragToolEnd (drag, eventData);
		OnToolHoverOut();
	}
	
	void Update(){
		if(m_currCollider){
			m_hoverTime++;
			// The count is in frames, so the hold time depends on frame rate: about 1.7 seconds at
			// 60 frames per second.
			if(m_hoverTime == 100){
				// 删除
				var sr = m_currCollider.GetComponent<SpriteRenderer>();
				sr.DOFade(0, 0.5f).OnComplete(() => { Destroy(sr); });
				
				m_CompleteNum++;
				Destroy(m_currCollider.gameObject, 0.5f);
				m_currCollider = null;
				m_hoverTime = 0;
			}
			
			m_tick++;
			// Sprite 1 is set at tick 1 and sprite 2 at tick 10, and the counter resets after 20,
			// which gives a 21-frame cycle.
			if(m_tick == 1){
				// 交替显示图片
				tool_default_Image.sprite = usedSprite1;
				
			}else if(m_tick == 10){
				// 交替显示图片
				tool_default_Image.sprite = usedSprite2;
				
			}else if(m_tick > 20){
				m_tick = 0;
			}
		}
		
		
	}
	
}
