/*
 * Puts a popup prefab from Resources under the Canvas and remembers an optional source button.
 * Start is a coroutine: it keeps the popup disabled, with its container at zero scale, until the
 * preload started by StartPreLoad sets isPreloaded. It then calls OnStart and grows the container,
 * flying it from the button when one was given. Only after that does it enable the popup and call
 * OnShow. Close acts once: it disables the popup and shrinks the container, back to the button if
 * given, then raises onCloseEvent and destroys the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 弹窗基类：预加载资源后弹出，关闭时缩回并销毁
/// </summary>
public class BasePopUp : BaseView
{
	public RectTransform container;

	public UnityEvent onCloseEvent = new UnityEvent();

	private Transform m_fromBtn;
	private bool m_closing;

	/// <summary>
	/// 把 Resources 中的弹窗预制体放到 Canvas 上；有 btn 时从按钮处弹出、缩回按钮处
	/// </summary>
	public static T Show<T>(string prefab, Transform btn = null) where T : BasePopUp
	{
		Transform parent = GameObject.FindGameObjectWithTag("Canvas").transform;
		T popUp = Instantiate<T>(Resources.Load<T>(prefab));
		popUp.transform.SetParent(parent);
		popUp.transform.localScale = Vector3.one;
		popUp.transform.localPosition = Vector3.zero;
		popUp.m_fromBtn = btn;
		return popUp;
	}

	protected virtual IEnumerator Start()
	{
		// Disabling stops per-frame callbacks but not this coroutine, so input handling in
		// subclasses stays off until the popup has fully opened.
		enabled = false;
		container.localScale = Vector3.zero;
		StartPreLoad();
		while (!isPreloaded)
		{
			yield return null;
		}
		OnStart();
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
		if (m_fromBtn)
		{
			Vector3 pos = container.position;
			container.position = m_fromBtn.position;
			container.DOMove(pos, 0.3f).SetEase(Ease.OutBack);
		}
		yield return container.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).WaitForCompletion();
		// Close may run while the opening tween plays; this check keeps a closing popup from being
		// re-enabled or getting OnShow.
		if (m_closing)
		{
			yield break;
		}
		enabled = true;
		OnShow();
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnShow()
	{
	}

	public virtual void Close()
	{
		if (m_closing)
		{
			return;
		}
		m_closing = true;
		enabled = false;
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
		// Kills the opening move and scale first, so they cannot fight the closing tweens.
		container.DOKill();
		if (m_fromBtn)
		{
			container.DOMove(m_fromBtn.position, 0.3f).SetEase(Ease.InBack);
		}
		container.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(() => {
			onCloseEvent.Invoke();
			Destroy(gameObject);
		});
	}

	/// <summary>
	/// 加载 StreamingAssets 图片替换 Image 的 sprite，不加入缓存
	/// </summary>
	protected IEnumerator LoadSpriteAndReplace(string url, Image img, Action<Texture2D> callBack = null)
	{
		// callBack gets the texture even when it is null or img is gone; the sprite is centred and
		// uses 100 pixels per unit.
		return LoadTexture(url, (t) => {
			if (t != null && img != null)
			{
				img.sprite = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
			}
			if (callBack != null) {callBack(t);}
		});
	}
}
