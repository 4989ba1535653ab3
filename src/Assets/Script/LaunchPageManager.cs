/*
 * Startup scene. It sets the frame rate and touch input and gives UnlockManager the store product
 * ids. The iOS ids are the default, and on Android they are replaced by Google Play or Amazon ids.
 * It then restores the saved audio setting. Moving on happens only through the network-check
 * callback, which starts Next; Start itself just waits 5.1 seconds and ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LaunchPageManager : MonoBehaviour
{
	public GameObject tweenObj;

	[Header("ios iap id")]
	public string ios_full_version = string.Empty;

	public string ios_all_content = string.Empty;

	public string ios_all_level = string.Empty;

	public string ios_no_ads = string.Empty;

	[Header("google play iap id")]
	public string gp_full_version = string.Empty;

	public string gp_all_content = string.Empty;

	public string gp_all_level = string.Empty;

	public string gp_no_ads = string.Empty;

	[Header("amazon iap id")]
	public string amazon_full_version = string.Empty;

	public string amazon_all_content = string.Empty;

	public string amazon_all_level = string.Empty;

	public string amazon_no_ads = string.Empty;

	[Header("Other")]
	[Range(0.1f, 1f)]
	public float bgVolume = 1f;

	private IEnumerator Start()
	{
		// Next starts only when PluginManager invokes this callback.
		PluginManager.Instance.AddNetworkCheckCallBack(delegate
		{
			StartCoroutine(Next());
		});
		Application.targetFrameRate = 60;
		Input.multiTouchEnabled = false;
		UnlockManager.full_version = ios_full_version.Trim();
		UnlockManager.all_content = ios_all_content.Trim();
		UnlockManager.all_level = ios_all_level.Trim();
		UnlockManager.no_ads = ios_no_ads.Trim();
		UnlockManager.instance.Init();
		if (Application.platform == RuntimePlatform.Android)
		{
			// A platformCode of 32 read from the Java side selects the Google Play ids; any other
			// value selects the Amazon ids.
			if (AndroidHelper.getIapManagerAndroidObject().GetStatic<int>("platformCode") == 32)
			{
				UnlockManager.full_version = gp_full_version.Trim();
				UnlockManager.all_content = gp_all_content.Trim();
				UnlockManager.all_level = gp_all_level.Trim();
				UnlockManager.no_ads = gp_no_ads.Trim();
			}
			else
			{
				UnlockManager.full_version = amazon_full_version.Trim();
				UnlockManager.all_content = amazon_all_content.Trim();
				UnlockManager.all_level = amazon_all_level.Trim();
				UnlockManager.no_ads = amazon_no_ads.Trim();
			}
		}
		// The stored int becomes the listener volume: 0 mutes all audio, and the default 1 plays
		// at full volume.
		AudioListener.volume = PlayerPrefs.GetInt("audio", 1);
		AudioManager.Instance.bgMusicVolume = bgVolume;
		if (!UnlockManager.instance.GetUnlockAllContent())
		{
		}
		yield return new WaitForSeconds(5.1f);
	}

	private IEnumerator Next()
	{
		UnlockManager.loadingScenes = "HomePage";
		// HomePage loads ten seconds after the callback fires.
		yield return new WaitForSeconds(10f);
		SceneManager.LoadScene("HomePage");
	}
}
