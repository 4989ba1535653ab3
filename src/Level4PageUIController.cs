/*
 * Drives the level's tool bar UI. ShowUI slides in the first bar and its buttons. The bar methods
 * swap the three bars by sliding one out along X and, once that finishes, sliding the next in.
 * Drag handlers play paper and lid tweens on tools. While a tool process runs, Update copies that
 * tool's completion value into the progress scrollbar every frame. OnClickNext hides the bars,
 * starts the lip animation, and after the finishing voice clips saves level 5 and loads the
 * loading scene with the map page as its destination.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 第四关ui交互
/// </summary>
public class Level4PageUIController : MonoBehaviour
{
    public RectTransform btnMap;
    public RectTransform btnNext;
    public RectTransform btnMoregame;
    public RectTransform btnPhoto;
    public RectTransform firstBar;
    public RectTransform secondBar;
    public RectTransform thirdBar;
    public RectTransform content;
    public RectTransform handTip;
    public Scrollbar process;

    /// <summary>
    /// Holds the looping hand-hint tween. It is killed before any new hint starts, so only one
    /// sequence ever moves handTip.
    /// </summary>
    Sequence m_HandTipQue;
    /// <summary>
    /// While this is true, Update reads progress from the source chosen by m_toolIndex: 1 reads
    /// tool1, 2 reads the view's foamTool, and 7 reads the view's diyCompleteRate. Any other index
    /// leaves the bar unchanged.
    /// </summary>
    bool m_isProcess;
    int m_toolIndex;
    public FoamTool tool1;

    void Awake()
    {
        // The first bar stays hidden until ShowUI reveals it after the story ends.
        firstBar.gameObject.SetActive(false);
    }

    public void Init()
    {

    }

    public void UnlockContents()
    {
        // Passing true to GetComponentsInChildren also reaches inactive icons. Only Full_Decora
        // icons on the third bar are unlocked here.
        foreach (var tool in thirdBar.GetComponentsInChildren<ToolIconButton>(true))
        {
            if (tool.iapShopType == IapPopUp.IapShopType.Full_Decora)
            {
                tool.Unlock(true);
            }
        }
    }

    public void UnlockLevels()
    {
        // Full_Level tools are unlocked on the first and second bars; the third bar is not
        // searched.
        foreach (var tool in firstBar.GetComponentsInChildren<BaseTool>(true))
        {
            if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
            {
                tool.Unlock();
            }
        }

        foreach (var tool in secondBar.GetComponentsInChildren<BaseTool>(true))
        {
            if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
            {
                tool.Unlock();
            }
        }
    }

    public void HideHandTip()
    {
        m_HandTipQue.Kill();

        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
    {
        // The hint is forced to opaque white and drawn above its siblings, then loops forever:
        // fade in 0.2 s, move to endPos over during, fade out 0.2 s, pause 0.2 s. It stops only
        // when HideHandTip or the next ShowHandTip kills it.
        m_HandTipQue.Kill();

        handTip.gameObject.SetActive(true);
        handTip.GetComponentInChildren<Image>().color = Color.white;
        handTip.position = startPos;
        handTip.transform.SetAsLastSibling();

        m_HandTipQue = DOTween.Sequence();
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        m_HandTipQue.SetLoops(-1);

        m_HandTipQue.Play();
    }

    public IEnumerator ShowUI()
    {
        // Input is blocked while the bar animates. Buttons from index 1 to 7 are first shifted 200
        // left (index 0 is skipped). The bar then slides to x 85, and each button slides back 200
        // at 0.1 s intervals with a click sound.
        BlockLayer.Show("BlockLayer2");
        firstBar.gameObject.SetActive(true);
        for (int i = 1; i < firstBar.childCount && i < 8; i++)
        {
            RectTransform child = firstBar.GetChild(i) as RectTransform;
            Vector2 pos = child.anchoredPosition;
            pos.x -= 200;
            child.anchoredPosition = pos;
        }
        //按钮动画
        yield return new WaitForSeconds(0.4f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        yield return firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
        yield return new WaitForSeconds(0.05f);
        for (int i = 1; i < firstBar.childCount && i < 8; i++)
        {
            RectTransform child = firstBar.GetChild(i) as RectTransform;
            child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.25f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.1f);
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
        }
        // Input is released before the top buttons drop in. Their tweens are not awaited and start
        // with staggered 0.1 s and 0.2 s delays.
        BlockLayer.Remove();
        yield return new WaitForSeconds(0.25f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        btnMap.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        btnMoregame.DOAnchorPosY(-160, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        btnPhoto.DOAnchorPosY(-160, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.5f);
    }

    public void HideFirstBar()
    {
        // Stops any slide still running, such as the one from ShowUI, so the exit starts from the
        // current position. The bar is deactivated only after it reaches x -90.
        firstBar.DOKill(false);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            firstBar.gameObject.SetActive(false);
        });
    }

    public void HideBtns()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        btnMoregame.DOScale(Vector3.zero, 0.2f);
        btnMap.DOScale(Vector3.zero, 0.2f);
        btnPhoto.DOScale(Vector3.zero, 0.2f);
    }

    public void ShowSecondBar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            secondBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.InBack);
        });
    }

    public void ShowThirdBar()
    {
        // Resets the content to y 0 as the second bar slides out to -90 and the third slides in to
        // 85 after it.
        content.DOAnchorPosY(0, 0.1f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        secondBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
         {
             thirdBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.InBack);
         });
    }

    public void HideThirdBar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // Reverses ShowThirdBar: the third bar leaves to -150, then the second bar returns to x
        // 85.
        thirdBar.DOAnchorPosX(-150, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            secondBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.InBack);
        });
    }

    public void HideAllBar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        firstBar.DOAnchorPosX(-150, 0.4f).SetEase(Ease.InBack);
        secondBar.DOAnchorPosX(-150, 0.4f).SetEase(Ease.InBack);
        thirdBar.DOAnchorPosX(-150, 0.4f).SetEase(Ease.InBack);
    }

    public void ShowChecklistPopup(Transform btn)
    {
        BasePopUp.Show<CheckListPopup>("SpaCheckListPopup", btn);
    }

    public void Tool1ShowAnim(UGUIDrag drager)
    {
        // Removing the handler before adding it keeps exactly one Tool1Back subscription, even if
        // a drag starts again before the return tween ends.
        drager.OnTweenOverAction -= Tool1Back;
        drager.OnTweenOverAction += Tool1Back;
        RectTransform paper = drager.transform.Find("Paper") as RectTransform;
        paper.DOKill(false);
        paper.anchoredPosition = new Vector2(paper.anchoredPosition.x, 0);
        // The paper rises from y 0 to 50. When it arrives, the drag target becomes visible and the
        // paper transparent. Tool1Back undoes this and unsubscribes itself.
        paper.DOAnchorPosY(50, 0.3f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            drager.dragTarget.GetComponent<Image>().color = Color.white;
            paper.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        });
    }

    void Tool1Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= Tool1Back;
        drager.dragTarget.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        RectTransform paper = drager.transform.Find("Paper") as RectTransform;
        paper.GetComponent<Image>().color = Color.white;
        paper.DOKill(false);
        paper.anchoredPosition = new Vector2(paper.anchoredPosition.x, 50);
        paper.DOAnchorPosY(0, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
        {
            paper.GetComponent<Image>().color = Color.white;
        });
    }

    public void Tool2ShowAnim(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= Tool2Back;
        drager.OnTweenOverAction += Tool2Back;
        RectTransform gai = drager.transform.Find("Gai") as RectTransform;
        gai.DOKill(false);
        // The Gai lid is snapped to y 17 and drops to -21 while dragging. Tool2Back lifts it back
        // but stays subscribed, so the remove-then-add keeps a single handler.
        gai.anchoredPosition = new Vector2(gai.anchoredPosition.x, 17);
        gai.DOAnchorPosY(-21, 0.3f).SetEase(Ease.InBack);
    }

    void Tool2Back(UGUIDrag drager)
    {
        RectTransform gai = drager.transform.Find("Gai") as RectTransform;
        gai.DOKill(false);
        gai.anchoredPosition = new Vector2(gai.anchoredPosition.x, -21);
        gai.DOAnchorPosY(17, 0.3f).SetEase(Ease.OutBack);
    }

    public void OnClickNext()
    {
        // Hides every bar and btnNext before the finish sequence runs.
        HideAllBar();
        btnNext.gameObject.SetActive(false);
        Level4PageManager.Instance.viewController.StartLipAni();
        StartCoroutine(GoNext());
    }

    public IEnumerator GoNext()
    {
        AudioManager.Instance.PlaySoundEffect("UI/MagicWand");
        Level4PageManager.Instance.levelfinishParticle.Play();
        AudioManager.Instance.PlayMusic("Level4/lisa3");
        // Waits 2.2 s for the first voice clip and 4 s for the second. It then stores level 5 as
        // the current level, sets MapPage as the loading page's destination, and loads the loading
        // scene.
        yield return new WaitForSeconds(2.2f);
        AudioManager.Instance.PlayMusic("Level4/lisa4");
        yield return new WaitForSeconds(4f);
        var nextLv = 5;
        UnlockManager.currentLv = nextLv;
        UnlockManager.instance.SaveCurrentlv();
        UnlockManager.loadingScenes = "MapPage";
        SceneManager.LoadScene("LoadingPage");
    }

    public void ToolProcessStart(int toolIndex)
    {
        m_isProcess = true;
        m_toolIndex = toolIndex;
        // The progress bar stays visible until ToolProcessEnd. Update fills it meanwhile from the
        // source picked by toolIndex.
        process.gameObject.SetActive(true);
    }

    public void ToolProcessEnd()
    {
        m_isProcess = false;
        process.gameObject.SetActive(false);
    }

    void Update()
    {
        if (m_isProcess)
        {
            if (m_toolIndex == 1)
            {
                process.size = tool1.completePecent;
            }
            else if (m_toolIndex == 2)
            {
                process.size = Level4PageManager.Instance.viewController.foamTool.completePecent;
            }
            else if (m_toolIndex == 7)
            {
                process.size = Level4PageManager.Instance.viewController.diyCompleteRate;
            }
        }
    }
}
