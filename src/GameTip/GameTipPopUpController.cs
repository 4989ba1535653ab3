/*
 * Modal tip alert. CreateAlert instantiates the resource prefab under the object tagged Canvas.
 * Show fills in the text, fades the mask to half alpha and pops the container in. A close click
 * shrinks the container, runs the callbacks queued by Show, and then destroys the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class GameTipPopUpController : MonoBehaviour
{
	public static GameTipPopUpController instance;

	public Image mask;
	public RectTransform container;
	public Text word;

	public event Action OnCallBack;

	private void Awake()
	{
		instance = this;
		Color tmp = mask.color;
		tmp.a = 0;
		mask.color = tmp;
		container.localScale = Vector3.zero;
	}

	public void Show(string tip, Action callBack)
	{
		Messenger.DispatchEvent(GameManager.EVENT_POPUP);
		word.text = tip;
		mask.DOFade(0.5f, 0.25f);
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
		container.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(0.2f);

		// Callbacks are added, not replaced, so each Show call queues one more callback for Close
		// to run.
		OnCallBack += callBack;
	}

	public void OnClickClose()
	{
		if (enabled)
		{
			AudioManager.Instance.PlaySoundEffect("UI/button_common");
			Close();
		}
	}

	void Close()
	{
		// Clearing enabled makes OnClickClose ignore later clicks while the close tween runs.
		enabled = false;
		mask.DOFade(0f, 0.25f);
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
		container.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(() => {
			if (OnCallBack != null) {OnCallBack();}
			Destroy(gameObject);
		});
	}

	public static GameTipPopUpController CreateAlert()
	{
		RectTransform prefab = Resources.Load<RectTransform>("GameTipAlertPop");
		if (prefab)
		{
			Transform parent = GameObject.FindGameObjectWithTag("Canvas").transform;
			RectTransform popUp = GameObject.Instantiate<RectTransform>(prefab);
			popUp.SetParent(parent);
			popUp.localScale = Vector3.one;
			popUp.localPosition = Vector3.zero;
			return popUp.GetComponent<GameTipPopUpController>();
		}
		return null;
	}

	private void OnDestroy()
	{
		instance = null;
	}
}
