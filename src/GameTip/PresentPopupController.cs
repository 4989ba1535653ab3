/*
 * Runs a pick-one-of-three reward popup. OnStart puts the closed box sprites on the boxes and
 * OnShow starts the Animator. The box buttons only become clickable once OnAnimComplete runs. A
 * click locks all three boxes and opens the chosen one. It then draws a random entry from datas,
 * loads its image into reward, saves its id and plays the reward animation. When that ends, it
 * invokes OnComplete and, if autoMap is set, loads MapPage.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class PresentPopupController : BasePopUp
{
	[Space]
	public Image bg;
	public Image title;
	public Image box1;
	public Image box2;
	public Image box3;
	public Image reward;
	public ParticleSystem paticle;

	[Header("数据")]
	public TextAsset csv;
	public Data[] datas;

	public Action OnComplete;
	public bool autoMap = true;

	protected override void OnStart()
	{
		base.OnStart();
		bg.sprite = loadedSprite["comm/box/bg.png"];
		title.sprite = loadedSprite["comm/box/choose.png"];
		box1.sprite = loadedSprite["comm/box/box1_2.png"];
		box2.sprite = loadedSprite["comm/box/box2_2.png"];
		box3.sprite = loadedSprite["comm/box/box3_2.png"];
	}

	protected override void OnShow()
	{
		base.OnShow();
		GetComponent<Animator>().enabled = true;
	}

	public void OnAnimComplete()
	{
		box1.GetComponent<Button>().interactable = true;
		box2.GetComponent<Button>().interactable = true;
		box3.GetComponent<Button>().interactable = true;
	}

	public void OnClickBox(Image img)
	{
		AudioManager.Instance.PlaySoundEffect("UI/button_common");
		box1.GetComponent<Button>().interactable = false;
		box2.GetComponent<Button>().interactable = false;
		box3.GetComponent<Button>().interactable = false;
		// The open sprite key comes from the clicked object's name, so an object named "box2"
		// needs "comm/box/box2_1.png" in loadedSprite.
		img.sprite = loadedSprite["comm/box/" + img.name + "_1.png"];
		img.SetNativeSize();
		reward.rectTransform.anchoredPosition = img.rectTransform.anchoredPosition;
		// The integer Random.Range excludes its upper bound, so the index runs from 0 to Length-1.
		// An empty datas array throws here.
		Data data = datas[UnityEngine.Random.Range(0, datas.Length)];
		string path = "rewards/" + data.img + ".png";
		StartCoroutine(LoadSpriteAndReplace(path, reward, (obj) => {
			reward.SetNativeSize();
			StartCoroutine(ShowRewardAnim());
		}));
		// The unlock is saved right away, before the reward image has loaded or the animation has
		// played.
		UnlockManager.instance.SaveById(data.id);
	}

	IEnumerator ShowRewardAnim()
	{	
		AudioManager.Instance.PlaySoundEffect("UI/magic");
		reward.color = Color.white;
		reward.transform.localScale = Vector3.zero;
		reward.transform.DOScale(1, 1);
		reward.rectTransform.DOAnchorPos(new Vector2(0, 70), 1).SetEase(Ease.OutSine);
		// The reward rises to y=70 over 1s. At 1.2s it starts dropping to y=-80, and the coroutine
		// resumes only when that drop finishes, at about 2.2s.
		yield return reward.rectTransform.DOAnchorPos(new Vector2(0, -80), 1).SetEase(Ease.InSine).SetDelay(1.2f).WaitForCompletion();
		box1.DOFade(0, .3f);
		box2.DOFade(0, .3f);
		box3.DOFade(0, .3f);
		paticle.transform.position = reward.transform.position;
		paticle.Play();
		// Loops forever, pulsing the scale between 1 and 1.5 until the page changes.
		reward.transform.DOScale(1.5f, .75f).SetLoops(-1,LoopType.Yoyo);
		yield return new WaitForSeconds(3);
		if (OnComplete != null) {OnComplete();}
		if (autoMap) {Loading.Create("MapPage");}
	}

	[Serializable]
	public class Data
	{
		public string lv;
		public string id;
		public string img;
	}
}
