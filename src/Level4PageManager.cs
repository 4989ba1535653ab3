/*
 * Runs the fourth level's flow. After loading ends it enters the makeup module and shows the scene
 * lock, whose callback starts the story coroutine. The story's last step calls OnStart, which
 * shows Lisa and animates the tool bars in. CheckLevelComplete shows the next button once all six
 * step flags are true. The static Instance is how the story and UI controllers call back into this
 * manager.
 */
using UnityEngine;

/// <summary>
/// 第四关开场 代码流程管理
/// </summary>
public class Level4PageManager : GamePageManager
{
    public static Level4PageManager Instance;
    [Space]
    public Level4PageUIController uiController;
    public Level4PageViewController viewController;
    public Level4PageStoryController storyController;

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
        ModuleManager.Instance.EnterModule("salon2.0_core_makeup", false);

        ShowSceneLock("Level4", () =>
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

    //关卡开始
    public void OnStart()
    {
        viewController.ShowLisa();
        uiController.StartCoroutine(uiController.ShowUI());
    }

    public bool CheckLevelComplete(bool showChangeAnim = true)
    {
        if (STEP_1 && STEP_2 && STEP_3 && STEP_4 && STEP_5 && STEP_6)
        {
            uiController.btnNext.gameObject.SetActive(true);

            // The map level is only ever raised, so a saved level above 5 is kept. When it is
            // raised, sharedData records the same 5.
            if (UnlockManager.instance.GetUnlockMapLevel() < 5)
            {
                sharedData["UnlockedMap"] = 5;
                UnlockManager.instance.SetMapLevel(5);
            }
            return true;
        }
        else
        {
            return false;
        }
    }
}
