/*
 * A yes/no confirm dialog. CreateAlert loads the ConfirmPopUp prefab from Resources, puts it under
 * the object tagged Canvas and returns its controller, or null when the prefab is missing. Show
 * sets the text for the popup type and stores the callback, then fades in the mask and scales up
 * the box. The first yes or no click disables the component, which blocks further clicks. When the
 * closing animation ends, the callback gets the answer and the popup is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class ConfirmPopUpController : MonoBehaviour
{
	public static ConfirmPopUpController instance;

	public enum PopupType
	{
		Quit_Game
	}

	public Image mask;
	public RectTransform container;
	public Text word;

	private Action<bool> m_callBack;

	private void Awake()
	{
		instance = this;
		Color tmp = mask.color;
		tmp.a = 0;
		mask.color = tmp;
		// Starts hidden, with a transparent mask and the box at zero scale, so Show animates both
		// up from nothing.
		container.localScale = Vector3.zero;
	}

	public void Show(PopupType type, Action<bool> callBack)
	{
		if (type == PopupType.Quit_Game)
		{
			word.text = "Are you sure you want to quit the game?";
		}
		m_callBack = callBack;
		mask.DOFade(0.5f, 0.25f);
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
		// The 0.2 s delay lets the 0.25 s mask fade mostly finish before the box pops out with an
		// OutBack overshoot.
		container.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(0.2f);
	}

	public void OnClickYes()
	{
		if (enabled)
		{
			AudioManager.Instance.PlaySoundEffect("UI/button_common");
			Close(true);
		}
	}

	public void OnClickNo()
	{
		if (enabled)
		{
			AudioManager.Instance.PlaySoundEffect("UI/button_common");
			Close(false);
		}
	}

	void Close(bool result)
	{
		enabled = false;
		mask.DOFade(0f, 0.25f);
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
		container.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(() => {
			if (m_callBack != null) {m_callBack(result);}
			Destroy(gameObject);
		});
	}

	public static ConfirmPopUpController CreateAlert()
	{
		RectTransform prefab = Resources.Load<RectTransform>("ConfirmPopUp");
		if (prefab)
		{
			Transform parent = GameObject.FindGameObjectWithTag("Canvas").transform;
			RectTransform popUp = GameObject.Instantiate<RectTransform>(prefab);
			popUp.SetParent(parent);
			// SetParent keeps the world transform by default, so scale and position are reset to
			// sit at the canvas centre.
			popUp.localScale = Vector3.one;
			popUp.localPosition = Vector3.zero;
			return popUp.GetComponent<ConfirmPopUpController>();
		}
		return null;
	}

	private void OnDestroy()
	{
		instance = null;
	}
}
