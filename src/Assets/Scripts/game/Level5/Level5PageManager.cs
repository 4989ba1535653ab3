/*
 * Runs level five's page flow: once loading is removed it enters a module, shows the scene lock,
 * and then starts the story controller's dialogue coroutine. The story hands control back through
 * OnStart, which shows the character and the play UI. CheckLevelComplete looks at six step flags;
 * when all are set, it reveals the next button and raises the map unlock to level 6. ShowEnd hides
 * the bars, waits, hides the character and then resumes the story at its next stage.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Level5PageManager : GamePageManager
{
    /// <summary>
    /// Set in Awake; the story controller reaches this page through it.
    /// </summary>
    public static Level5PageManager Instance;
    [Space]
    public Level5PageUIController uiController;
    public Level5PageViewController viewController;
    public Level5PageStoryController storyController;

    public RectTransform nextStory;

    public Image styleBg;
    public Image clothBg;
    public int styleIndex;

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
        ModuleManager.Instance.EnterModule("salon2.0_core_uniform_design",false);
        ShowSceneLock("Level5", () =>
        {
            storyController.StartCoroutine(storyController.ShowAnim());
        });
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
        // All six flags must be true, otherwise nothing changes and false is returned.
        if (STEP_1 && STEP_2 && STEP_3 && STEP_4 && STEP_5 && STEP_6)
        {
            uiController.btnNext.gameObject.SetActive(true);
            // Raised only when the stored level is below 6, so a higher unlock is never lowered.
            if (UnlockManager.instance.GetUnlockMapLevel() < 6)
            {
                BasePageManager.sharedData["UnlockedMap"] = 6;
                UnlockManager.instance.SetMapLevel(6);
            }
            return true;
        }
        return false;

    }

    public IEnumerator ShowEnd()
    {
        uiController.HideAllBar();
        // The two-second pause comes before the character is hidden and the story resumes.
        yield return new WaitForSeconds(2);
        viewController.lisa.gameObject.SetActive(false);

        storyController.StartCoroutine(storyController.ShowAnim());
    }
}
