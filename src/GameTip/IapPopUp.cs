/*
 * Store popup built on BasePopUp. It sells the full version, all content, all levels and ad
 * removal, or in Full_Level mode offers a store link and a video unlock. OnStart picks sprites by
 * shopType, subscribes to PluginManager purchase events and greys out owned items through
 * InitBtns. Purchase and restore results arrive as events and go to the Unlock methods, which save
 * the unlock and broadcast Messenger events; the full version, content and level unlocks also
 * close the popup outside All mode. SetVideoUnlockCallback stores the id and action used by the
 * video and interstitial paths, and OnDestroy drops the PluginManager subscriptions.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class IapPopUp : BasePopUp {
	public static IapPopUp Instance;

	/// <summary>
	/// All is the full store and Full_Level uses the mini layout. Full_Decora skips the layout and
	/// shows an interstitial reward ad instead (see OnStart).
	/// </summary>
	public enum IapShopType
	{
		All = 0,
		Full_Level = 1,
		Full_Decora = 2,
	}

	public IapShopType shopType = IapShopType.All;

	public Button btnFullVersion;
	public Button btnAllLevel;
	public Button btnDecoration;
	public Button btnNoAds;
	public Button btnRestore;
	public Button btnVideo;
	public Button btnStore;
	public Button btnClose;

	public Image bg;

	public Image store499;
	public Image discount;
	public Image star;
	public Image title;

	/// <summary>
	/// Set only by SetVideoUnlockCallback; while it is null or empty, OnClickVideo does nothing.
	/// </summary>
	private string m_videoId;
	/// <summary>
	/// Each path that invokes this action sets it to null right after, so it runs at most once.
	/// </summary>
	private Action callBack;
	
	private string m_Alert = "Unlocking requires an internet connection yet it seems like " +
		"you are not connected to the internet. Please check your settings or try again later.";

	private void Awake()
	{
		Instance = this;
	}

	public override void StartPreLoad()
	{
		// Full_Decora never shows its own art, so no textures are preloaded for it.
		if (shopType == IapShopType.Full_Decora)
		{
			preLoadTextures = null;
		}
		base.StartPreLoad();
	}

	protected override void OnStart() {
		base.OnStart();
		if (shopType == IapShopType.Full_Decora)
		{
			// The container stays at zero scale and the popup is destroyed at once. The stored
			// callback runs only if the interstitial reports true.
			container.localScale = Vector3.zero;
			PluginManager.Instance.ShowInterstitialRewardAd((flag) => {
				if(flag)
				{
					if(callBack != null) callBack();
					callBack = null;
				}
			});
			Destroy(gameObject);
		}
		else
		{
			// Purchase listeners are attached only in this branch; RemoveIapListener in OnDestroy
			// detaches them.
			AddIapListener();
			// The optional images are null-checked, while the button images are expected to be
			// present.
			if (store499) store499.sprite = loadedSprite["comm/store/Store499.png"];
			if (discount) discount.sprite = loadedSprite["comm/store/StoreDiscount.png"];
			if (star) star.sprite = loadedSprite["comm/store/StoreStar.png"];
			btnFullVersion.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnFullversion.png"];
			btnClose.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnClose.png"];
			if (shopType == IapShopType.All)
			{
				if (bg) bg.sprite = loadedSprite["comm/store/StoreBg.png"];
				if (title) title.sprite = loadedSprite["comm/store/StoreTitle.png"];
				btnAllLevel.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnLevels.png"];
				btnDecoration.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnDecoration.png"];
				btnNoAds.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnNoads.png"];
				btnRestore.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnRestore.png"];
			}
			else
			{
				if (bg) bg.sprite = loadedSprite["comm/store/MiniBg.png"];
				if (title) title.sprite = loadedSprite["comm/store/MiniTitle.png"];
				btnStore.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnStore.png"];
				btnVideo.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnVideo.png"];
				if (shopType == IapShopType.Full_Decora)
				{
					btnDecoration.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnDecoration.png"];
				}
				else
				{
					btnAllLevel.GetComponent<Image>().sprite = loadedSprite["comm/store/BtnLevels.png"];
				}
			}
			InitBtns();
		}
	}

	/// <summary>
	/// Greys out and disables each button whose item is already owned, with the full version
	/// counting as owning every item. In the mini layouts it hides the other product's button
	/// instead. It runs again after every unlock to refresh the buttons.
	/// </summary>
	void InitBtns()
	{
		bool unlockFull = UnlockManager.instance.GetUnlockFullVersion();
		if (unlockFull)
		{
			btnFullVersion.enabled = false;
			btnFullVersion.GetComponent<Image>().color = Color.gray;
			// Stops tweens on the button's transform so it stops animating once bought.
			DOTween.Kill(btnFullVersion.transform);
			store499.color = Color.gray;
			discount.color = Color.gray;
		}
		if (shopType == IapShopType.All)
		{
			if (unlockFull || UnlockManager.instance.GetUnlockAllLevel())
			{
				btnAllLevel.enabled = false;
				btnAllLevel.GetComponent<Image>().color = Color.gray;
			}
			if (unlockFull || UnlockManager.instance.GetUnlockAllContent())
			{
				btnDecoration.enabled = false;
				btnDecoration.GetComponent<Image>().color = Color.gray;
			}
			if (unlockFull || PluginManager.Instance.IsAdRemovedByIAP)
			{
				btnNoAds.enabled = false;
				btnNoAds.GetComponent<Image>().color = Color.gray;
			}
		}
		else if (shopType == IapShopType.Full_Decora)
		{
			btnAllLevel.gameObject.SetActive(false);
		}
		else if (shopType == IapShopType.Full_Level)
		{
			btnDecoration.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// In the editor the purchase is skipped and the unlock is applied directly. On a device it
	/// alerts if the item is owned or the device is offline; otherwise it starts a managed purchase
	/// whose result comes back through OnPurchaseSuccess.
	/// </summary>
	public void OnClickGetFullVersion()
	{
		if (enabled)
		{
			if (Application.isEditor)
			{
				UnlockedFullVersion();
				return;
			}
			if (UnlockManager.instance.GetUnlockFullVersion())
			{
				PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
			}
			else if (PluginManager.netAvailable)
			{
				PluginManager.Instance.PurchaseById(UnlockManager.full_version, SkuType.Managed);
			}
			else
			{
				PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
			}
		}
	}

	/// <summary>
	/// Follows the same order as OnClickGetFullVersion, with an extra check for owning this item
	/// alone.
	/// </summary>
	public void OnClickGetAllContent()
	{
		if (enabled)
		{
			if (Application.isEditor)
			{
				UnlockAllContent();
				return;
			}
			if (UnlockManager.instance.GetUnlockFullVersion())
			{
				PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
			}
			else if (UnlockManager.instance.GetUnlockAllContent())
			{
				PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased this item.");
			}
			else if (PluginManager.netAvailable)
			{
				PluginManager.Instance.PurchaseById(UnlockManager.all_content, SkuType.Managed);
			}
			else
			{
				PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
			}
		}
	}

	public void OnClickGetAllLevel()
	{
		if (enabled)
		{
			if (Application.isEditor)
			{
				UnlockAllLevel();
				return;
			}
			if (UnlockManager.instance.GetUnlockFullVersion())
			{
				PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
			}
			else if (UnlockManager.instance.GetUnlockAllLevel())
			{
				PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased this item.");
			}
			else if (PluginManager.netAvailable)
			{
				PluginManager.Instance.PurchaseById(UnlockManager.all_level, SkuType.Managed);
			}
			else
			{
				PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
			}
		}
	}

	public void OnClickGetNoAds()
	{
		if (enabled)
		{
			if (Application.isEditor)
			{
				UnlockNoAds();
				return;
			}
			if (UnlockManager.instance.GetUnlockFullVersion())
			{
				PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
			}
			else if (PluginManager.Instance.IsAdRemovedByIAP)
			{
				PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased this item.");
			}
			else if (PluginManager.netAvailable)
			{
				PluginManager.Instance.PurchaseById(UnlockManager.no_ads, SkuType.Managed);
			}
			else
			{
				PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
			}
		}
	}

	/// <summary>
	/// Restore has no editor shortcut; restored ids arrive in OnRestoreQuerySuccess.
	/// </summary>
	public void OnClickRestore()
	{
		if (enabled)
		{
			if (UnlockManager.instance.GetUnlockFullVersion())
			{
				PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
			}
			else if (PluginManager.netAvailable)
			{
				PluginManager.Instance.RestoreAllPurchases();
			}
			else
			{
				PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
			}
		}
	}

	/// <summary>
	/// Must be called before OnClickVideo, because without an id the video button does nothing.
	/// </summary>
	public void SetVideoUnlockCallback(string id, Action callBack)
	{
		this.callBack = callBack;
		m_videoId = id;
	}

	public void OnClickVideo()
	{
		if (enabled && !string.IsNullOrEmpty(m_videoId))
		{
			if (Application.isEditor)
			{
				OnUnlocked();
				return;
			}
			if (PluginManager.netAvailable)
			{
				// Reward listeners are attached only when this call returns true, so a failed show
				// leaves nothing subscribed.
				if (PluginManager.Instance.ShowRewardAdOrShowCrossIfRewardNotReady(null))
				{
					PluginManager.Instance.OnAdsRewardHandler += OnAdsRewardHandler;
					PluginManager.Instance.OnAdsRemoveHandler += OnAdsRemovedHandler;
				}
			}
			else
			{
				PluginManager.Instance.internalSDk.popAlertDialog(m_Alert);
			}
		}
	}

	/// <summary>
	/// Unsubscribes first, so a later ad event cannot reach this popup again.
	/// </summary>
	void OnAdsRewardHandler(string itemName, int amount, bool isSkipped)
	{
		RemoveAllVideoListeners();
		OnUnlocked();
		if(!isSkipped)
		{
			OnUnlocked();
		}
	}

	/// <summary>
	/// A removed rewarded ad only detaches the listeners. A removed interstitial also runs the
	/// stored callback and destroys the popup.
	/// </summary>
	void OnAdsRemovedHandler (AdType adType)
	{
		if (adType == AdType.AdTypeRewardedAds)
		{
			RemoveAllVideoListeners();
		}
		else if (adType == AdType.AdTypeInterstitialAds)
		{
			RemoveAllVideoListeners();
			if (callBack != null) { callBack(); callBack = null; }
			Destroy(gameObject);
		}
	}

	void RemoveAllVideoListeners()
	{
		PluginManager.Instance.OnAdsRewardHandler -= OnAdsRewardHandler;
		PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemovedHandler;
	}

	/// <summary>
	/// Queues destruction and the callback on the close event, then closes, so both run when
	/// BasePopUp fires that event.
	/// </summary>
	void OnUnlocked()
	{
		onCloseEvent.AddListener(() =>
		{
			Destroy(gameObject);
			if (callBack != null) {callBack(); callBack = null;}
			callBack = null;
		});
		Close();
	}

	/// <summary>
	/// Replaces this popup with a new one loaded from the IapPopUp resource after this one closes;
	/// the new popup's shopType comes from that prefab.
	/// </summary>
	public void OnClickStore()
	{
		if (enabled)
		{
			onCloseEvent.AddListener(() => 
			{
				Destroy(gameObject);
				Show<IapPopUp>("IapPopUp");
			});
			Close();
		}
	}

	void AddIapListener()
	{
		PluginManager.Instance.OnPurchaseSuccessEvent += OnPurchaseSuccess;
		PluginManager.Instance.OnRestoreQuerySuccessEvent += OnRestoreQuerySuccess;
		PluginManager.Instance.OnStartIapEvent += OnProductRequestBegin;
		PluginManager.Instance.OnEndIapEvent += OnProductRequestEnd;
	}

	void RemoveIapListener()
	{
		PluginManager.Instance.OnPurchaseSuccessEvent -= OnPurchaseSuccess;
		PluginManager.Instance.OnRestoreQuerySuccessEvent  -= OnRestoreQuerySuccess;
		PluginManager.Instance.OnStartIapEvent -= OnProductRequestBegin;
		PluginManager.Instance.OnEndIapEvent -= OnProductRequestEnd;
	}

	void OnPurchaseSuccess(string iapId)
	{
		if (iapId.Equals(UnlockManager.full_version))
		{
			UnlockedFullVersion();
		}
		else if (iapId.Equals(UnlockManager.all_content))
		{
			UnlockAllContent();
		}
		else if (iapId.Equals(UnlockManager.all_level))
		{
			UnlockAllLevel();
		}
		else if (iapId.Equals(UnlockManager.no_ads))
		{
			UnlockNoAds();
		}
	}

	void OnPurchaseFailed(string iapId)
	{
	}

	void OnPurchaseCancelled(string iapId)
	{
	}

	void OnRestoreFailed(string iapId)
	{
	}

	/// <summary>
	/// Each restored id is applied in turn. The full version ends the loop because it covers the
	/// other items.
	/// </summary>
	void OnRestoreQuerySuccess(string[] iapIds)
	{
		if (iapIds != null && iapIds.Length > 0)
		{
			for (int i = 0; i < iapIds.Length; i++) 
			{
				string id = iapIds [i];
				if (id.Equals (UnlockManager.full_version)) 
				{
					UnlockedFullVersion ();
					break;
				} 
				else if (id.Equals (UnlockManager.all_content)) 
				{
					UnlockAllContent ();
				} 
				else if (id.Equals (UnlockManager.all_level)) 
				{
					UnlockAllLevel ();
				} 
				else if (id.Equals (UnlockManager.no_ads)) 
				{
					UnlockNoAds ();
				}
			}
		}
	}

	void OnProductRequestBegin()
	{
		// Blocks input while a store request is in progress; OnProductRequestEnd removes the
		// layer.
		BlockLayer.Show("BlockLayer");
	}

	void OnProductRequestEnd()
	{
		BlockLayer.Remove(.5f);
	}

	void OnProductsNotReady()
	{
	}

	/// <summary>
	/// Saves and broadcasts only on the first unlock, so repeated success or restore events don't
	/// dispatch again. The full version also marks ads as removed and fires both the content and
	/// level events.
	/// </summary>
	void UnlockedFullVersion()
	{
		if (!UnlockManager.instance.GetUnlockFullVersion())
		{
			UnlockManager.instance.SaveUnlockFullVersion();
			PluginManager.Instance.IsAdRemovedByIAP = true;
			Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_CONTENT);
			Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_LEVEL);
		}
		InitBtns();
		// Mini layouts close after an unlock, while the full store stays open with refreshed
		// buttons.
		if (shopType != IapShopType.All)
		{
			Close();
		}
	}

	void UnlockAllContent()
	{
		if (!UnlockManager.instance.GetUnlockAllContent())
		{
			UnlockManager.instance.SaveUnlockAllContent();
			Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_CONTENT);
		}
		InitBtns();
		if (shopType != IapShopType.All)
		{
			Close();
		}
	}

	void UnlockAllLevel()
	{
		if (!UnlockManager.instance.GetUnlockAllLevel())
		{
			UnlockManager.instance.SaveUnlockAllLevel();
			Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_LEVEL);
		}
		InitBtns();
		if (shopType != IapShopType.All)
		{
			Close();
		}
	}

	/// <summary>
	/// Ad removal is recorded only through the IsAdRemovedByIAP setter, and the popup stays open in
	/// every mode.
	/// </summary>
	void UnlockNoAds()
	{
		PluginManager.Instance.IsAdRemovedByIAP = true;
		InitBtns();
	}

	/// <summary>
	/// Both unsubscribe sets run even if nothing was subscribed, since removing an absent handler
	/// from a C# event has no effect.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy();
		RemoveIapListener();
		RemoveAllVideoListeners();
	}
}
