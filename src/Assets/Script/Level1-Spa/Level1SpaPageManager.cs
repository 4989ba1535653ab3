/*
 * Runs the level-one spa scene. Init prepares the UI and view controllers and fills the scene and
 * popup backgrounds from the shared sprite cache. When loading is removed, the story intro starts.
 * When the intro ends, it calls OnStart to show Lisa and the UI. The bag and cake popups set steps
 * on this shared instance and then call CheckLevelComplete.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Level1SpaPageManager : GamePageManager
{
	/// <summary>
	/// Assigned in Awake so the bag, cake and story controllers can reach the page without holding
	/// a reference; it points to the most recently awakened page.
	/// </summary>
	public static Level1SpaPageManager Instance;

	[Space]
	public Level1SpaPageUIController uiController;

	public Level1SpaPageViewController viewController;

	public Level1SpaPageStoryController storyController;

	public Level1BagController BagUI;

	public SpriteRenderer bg;

	public Image bagBg;

	public Image cakeBg;

	private void Awake()
	{
		Instance = this;
	}

	protected override void Init()
	{
		uiController.Init();
		viewController.Init();
		bg.sprite = BasePageManager.loadedSprite["bg/lisabg.png"];
		// The bag and cake popups use the same popup background sprite.
		bagBg.sprite = BasePageManager.loadedSprite["bg/popbg1.png"];
		cakeBg.sprite = BasePageManager.loadedSprite["bg/popbg1.png"];
	}

	protected override void OnLoadingRemoved()
	{
		ModuleManager.Instance.EnterModule("salon2.0_core_spa");
		// Started on the story controller so that its StopAllCoroutines, run on each skip tap, can
		// cancel the pending first stage.
		storyController.StartCoroutine(storyController.ShowAnim());
	}

	protected override void OnUnlockContents()
	{
		uiController.UnlockContents();
	}

	protected override void OnUnlockLevels()
	{
		uiController.UnlockLevels();
	}

	public void OnStart()
	{
		viewController.ShowLisa();
		uiController.StartCoroutine(uiController.ShowUI());
	}

	public bool CheckLevelComplete(bool showChangeAnim = true)
	{
		// All six step flags must be set, in any order. The popups call this after setting step 5
		// or 6, so whichever call first finds all six set shows the next button.
		if (STEP_1 && STEP_2 && STEP_3 && STEP_4 && STEP_5 && STEP_6)
		{
			uiController.btnNext.gameObject.SetActive(true);
			// This only raises the map level. A player already at map 2 or beyond keeps that
			// level; for example, 3 stays 3.
			if (UnlockManager.instance.GetUnlockMapLevel() < 2)
			{
				BasePageManager.sharedData["UnlockedMap"] = 2;
				UnlockManager.instance.SetMapLevel(2);
			}
			return true;
		}
		return false;
	}

	public IEnumerator ShowLevelComplete()
	{
		// Input stays blocked through the half-second wait, the sound and particles, and the
		// two-second wait, until Remove at the end.
		BlockLayer.Show("BlockLayer2");
		yield return new WaitForSeconds(0.5f);
		AudioManager.Instance.PlaySoundEffect("UI/MagicWand");
		levelfinishParticle.Play();
		UnlockManager.instance.SaveLvCompleteCount();
		yield return new WaitForSeconds(2f);
		BlockLayer.Remove();
	}
}
