/*
 * Runs the home screen. Init swaps preloaded background and character textures onto the scene and
 * hides the play button. Once the loading screen is removed, ShowAnim drops the logo in, plays
 * music and scales the play button in before making it clickable. Pressing play first tries to
 * show an ad. If an ad is shown, the move to the story page waits for OnAdsRemoveHandler;
 * otherwise GoStoryPage runs at once. OnDisable puts the materials' original textures back so the
 * ones assigned in Init do not stay on them.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HomePageManager : GamePageManager
{
	public static string currentSceneName = string.Empty;

	public static bool bGoMapFromHomePage = true;

	[Space]
	public Material girlMat1;

	[Space]
	public Material girlMat2;

	public Animator logoAnimator;

	public Image btnPlay;

	public SpriteRenderer bg;

	public RectTransform btnStore;

	public RectTransform btnRateus;

	public string privacyUrl;

	private Texture m_logoTex;

	private Texture m_cacheStartpageTex;

	private Texture m_girlTex1;

	private Texture m_girlTex2;

	protected override void Init()
	{
		// The materials' own textures are saved before being overwritten so OnDisable can restore
		// them.
		m_girlTex1 = girlMat1.mainTexture;
		m_girlTex2 = girlMat2.mainTexture;
		// Sprites and textures come from caches keyed by asset path.
		bg.sprite = BasePageManager.loadedSprite["bg/homebg.png"];
		girlMat1.mainTexture = BasePageManager.loadedTexture2D["animation/home/skeleton.png"];
		girlMat2.mainTexture = BasePageManager.loadedTexture2D["animation/home/skeleton2.png"];
		// The button starts at zero scale and disabled; ShowAnim scales it to one and only then
		// re-enables it.
		btnPlay.transform.localScale = Vector3.zero;
		btnPlay.GetComponent<Button>().enabled = false;
		// Width over height: a 1080x1920 portrait screen gives 0.5625, so the buttons move to 180;
		// a 3:4 screen gives 0.75 and 160.
		float aspectRatio = (float)Screen.width / Screen.height;
		if (aspectRatio > 0.7f)
		{
			btnStore.DOAnchorPosY(160f, 0.1f);
			btnRateus.DOAnchorPosY(160f, 0.1f);
		}
		else
		{
			btnStore.DOAnchorPosY(180f, 0.1f);
			btnRateus.DOAnchorPosY(180f, 0.1f);
		}
	}

	protected override void OnLoadingRemoved()
	{
		ModuleManager.Instance.EnterModule("salon2.0_cover");
		AudioManager.Instance.bgMusicVolume = 0.5f;
		StartCoroutine(ShowAnim());
	}

	private IEnumerator ShowAnim()
	{
		yield return new WaitForSeconds(1f);
		AudioManager.Instance.PlayMusic("Home/breakup", 1f);
		logoAnimator.transform.DOLocalMoveY(-467f, 1f).OnComplete(delegate
		{
			logoAnimator.Play("animation");
		});
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(1.75f);
		// Waiting for the tween to finish keeps the button unclickable while it is still growing.
		yield return btnPlay.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
		btnPlay.GetComponent<Button>().enabled = true;
		yield return new WaitForSeconds(1.5f);
		AudioManager.Instance.PlayMusic("Home/freedom", 1f);
	}

	public void OnClickPlay()
	{
		AudioManager.Instance.PlaySoundEffect("UI/button_common2");
		btnPlay.GetComponentInChildren<Particle2DUGUI>().Play();
		// When an ad is shown, navigation is deferred until OnAdsRemoveHandler reports the ad
		// closed.
		if (PluginManager.Instance.adsPlugin.ShowAd(2723))
		{
			mCrossAdsEventName = "open_ads_showed";
		}
		else
		{
			StartCoroutine(GoStoryPage());
		}
	}

	public void OnClickReset()
	{
	}

	public void OnClickRateus()
	{
		BasePopUp.Show<RateUsPopUp>("RateUsPopUp");
	}

	public void OnClickPrivacy()
	{
		Application.OpenURL(privacyUrl);
	}

	private void OnDisable()
	{
		// A Unity object tests false when null or destroyed, so restoring is skipped during
		// teardown.
		if (m_girlTex1 && girlMat1)
		{
			girlMat1.mainTexture = m_girlTex1;
		}
		if (m_girlTex2 && girlMat2)
		{
			girlMat2.mainTexture = m_girlTex2;
		}
	}

	private void Update()
	{
		if (Loading.current == null)
		{
			// Escape opens the quit prompt only with no loading screen and no confirm popup
			// already open, so prompts never stack.
			if (Input.GetKeyDown(KeyCode.Escape) && ConfirmPopUpController.instance == null)
			{
				ConfirmPopUpController.CreateAlert().Show(ConfirmPopUpController.PopupType.Quit_Game, delegate(bool result)
				{
					if (result)
					{
						PluginManager.Instance.QuitGame();
					}
				});
			}
		}
	}

	protected override void OnAdsRemoveHandler(AdType at)
	{
		Debug.LogError("Child OnAdsRemoveHandler:Adtype= " + at);
		// Time scale is reset to normal after the ad.
		Time.timeScale = 1f;
		if ((at == AdType.AdTypeInterstitialAds) || (at == AdType.AdTypeCrossPromoAds))
		{
			StartCoroutine(GoStoryPage());
		}
	}

	private IEnumerator GoStoryPage()
	{
		yield return new WaitForEndOfFrame();
		// These statics tell the loading scene where the player came from and which scene to load
		// next.
		currentSceneName = "HomePage";
		UnlockManager.loadingScenes = "StoryPage";
		SceneManager.LoadScene("LoadingPage");
	}
}
