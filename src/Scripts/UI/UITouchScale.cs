/*
 * Scales a UI element as a press effect and plays a click sound, but only while this script is
 * enabled and any Button or Toggle on the target is enabled and interactable. Start picks the
 * target and caches those components. Pointer down fires onTouchDown and the animation, and
 * pointer click fires onTouchClick. downPlaySound decides which of the two plays the sound, so it
 * plays once per press.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// 脚本功能简介：UITouchScale：当点击UI时候随着UI 改变Scale ，（适合加在小面积，而且纵横大小相差不大的UI上）
///               注意：支持Toggle 及 Button ，要使用Toggle，UI界面上必须已经绑定Toggle组件，UITouchScale强制绑定的状态下脚本才能执行
/// </summary>
[DisallowMultipleComponent]
public class UITouchScale : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{
    public  Transform target;
    public float changeScale = 0.14f;
    public float during = 0.5f;
    public bool animable = true;
    public bool onlyScale;
    public Vector3 baseScale = Vector3.one;
	public string clickSound = "UI/button_common" ;
	private Button m_btn ;
	private Toggle m_Toggle ;
	public UnityEvent onTouchDown;
	public UnityEvent onTouchClick;
	public bool downPlaySound;
	

	void Start(){
		if(!target){
			target = transform;   
		}
		
		// Components are read from target, not from this object, so the gating follows the
		// animated element.
		m_btn = target.GetComponent<Button>();
		m_Toggle = target.GetComponent<Toggle>();
	}
	
	public void OnPointerDown (PointerEventData eventData)
	{
		if(CheckEnable()){
			onTouchDown.Invoke();
			if(animable)
				Anim();
			if(downPlaySound && !string.IsNullOrEmpty(clickSound)){
				AudioManager.Instance.PlaySoundEffect(clickSound);
			}
		}
	}

	public void OnPointerClick (PointerEventData eventData)
	{
		if(CheckEnable()){
			if(!downPlaySound && !string.IsNullOrEmpty(clickSound)){
				AudioManager.Instance.PlaySoundEffect(clickSound);
			}
			onTouchClick.Invoke();
		}
	}

	/// <summary>
	/// A missing Button or Toggle does not block anything; only a disabled script or a disabled or
	/// non-interactable component does.
	/// </summary>
	private bool CheckEnable(){
		if(!this.enabled){
			return false;
		}
		if(m_Toggle != null ){
			if(!m_Toggle.IsInteractable() || !m_Toggle.enabled){
				return false;
			}
		}
		
		if(m_btn != null){
			if(!m_btn.IsInteractable() || !m_btn.enabled){
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
    /// 设置特效
    /// </summary>
    public  void Anim()
    {
        // With changeScale 0.14 and baseScale one, the target grows to 1.14 and then returns, each
        // step taking half of during.
        if(onlyScale){
	    	DOTween.Sequence()
	    		.Append(target.DOScale(baseScale*(1 + changeScale), during / 2))
	            .Append(target.DOScale(new Vector3(baseScale.x, baseScale.y, 1), during / 2))
				.Play();
        }else{
	        Sequence seq = DOTween.Sequence();
				// For baseScale (-1,1) the product is negative, so the second branch gives (-1.14,
				// 0.86), the same widen-and-flatten look on a mirrored axis.
				if(baseScale.x * baseScale.y > 0){
		            seq.Append(target.transform.DOScale(new Vector3(baseScale.x + changeScale,baseScale.y - changeScale ,1), during/4))
		            	.Append(target.transform.DOScale(new Vector3(baseScale.x - changeScale, baseScale.y + changeScale, 1), during/4));
				}else{
					seq.Append(target.transform.DOScale(new Vector3(baseScale.x - changeScale,baseScale.y - changeScale ,1), during/4))
		            	.Append(target.transform.DOScale(new Vector3(baseScale.x + changeScale, baseScale.y + changeScale, 1), during/4));
				}
				
	            // The three steps take during/4 + during/4 + during/3, about 0.42 seconds when
	            // during is 0.5.
	            seq.Append(target.DOScale(new Vector3(baseScale.x, baseScale.y, 1), during/3))
	                .Play();
	 	}
	}
}
