/*
 * Runs the level's on-screen UI: it slides the two tool bars and the corner buttons in and out
 * with DOTween, loops a hand hint, and drives the measuring-tape tool step by step. When a drag
 * tool lands on a zone, the tool is disabled and tweened home with drager.BackPosition. A handler
 * that unsubscribes itself on OnTweenOverAction then removes the input block and opens the next
 * stage: tape measuring, the style controller or the cloth controller. Measuring walks
 * m_MeasureStep through parallel arrays, and EndTool1 reports step one to Level5PageManager.
 * Update keeps the tape graphic stretched between prompt1 and the tape box.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class Level5PageUIController : MonoBehaviour
{
    public RectTransform btnMap, btnNext, btnMoregame, btnPhoto;
    public RectTransform firstBar, secondBar;
    public RectTransform content;
    public RectTransform plateBtn;

    public RectTransform handTip;
    /// <summary>
    /// The looping hand-hint sequence. Show and Hide both kill it first, so this controller runs
    /// one hint loop at a time.
    /// </summary>
    Sequence m_HandTipQue;

    public RectTransform MeasureUI;
    public RectTransform PlateUI;
    public RectTransform StyleUI;
    public RectTransform prompt1, prompt2, tapeHead, TapeMask, tapeBox;

    public Transform[] yes;

    public UGUIDrag[] Tools;
    public Text[] textTitle, textValue;
    public Vector3[] fromPos, toPos;
    public string[] strTitle, strValue;

    /// <summary>
    /// m_isDraging makes Update refresh the tape on every frame. m_isPlate records whether PlateUI
    /// was last scaled up, and each DoPlate call flips it.
    /// </summary>
    bool m_isDraging, m_isPlate;
    /// <summary>
    /// Index into fromPos, toPos, textTitle, textValue, strTitle and strValue. It runs from 0 to 4,
    /// so each of those arrays needs at least five entries.
    /// </summary>
    int m_MeasureStep = 0;
    /// <summary>
    /// Frames since the last drag ended. refreshTape only rotates the tape while this is 0, and
    /// Update keeps refreshing while it is below 80. Starting at 200 means no refresh happens
    /// before the first drag.
    /// </summary>
    int m_tick = 200;

    bool m_yesCorrectPlayed = false;
    /// <summary>
    /// Counts DoPlate calls; the music plays when the count is 2 before the increment, which is the
    /// third call.
    /// </summary>
    int m_plateToggleCount = 0;

    void Awake()
    {
        // Hidden at start so ShowUI can reveal it with its slide-in.
        firstBar.gameObject.SetActive(false);
    }

    public void Init()
    {

    }

    /// <summary>
    /// Unlocks the contents.
    /// </summary>
    public void UnlockContents()
    {
        // Passing true includes inactive children, so hidden buttons in the second bar are
        // unlocked too.
        var tools = secondBar.GetComponentsInChildren<ToolIconButton>(true);
        foreach (var t in tools)
        {
            if (t.iapShopType == IapPopUp.IapShopType.Full_Decora) t.Unlock(true);
        }

    }

    /// <summary>
    /// Unlocks the levels.
    /// </summary>
    public void UnlockLevels()
    {
        // Only the fourth drag tool is checked. It is unlocked only when it carries a BaseTool
        // sold under the full-level purchase.
        var bubble = this.Tools[3].GetComponent<BaseTool>();
        if (bubble != null && bubble.iapShopType == IapPopUp.IapShopType.Full_Level)
            bubble.Unlock();
    }

    public void HideHandTip()
    {
        // Kill(false) stops the loop where it is instead of jumping it to its end state.
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(false);
    }

    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
    {
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(true);
        handTip.GetComponentInChildren<Image>().color = Color.white;
        handTip.position = startPos;
        handTip.transform.SetAsLastSibling();
        m_HandTipQue = DOTween.Sequence();
        // Cycle: fade in over 0.2 s, move over 'during' seconds, fade out over 0.2 s, then pause
        // 0.2 s, repeating without end. For example, during = 1 gives a 1.6 s cycle.
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        m_HandTipQue.SetLoops(-1, LoopType.Restart);
        m_HandTipQue.Play();
    }

    // UIFlow

    public IEnumerator ShowUI()
    {
        // Input stays blocked while the bar and its children animate in. BlockLayer.Remove(0)
        // below lifts it before the corner buttons drop.
        BlockLayer.Show("BlockLayer2");

        ShowFirstBar();

        firstBar.gameObject.SetActive(true);
        // Children 1 to 7 (child 0 is skipped) are pushed 200 units left, so the loop below can
        // slide each one back in turn.
        for (int i = 1; i < firstBar.childCount && i < 8; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;
            var chPos = child.anchoredPosition;
            chPos.x -= 200;
            child.anchoredPosition = chPos;
        }
        yield return new WaitForSeconds(0.4f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);
        yield return firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();

        yield return new WaitForSeconds(0.05f);
        for (int i = 1; i < firstBar.childCount && i < 8; i++)
        {
            var child = firstBar.GetChild(i) as RectTransform;
            // Adding the 200 back returns each child to its layout x. The 0.1 s wait staggers the
            // children.
            child.DOAnchorPosX(child.anchoredPosition.x + 200, 0.25f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.1f);

            AudioManager.Instance.PlaySoundEffect("UI/button_common", 1, 0);
        }

        BlockLayer.Remove(0);

        yield return new WaitForSeconds(0.25f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);
        // The corner buttons drop to their resting y positions with small delays. The coroutine
        // does not wait for these tweens.
        btnMap.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
        btnMoregame.DOAnchorPosY(-160, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        btnPhoto.DOAnchorPosY(-160, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.5f);
    }

    public void HideBtns()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);

        // Hiding shrinks the buttons to zero scale and leaves their positions alone.
        btnMoregame.DOScale(Vector3.zero, 0.2f);
        btnMap.DOScale(Vector3.zero, 0.2f);
        btnPhoto.DOScale(Vector3.zero, 0.2f);
    }

    // firstBar

    public void ShowFirstBar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);

        firstBar.gameObject.SetActive(true);
        // The WaitForCompletion result is discarded here, so the method returns at once.
        firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
    }

    public void HideFirstBar()
    {
        // DOKill stops any running slide first, so the two tweens don't compete. The object is
        // deactivated only once the bar reaches -90.
        firstBar.DOKill(false);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);

        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            firstBar.gameObject.SetActive(false);
        });
    }

    // secondBar

    public void ShowSecondBar()
    {
        content.DOAnchorPosY(0, 0.1f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);

        // The tweens are chained: the first bar leaves, and only then does the second bar slide
        // in.
        firstBar.DOAnchorPosX(-90, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            secondBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.InBack);
        });
    }

    public void HideSecondBar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);

        secondBar.DOAnchorPosX(-150, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            // The reverse of ShowSecondBar: the second bar leaves before the first bar returns.
            firstBar.DOAnchorPosX(85, 0.4f).SetEase(Ease.InBack);
        });
    }

    public void HideAllBar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);

        // Both bars move off together. Neither is deactivated, so ShowFirstBar or HideSecondBar
        // can bring them back.
        firstBar.DOAnchorPosX(-150, 0.4f).SetEase(Ease.InBack);
        secondBar.DOAnchorPosX(-150, 0.4f).SetEase(Ease.InBack);
    }

    public void OnHoverTapeZone(CollisionTriggerTool tool)
    {
        // The tool is disabled so it can't trigger again while its target is tweened through the
        // hit collider's first four children. Each leg takes 0.4 s, 1.6 s in total, so the
        // collider needs at least four children.
        tool.enabled = false;
        tool.SetDragEnable(false);

        Sequence seq = DOTween.Sequence();

        var t = tool.currentCollider.transform;
        seq.Append(tool.drager.dragTarget.DOMove(t.GetChild(0).position, 0.4f));
        seq.Append(tool.drager.dragTarget.DOMove(t.GetChild(1).position, 0.4f));
        seq.Append(tool.drager.dragTarget.DOMove(t.GetChild(2).position, 0.4f));
        seq.Append(tool.drager.dragTarget.DOMove(t.GetChild(3).position, 0.4f));
        seq.Play();

        BlockLayer.Show("BlockLayer2");

        seq.OnComplete(delegate
        {
            // Removing before adding keeps a single subscription if this path runs again before
            // the handler fires.
            tool.drager.OnTweenOverAction -= OnTapeZoneToolBack;
            tool.drager.OnTweenOverAction += OnTapeZoneToolBack;
            tool.drager.BackPosition();

            tool.SetDragEnable(true);
            tool.enabled = true;
        });
    }

    void OnTapeZoneToolBack(UGUIDrag drager)
    {
        // The handler removes itself, so later returns of the same drag don't restart the tape
        // tool.
        drager.OnTweenOverAction -= OnTapeZoneToolBack;

        // Lifts the block shown in OnHoverTapeZone.
        BlockLayer.Remove(0);

        StartTool1();
    }

    public void StartTool1()
    {
        // The first tool stays visible but can't be dragged while measuring. SetMeasurePrompt lays
        // out the current step.
        Tools[0].enabled = false;
        SetMeasurePrompt();
        MeasureUI.gameObject.SetActive(true);
        DoPlate();

        AudioManager.Instance.PlaySoundEffect("UI/button_common2", 1, 0);
    }

    public void EndTool1()
    {
        // DoPlate toggles again here, so the plate reverses whatever StartTool1 did.
        SetMeasurePrompt();
        MeasureUI.gameObject.SetActive(false);
        DoPlate();
        Tools[0].gameObject.SetActive(false);
        plateBtn.gameObject.SetActive(true);
        Tools[1].enabled = true;

        // The STEP_1 flag makes the particle, the completion check and the tick mark happen once
        // even if EndTool1 runs again.
        if (!Level5PageManager.Instance.STEP_1)
        {
            Level5PageManager.Instance.quanpingParticle.Play();
            Level5PageManager.Instance.STEP_1 = true;
            Level5PageManager.Instance.CheckLevelComplete();
            yes[0].gameObject.SetActive(true);

            AudioManager.Instance.PlaySoundEffect("UI/magic", 1, 0);
        }
    }

    public void DoPlate()
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common2", 1, 0);

        // Each toggle scales after a 0.5 s delay, so the plate change trails the measuring UI
        // switch.
        if (m_isPlate)
            PlateUI.DOScale(Vector3.zero, 0.7f).SetDelay(0.5f).SetEase(Ease.OutQuart);
        else
            PlateUI.DOScale(Vector3.one, 0.7f).SetDelay(0.5f).SetEase(Ease.OutQuart);
        m_isPlate = !m_isPlate;

        if (m_plateToggleCount == 2)
        {
            AudioManager.Instance.PlayMusic("Level5/Wonderful");
        }
        m_plateToggleCount++;
    }

    public void Tool1ShowAnim(UGUIDrag drager)
    {
        // Needs a child named "Paper". The paper is reset to y 0 and pops up to 50. Then the drag
        // target turns opaque and the paper turns fully transparent.
        var paper = drager.transform.Find("Paper") as RectTransform;
        paper.DOKill(false);
        paper.anchoredPosition = new Vector2(paper.anchoredPosition.x, 0);
        paper.DOAnchorPosY(50, 0.3f).SetEase(Ease.OutBack).OnComplete(delegate
        {
            drager.dragTarget.GetComponent<Image>().color = Color.white;
            paper.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        });
    }

    //工具1	测量
    public void SetMeasurePrompt()
    {
        // Stored positions are scaled by 0.0088 into world space. For example, (500, 200, 0)
        // becomes (4.4, 1.76, 0).
        prompt1.position = fromPos[m_MeasureStep] * 0.0088f;
        prompt2.position = toPos[m_MeasureStep] * 0.0088f;

        // Resets the tape: head on the start prompt, zero-width mask, no rotation and the box at
        // its fixed local offset. refreshTape then recomputes the width.
        tapeHead.position = prompt1.position;
        TapeMask.sizeDelta = new Vector2(0, 20);
        tapeHead.rotation = Quaternion.Euler(Vector3.zero);
        tapeBox.rotation = tapeHead.rotation;

        tapeBox.localPosition = new Vector3(92, 5);

        textTitle[m_MeasureStep].DOText(strTitle[m_MeasureStep], 1.0f);
        refreshTape();
    }

    public void OnStartMeasure()
    {
        m_isDraging = true;
        // While dragging, m_tick stays 0 because Update does not increment it then, so the tape
        // rotates toward the box on every frame.
        m_tick = 0;
    }

    public void OnEndMeasure()
    {
        m_isDraging = false;
    }

    public void OnHoverMeasure(CollisionTriggerTool tool)
    {
        // The first hit plays the voice line, and each later hit plays the tap sound.
        if (m_yesCorrectPlayed == false)
        {
            AudioManager.Instance.PlayMusic("Level5/Yes, correct");
            m_yesCorrectPlayed = true;
        }
        else
        {
            AudioManager.Instance.PlaySoundEffect("Tool/tap_pointout", 1, 0);
        }
        // Once the value has typed out (0.9 s), step 4 ends the tool and leaves m_MeasureStep at
        // 4. Earlier steps advance the index and send the tape home.
        textValue[m_MeasureStep].DOText(strValue[m_MeasureStep], 0.9f).OnComplete(delegate
        {
            if (m_MeasureStep >= 4)
            {
                EndTool1();
            }
            else
            {
                m_MeasureStep++;
                tool.enabled = false;
                tool.SetDragEnable(false);
                StartCoroutine(HoverTapBack(tool));
            }
        });
    }

    IEnumerator HoverTapBack(CollisionTriggerTool tool)
    {
        // After a short wait, input is blocked and the tape goes home. TapeBack then shows the
        // prompts for the already advanced step.
        yield return new WaitForSeconds(0.1f);
        BlockLayer.Show("BlockLayer2");

        tool.drager.OnTweenOverAction -= TapeBack;
        tool.drager.OnTweenOverAction += TapeBack;
        tool.drager.BackPosition();
        tool.SetDragEnable(true);
        tool.enabled = true;
    }

    void TapeBack(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= TapeBack;

        BlockLayer.Remove(0);

        SetMeasurePrompt();
        //finish one section...play the next prompts
    }

    public void refreshTape()
    {
        Vector3 pos1 = prompt1.position;
        Vector3 pos2 = tapeBox.position;
        // Zeroing z keeps the distance and the angle in the screen plane.
        pos1.z = 0;
        pos2.z = 0;

        if (m_tick == 0)
        {
            tapeHead.rotation = Quaternion.FromToRotation(Vector3.right, pos2 - pos1);
            tapeBox.rotation = tapeHead.rotation;
        }

        float scale = Vector3.Distance(pos2, pos1);
        // Width in UI units is the world distance × 113 − 50. For example, a distance of 2 gives
        // 226 − 50 = 176.
        TapeMask.sizeDelta = new Vector2(scale * 113 - 50, 20);
    }

    public void OnHoverStyleZone(CollisionTriggerTool tool)
    {
        // Same pattern as the tape zone, but here the style controller opens once the tool is
        // home.
        tool.enabled = false;
        tool.SetDragEnable(false);
        StartCoroutine(HoverStyleBack(tool));
    }

    void OnStyleZoneToolBack(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnStyleZoneToolBack;

        BlockLayer.Remove(0);

        // Runs after BlockLayer.Remove, so the style UI opens with input restored.
        var styleController = Level5StyleController.Show();
        styleController.ShowStyleUI();
    }

    IEnumerator HoverStyleBack(CollisionTriggerTool tool)
    {
        yield return new WaitForSeconds(0.1f);
        BlockLayer.Show("BlockLayer2");

        tool.drager.OnTweenOverAction -= OnStyleZoneToolBack;

        tool.drager.OnTweenOverAction += OnStyleZoneToolBack;
        tool.drager.BackPosition();

        tool.SetDragEnable(true);
        tool.enabled = true;
    }

    public void OnHoverClothZone(CollisionTriggerTool tool)
    {
        // Same pattern again, opening the cloth controller once the tool is home.
        tool.enabled = false;
        tool.SetDragEnable(false);
        StartCoroutine(HoverClothBack(tool));
    }

    void OnClothZoneToolBack(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnClothZoneToolBack;

        BlockLayer.Remove(0);

        var clothController = Level5ClothController.Show();
        clothController.ShowClothUI();
    }

    IEnumerator HoverClothBack(CollisionTriggerTool tool)
    {
        yield return new WaitForSeconds(0.1f);
        BlockLayer.Show("BlockLayer2");

        tool.drager.OnTweenOverAction -= OnClothZoneToolBack;

        tool.drager.OnTweenOverAction += OnClothZoneToolBack;
        tool.drager.BackPosition();

        tool.SetDragEnable(true);
        tool.enabled = true;
    }

    void Update()
    {
        if (m_isDraging)
        {
            // While dragging, both width and rotation follow the box. After release, 80 more
            // frames update the width only (m_tick is 1 or more), so the tape tracks the box as it
            // tweens home.
            refreshTape();
        }
        else if (m_tick < 80)//这里的数不能少于最后那个动画至少采样一次
        {
            refreshTape();
            m_tick++;
        }
    }

    public void OnClickNext()
    {
        // Hiding the button stops a second press from starting ShowEnd twice. The end coroutine
        // runs on this component.
        btnNext.gameObject.SetActive(false);
        StartCoroutine(Level5PageManager.Instance.ShowEnd());
    }
}
