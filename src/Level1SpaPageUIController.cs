/*
 * Drives the UI of a spa level with DOTween: it slides the tool bars and buttons in and out, loops
 * a hand-drag hint, unlocks purchasable tools, plays small open and close animations on two
 * draggable tools, and shows a progress bar. ShowUI is a coroutine that slides the first bar in,
 * then its children one by one, then drops the top buttons. ShowSecondBar and HideSecondBar swap
 * the two bars by starting one slide only when the other finishes. OnClickNext starts the lip
 * animation on the view controller, then GoNext saves level 2 as current and loads the loading
 * scene. The progress bar updates only between ToolProcessStart and ToolProcessEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using UnityEngine.SceneManagement;

public class Level1SpaPageUIController : MonoBehaviour
{
    public RectTransform btnMap;
    public RectTransform btnNext;
    public RectTransform btnMoregame;
    public RectTransform btnPhoto;
    public RectTransform firstBar;
    public RectTransform secondBar;
    public RectTransform handTip;
 
    public Scrollbar process;

    /// <summary>
    /// The looping hint sequence, kept so each ShowHandTip or HideHandTip call can kill the running
    /// loop before starting another or hiding.
    /// </summary>
    private Sequence m_HandTipQue;
    /// <summary>
    /// Set by ToolProcessStart and cleared by ToolProcessEnd; Update copies foam progress to the
    /// scrollbar only while it is true.
    /// </summary>
    private bool m_isProcess;

    void Awake()
    {
    }

    public void Init()
    {
        
    }

    public void UnlockLevels()
    {
        // Passing true includes inactive children, so hidden tools are unlocked too, but only
        // those whose shop type is Full_Level.
        BaseTool[] tools = firstBar.GetComponentsInChildren<BaseTool>(true);
        foreach (BaseTool tool in tools)
        {
            if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
            {
                tool.Unlock();
            }
        }
    }

    public void UnlockContents()
    {
        ToolIconButton[] tools = secondBar.GetComponentsInChildren<ToolIconButton>(true);
        foreach (ToolIconButton tool in tools)
        {
            if (tool.iapShopType == IapPopUp.IapShopType.Full_Decora)
            {
                tool.Unlock(true);
            }
        }
    }

    public void HideHandTip()
    {
        // Kill(false) stops the loop where it is without completing it, so the hand does not snap
        // to endPos before being hidden.
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
    {
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(true);
        // Alpha is reset to full because a killed loop may have left the image faded out at 0.
        handTip.GetComponentInChildren<Image>().color = Color.white;
        handTip.position = startPos;
        // Moving it to last sibling draws the hand above the other children of its parent.
        handTip.transform.SetAsLastSibling();
        m_HandTipQue = DOTween.Sequence();
        // One cycle is a 0.2 s fade in, the move over `during` seconds, a 0.2 s fade out and a 0.2
        // s pause; with during = 2 a cycle lasts 2.6 s, restarting forever from startPos.
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        m_HandTipQue.SetLoops(-1, LoopType.Restart);
        m_HandTipQue.Play();
    }


    public IEnumerator ShowUI()
    {
        BlockLayer.Show("BlockLayer2");
        firstBar.gameObject.SetActive(true);
        // Child 0 is skipped and at most children 1 to 7 are moved; each is pushed 200 units left
        // so it can later slide back 200 units right into its laid-out place.
        for (int i = 1; i < firstBar.childCount && i < 8; i++)
        {
            RectTransform child = firstBar.GetChild(i) as RectTransform;
            Vector2 pos = child.anchoredPosition;
            pos.x -= 200;
            child.anchoredPosition = pos;
        }
        yield return new WaitForSeconds(0.4f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // Waiting on completion makes the children start only after the bar has reached x = 85.
        yield return firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();

        yield return new WaitForSeconds(0.05f);
        for (int i = 1; i < firstBar.childCount && i < 8; i++)
        {
            RectTransform child = firstBar.GetChild(i) as RectTransform;
            // The target is current x + 200, undoing the earlier shift; with only 0.1 s between
            // starts, the 0.25 s tweens overlap.
            child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.25f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.1f);
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
           
        }
        BlockLayer.Remove(0f);

        yield return new WaitForSeconds(0.25f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // The buttons drop in with staggered delays of 0.1 s and 0.2 s; their starting positions
        // come from the scene.
        btnMap.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        btnMoregame.DOAnchorPosY(-160, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        btnPhoto.DOAnchorPosY(-160, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.5f);
    }

    public void HideFirstBar()
    {
        // Any running tween on the bar, such as the ShowUI slide-in, is killed so it cannot fight
        // the hide tween.
        firstBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // The bar is deactivated once it is off at x = -90, so ShowUI reactivates it before
        // animating.
        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            firstBar.gameObject.SetActive(false);

        });
    }

    public void HideBtns()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // The buttons shrink to zero scale but stay active.
        btnMoregame.DOScale(Vector3.zero, 0.2f);
        btnMap.DOScale(Vector3.zero, 0.2f);
        btnPhoto.DOScale(Vector3.zero, 0.2f);
    }

    public void ShowSecondBar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        // Unlike HideFirstBar, this leaves firstBar active, so HideSecondBar can slide it back to
        // x = 85.
        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            
            secondBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.InBack);
        });
    }

    public void HideSecondBar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        secondBar.DOAnchorPosX(-150, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.InBack);
           
        });
    }

    public void ShowChecklistPopup(Transform btn)
    {
        BasePopUp.Show<CheckListPopup>("SpaCheckListPopup", btn);
    }

    /// <summary>
    /// The Paper child rises from y = 0 to 50, then the drag target is made opaque and the paper
    /// transparent; Tool1Back reverses this when the drager fires OnTweenOverAction.
    /// </summary>
    public void Tool1ShowAnim(UGUIDrag drager)
    {
        // Removing before adding keeps a single subscription when this is called repeatedly.
        drager.OnTweenOverAction -= Tool1Back;
        drager.OnTweenOverAction += Tool1Back;

        RectTransform paper = drager.transform.Find("Paper") as RectTransform;
        paper.DOKill(false);
        // Snapping to y = 0 makes each run start from the same place, even if an earlier tween was
        // killed halfway.
        paper.anchoredPosition = new Vector2(paper.anchoredPosition.x, 0);
        paper.DOAnchorPosY(50, 0.3f).SetEase(Ease.OutBack).OnComplete(()=> {
            drager.dragTarget.GetComponent<Image>().color = Color.white;
            paper.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        });
    }

    void Tool1Back(UGUIDrag drager)
    {
        // The handler unsubscribes itself, so it runs once per Tool1ShowAnim.
        drager.OnTweenOverAction -= Tool1Back;
        drager.dragTarget.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        RectTransform paper = drager.transform.Find("Paper") as RectTransform;
        paper.GetComponent<Image>().color = Color.white;
        paper.DOKill(false);
        paper.anchoredPosition = new Vector2(paper.anchoredPosition.x, 50);
        paper.DOAnchorPosY(0, 0.3f).SetEase(Ease.InBack).OnComplete(() => {
            paper.GetComponent<Image>().color = Color.white;
        });
    }

    /// <summary>
    /// Moves the Gai child from y = 17 to -21; Tool2Back slides it back to 17 when the drager fires
    /// OnTweenOverAction.
    /// </summary>
    public void Tool2ShowAnim(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= Tool2Back;
        drager.OnTweenOverAction += Tool2Back;
        RectTransform gai = drager.transform.Find("Gai") as RectTransform;
        gai.DOKill(false);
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
        AudioManager.Instance.PlayMusic("Level1/5");
        Level1SpaPageManager.Instance.viewController.StartLipAni();
        // Hiding the button keeps a second click from starting another GoNext.
        btnNext.gameObject.SetActive(false);
        StartCoroutine(GoNext());
    }

    public IEnumerator GoNext()
    {
        AudioManager.Instance.PlaySoundEffect("UI/MagicWand");

        Level1SpaPageManager.Instance.levelfinishParticle.Play();
        // The two waits add up to 3.5 s of particle effect before the scene changes.
        yield return new WaitForSeconds(2.5f);
        yield return new WaitForSeconds(1f);
        // The next level is fixed at 2; loadingScenes is set to MapPage before the LoadingPage
        // scene is loaded.
        int nextLv = 2;
        UnlockManager.currentLv = nextLv;
        UnlockManager.instance.SaveCurrentlv();
        UnlockManager.loadingScenes = "MapPage";
        SceneManager.LoadScene("LoadingPage");
    }

    public void ToolProcessStart()
    {
        m_isProcess = true;
        process.gameObject.SetActive(true);
    }

    public void ToolProcessEnd()
    {
        m_isProcess = false;
        process.gameObject.SetActive(false);
    }

    void Update()
    {
        if(m_isProcess)
        {
            // Scrollbar.size is clamped by Unity to the range 0 to 1.
            process.size = Level1SpaPageManager.Instance.viewController.foamTool.completePecent;
        }
    }
}
