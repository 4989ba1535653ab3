/*
 * Runs the level's UI layer. It plays the opening sequence that slides in the tool bar and the top
 * buttons, loops a hand hint, and animates parts of drag tools when they are picked up and
 * returned. It also fills a progress bar while a tool is working. Level3SpaPageManager.Instance is
 * the shared hub: Update reads the view controller's completion rates and the foam tool through it
 * each frame between ToolProcessStart and ToolProcessEnd. OnClickNext starts GoNext, which saves
 * the next level and leaves the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Level3SpaPageUIController : MonoBehaviour
{
    public RectTransform btnMap;
    public RectTransform btnNext;

    public RectTransform btnMoregame;
    public RectTransform btnPhoto;

    public RectTransform firstBar;

    public RectTransform handTip;

    public ScribbleCleanTool tool5;

    /// <summary>
    /// Holds the running hand-hint loop. ShowHandTip and HideHandTip kill it first, so two loops
    /// never drive handTip at once.
    /// </summary>
    Sequence m_HandTipQue;

    public Scrollbar process;

    /// <summary>
    /// Set by ToolProcessStart, together with m_toolIndex. Update reads both to choose which
    /// completion rate feeds the progress bar.
    /// </summary>
    bool m_isProcess;

    int m_toolIndex;

    void Awake()
    {
        // The bar starts hidden. ShowUI turns it on only after shifting its tools left for the
        // slide-in.
        this.firstBar.gameObject.SetActive(false);
    }

    public void Init()
    {
    }

    public void UnlockLevels()
    {
        // Passing true includes inactive children, so tools in hidden slots are unlocked too. Only
        // tools of the Full_Level shop type are unlocked.
        BaseTool[] tools = this.firstBar.GetComponentsInChildren<BaseTool>(true);
        foreach (var item in tools)
        {
            if (item.iapShopType == IapPopUp.IapShopType.Full_Level)
            {
                item.Unlock();
            }
        }
    }

    public void HideHandTip()
    {
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
    {
        // Killing the old loop first means a repeat call simply restarts the hint from the new
        // start point.
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(true);
        handTip.GetComponentInChildren<Image>().color = Color.white;
        handTip.transform.position = startPos;
        // Moved to the last sibling so it draws over the rest of the UI.
        handTip.transform.SetAsLastSibling();
        // One cycle is: fade 0.2 s, glide to endPos over during seconds, fade out 0.2 s, then
        // pause 0.2 s. With during = 2, a cycle lasts 2.6 s. A loop count of -1 repeats it until
        // it is killed.
        m_HandTipQue = DOTween.Sequence();
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1f, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0f, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        m_HandTipQue.SetLoops(-1, LoopType.Restart);
        m_HandTipQue.Play();
    }

    public IEnumerator ShowUI()
    {
        // Input stays blocked through both intro voice lines and the bar animation. It is released
        // once the tools have slid in.
        BlockLayer.Show("BlockLayer2");
        Level3SpaPageManager.Instance.viewController.lip.gameObject.SetActive(false);
        Level3SpaPageManager.Instance.viewController.lipAni.gameObject.SetActive(true);
        AudioManager.Instance.PlayMusic("Level3/1", 1f, false, false);
        yield return new WaitForSeconds(3.5f);
        AudioManager.Instance.PlayMusic("Level3/2", 1f, false, false);
        yield return new WaitForSeconds(3.1f);
        this.firstBar.gameObject.SetActive(true);
        // Child 0 stays put. Children 1 to 7 (fewer if the bar has fewer) move 200 units left so
        // they can slide back one by one after the bar arrives.
        for (int i = 1; i < this.firstBar.childCount && i < 8; i++)
        {
            RectTransform child = this.firstBar.GetChild(i) as RectTransform;
            Vector2 pos = child.anchoredPosition;
            pos.x -= 200;
            child.anchoredPosition = pos;
        }
        yield return new WaitForSeconds(0.4f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0);
        // Waits for the bar's own slide to x = 85 to finish before the tools follow.
        yield return this.firstBar.DOAnchorPosX(85f, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
        yield return new WaitForSeconds(0.05f);
        for (int i = 1; i < this.firstBar.childCount && i < 8; i++)
        {
            {
                RectTransform child = this.firstBar.GetChild(i) as RectTransform;
                // Each tool returns the 200 units it was shifted. The tools start 0.1 s apart, so
                // they arrive staggered.
                child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.25f).SetEase(Ease.OutBack);
                yield return new WaitForSeconds(0.1f);
            }
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 1f, 0);
        }
        BlockLayer.Remove(0f);

        yield return new WaitForSeconds(0.25f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0);
        // The top buttons drop in after input is unblocked. Their tweens run on their own while
        // the coroutine finishes.
        btnMap.DOAnchorPosY(-60f, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        btnMoregame.DOAnchorPosY(-160f, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        btnPhoto.DOAnchorPosY(-160f, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
    }

    public void HideFirstBar()
    {
        // Kills any tween still running on the bar, such as the ShowUI slide, before the exit
        // slide to x = -90. The bar is deactivated only when that slide ends.
        this.firstBar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0);
        this.firstBar.DOAnchorPosX(-90f, 0.4f).SetEase(Ease.InBack).OnComplete(() => { this.firstBar.gameObject.SetActive(false); });
    }

    public void HideBtns()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0);
        this.btnMoregame.DOScale(Vector3.zero, 0.2f);
        this.btnMap.DOScale(Vector3.zero, 0.2f);
        this.btnPhoto.DOScale(Vector3.zero, 0.2f);
    }

    public void ShowChecklistPopup(Transform btn)
    {
        BasePopUp.Show<CheckListPopup>("SpaCheckListPopup", btn);
    }

    public void Tool1ShowAnim(UGUIDrag drager)
    {
        // Removing before adding keeps a single Tool1Back subscription, however many times the
        // tool is picked up.
        drager.OnTweenOverAction -= Tool1Back;
        drager.OnTweenOverAction += Tool1Back;

        var paper = drager.transform.Find("Paper") as RectTransform;

        paper.DOKill();
        paper.anchoredPosition = new Vector2(paper.anchoredPosition.x, 0);
        // The paper rises from y 0 to 50. When it lands, the drag target becomes visible and the
        // paper turns transparent.
        paper.DOAnchorPosY(50f, 0.3f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                drager.dragTarget.GetComponent<Image>().color = Color.white;
                paper.GetComponent<Image>().color = new Color(1,1,1, 0);
            });
    }

    private void Tool1Back(UGUIDrag drager)
    {
        // Unsubscribes itself, so it runs once per pick-up. It hides the drag target again and
        // drops the paper back from 50 to 0.
        drager.OnTweenOverAction -= Tool1Back;
        drager.dragTarget.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        var paper = drager.transform.Find("Paper") as RectTransform;
        paper.GetComponent<Image>().color = Color.white;
        paper.DOKill();
        paper.anchoredPosition = new Vector2(paper.anchoredPosition.x, 50f);
        paper.DOAnchorPosY(0f, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
        {
            paper.GetComponent<Image>().color = Color.white;
        });
    }

    public void Tool2ShowAnim(UGUIDrag drager)
    {
        // Uses the same single-subscription pattern as Tool1ShowAnim. Gai slides from 17 down to
        // -21, and Tool2Back reverses it. Unlike Tool1Back, Tool2Back stays subscribed.
        drager.OnTweenOverAction -= Tool2Back;
        drager.OnTweenOverAction += Tool2Back;

        var gai = drager.transform.Find("Gai") as RectTransform;

        gai.DOKill();
        gai.anchoredPosition = new Vector2(gai.anchoredPosition.x, 17);
        gai.DOAnchorPosY(-21f, 0.3f).SetEase(Ease.InBack);
    }

    private void Tool2Back(UGUIDrag drager)
    {
        var gai = drager.transform.Find("Gai") as RectTransform;
        gai.DOKill();
        gai.anchoredPosition = new Vector2(gai.anchoredPosition.x, -21);
        gai.DOAnchorPosY(17f, 0.3f).SetEase(Ease.OutBack);
    }


    public void OnClickNext()
    {
        Level3SpaPageManager.Instance.viewController.lip2.gameObject.SetActive(false);
        Level3SpaPageManager.Instance.viewController.lipAni2.gameObject.SetActive(true);
        AudioManager.Instance.PlayMusic("Level3/3", 1f, false, false);
        // The button is hidden at once, so it can't be clicked again while GoNext runs.
        btnNext.gameObject.SetActive(false);
        StartCoroutine(GoNext());
    }

    public IEnumerator GoNext()
    {
        AudioManager.Instance.PlaySoundEffect("UI/MagicWand", 1f, 0);
        Level3SpaPageManager.Instance.levelfinishParticle.Play();
        yield return new WaitForSeconds(3.5f);
        Level3SpaPageManager.Instance.viewController.lip2.gameObject.SetActive(true);
        Level3SpaPageManager.Instance.viewController.lipAni2.gameObject.SetActive(false);
        // Level 4 is stored and saved as current. loadingScenes is set to MapPage before switching
        // to LoadingPage.
        int nextLv = 4;
        UnlockManager.currentLv = nextLv;
        UnlockManager.instance.SaveCurrentlv();
        UnlockManager.loadingScenes = "MapPage";
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingPage");
    }

    public void ToolProcessStart(int toolIndex)
    {
        m_isProcess = true;
        m_toolIndex = toolIndex;
        process.gameObject.SetActive(true);
    }

    public void ToolProcessEnd()
    {
        m_isProcess = false;
        process.gameObject.SetActive(false);
    }

    void Update()
    {
        // Only indices 2, 4, 5 and 6 have a source. Any other index leaves the bar's size
        // unchanged. Scrollbar.size clamps to 0–1, so rates past 1 show a full bar.
        if (m_isProcess)
        {
            if (m_toolIndex == 2)
            {
                process.size = Level3SpaPageManager.Instance.viewController.tearCompleteRate;
            }
            else if (m_toolIndex == 4)
            {
                process.size = Level3SpaPageManager.Instance.viewController.hairCompleteRate;
            }
            else if (m_toolIndex == 5)
            {
                process.size = this.tool5.completePecent;
            }
            else if (m_toolIndex == 6)
            {
                process.size = Level3SpaPageManager.Instance.viewController.foamTool.completePecent;
            }
        }
    }
}
