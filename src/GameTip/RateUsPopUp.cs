/*
 * Shows a rate-us popup with two panels. OnStart assigns all of its sprites. OnPopUpSecond swaps
 * the first panel for the second. Rating records the choice, calls the SDK's rate action and
 * closes. Every close also resets the level-complete count.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RateUsPopUp : BasePopUp
{
	public Image bg1;
	public Image bg2;
	public Image btnRateus1;
	public Image btnRateus2;
	public Image btnWhy;
	public Image btnNotNow;
	public Image text1;
	public Image text2;
	public RectTransform contain1;
	public RectTransform contain2;

	protected override void OnStart()
	{
		base.OnStart();
		bg1.sprite = loadedSprite["comm/rate/RateBg.png"];
		bg2.sprite = loadedSprite["comm/rate/RateBg.png"];
		btnRateus1.sprite = loadedSprite["comm/rate/BtnRate.png"];
		btnRateus2.sprite = loadedSprite["comm/rate/BtnRate.png"];
		btnNotNow.sprite = loadedSprite["comm/rate/BtnNotNow.png"];
		btnWhy.sprite = loadedSprite["comm/rate/BtnWhy.png"];
		text1.sprite = loadedSprite["comm/rate/RateText1.png"];
		text2.sprite = loadedSprite["comm/rate/RateText2.png"];
	}

	public void OnClickRateUs()
	{
		// Clicks are ignored while this component is disabled.
		if (enabled)
		{
			UnlockManager.instance.SaveRateused();
			PluginManager.Instance.internalSDk.rateUs();
			Close();
		}
	}

	public void OnPopUpSecond()
	{
		// Each tween waits 0.2s and then scales for 0.7s. Because the second panel grows only
		// after the first has shrunk, the swap takes about 1.8s.
		contain1.DOScale(Vector3.zero, .7f).SetEase(Ease.OutQuart).SetDelay(.2f).OnComplete(() => {
			contain2.DOScale(Vector3.one, .7f).SetEase(Ease.OutQuart).SetDelay(.2f);
		});
	}

	public override void Close()
	{
		base.Close();
		// This runs on every close, including the close from OnClickRateUs.
		UnlockManager.instance.ResetLvCompleteCount();
	}
}
