/*
 * Coordinates the Level 3 spa scene by handing setup, UI start and level unlocks to its UI and
 * view controllers. It also exposes itself through a static Instance set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class Level3SpaPageManager : GamePageManager
{

    public static Level3SpaPageManager Instance;
    [Space()]
    public Level3SpaPageUIController uiController;
    public Level3SpaPageViewController viewController;
    public RectTransform nextStory;

    void Awake()
    {
        Instance = this;
    }

    protected override void Init()
    {
        uiController.Init();
        viewController.Init();
    }

    protected override void OnLoadingRemoved()
    {
		ModuleManager.Instance.EnterModule("salon2.0_core_cleanup", false );

		ShowSceneLock("Level3", () =>
        {
            viewController.ShowLisa();
            uiController.StartCoroutine(uiController.ShowUI());
        });
    }

    protected override void OnUnlockContents()
    {
    }

    protected override void OnUnlockLevels()
    {
        uiController.UnlockLevels();
    }

    /// <summary>
    /// Once STEP_1 through STEP_6 are all true, it swaps the crying face for the normal one, shows
    /// the next button, hides the first bar and raises the unlocked map to at least 4, returning
    /// true.
    /// </summary>
    public bool CheckLevelComplete(bool showChangeAnim = true)
    {
        if (STEP_1 && STEP_2 && STEP_3 && STEP_4 && STEP_5 && STEP_6)
        {
            viewController.cryFace.gameObject.SetActive(false);
            viewController.face.gameObject.SetActive(true);

            uiController.btnNext.gameObject.SetActive(true);
            uiController.HideFirstBar();
            if (UnlockManager.instance.GetUnlockMapLevel() < 4)
            {
                sharedData["UnlockedMap"] = 4;
                UnlockManager.instance.SetMapLevel(4);
            }
            return true;
        }
        return false;
    }
}
