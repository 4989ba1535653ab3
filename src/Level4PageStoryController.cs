/*
 * Plays the opening dialogue as a step machine. Each ShowAnim call runs only the branch for the
 * current m_step, moves m_step on, and sets that line's animations, speaker arrows, typed text and
 * voice clips. No branch starts the next one. OnClickSkip restarts ShowAnim to play the following
 * step. Once the count passes 7, the final branch hides the cast and hands control to
 * Level4PageManager.OnStart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// 剧情动画控制
/// </summary>
public class Level4PageStoryController : BaseView
{
    public Transform lisa;
    public Transform delia;
    public AudioClip bgm;
    public Transform btnSkip;
    public RectTransform talkUI;
    public RectTransform arrow1, arrow2, arrow3;
    public Text text;
    public Spine.Unity.SkeletonAnimation phoebe1;
    /// <summary>
    /// Each step sets this once its line starts typing. OnClickSkip ignores clicks while it is
    /// false and clears it, so one accepted click advances one step.
    /// </summary>
    bool m_skip;
    Animator lisaAni;
    Animator deliaAni;
    /// <summary>
    /// Each branch changes this before it sets m_skip. A skip therefore always lands on the
    /// following step, and any value of 8 or more ends the story.
    /// </summary>
    int m_step = 1;

    /// <summary>
    /// Sets the idle poses before the story starts: Lisa speaking, while Delia and the Spine
    /// character loop breathe2.
    /// </summary>
    void Awake()
    {
        lisaAni = lisa.GetComponent<Animator>();
        deliaAni = delia.GetComponent<Animator>();

        lisaAni.Play("speak");
        deliaAni.Play("breathe2");
        phoebe1.loop = true;
        phoebe1.AnimationName = "breathe2";

    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
    }


    public IEnumerator ShowAnim()
    {
        // All three speaker arrows are hidden on every call, and each branch shows only the arrows
        // for its own line.
        arrow1.gameObject.SetActive(false);
        arrow2.gameObject.SetActive(false);
        arrow3.gameObject.SetActive(false);
        if (m_step == 1)
        {
            // The first step waits one frame, slides the Spine character and Delia in over 1.4 s,
            // then waits 2 s before the first line appears.
            yield return new WaitForEndOfFrame();
            m_step = 2;
            phoebe1.transform.DOLocalMoveX(2.01f, 1.4f).SetEase(Ease.OutBack);
            delia.DOLocalMoveX(0.4f, 1.4f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(2.0f);

            talkUI.gameObject.SetActive(true);
            deliaAni.Play("Level4_1");

            // Plays a one-shot Spine talk clip. After 1.7 s it returns to the looping breathe2
            // idle, unless a skip stops this coroutine first.
            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.4-1-Morning Lisa2";

            arrow2.gameObject.SetActive(true);
            arrow3.gameObject.SetActive(true);

            text.DOText("Morning Lisa!", 1.0f);
            m_skip = true;

            AudioManager.Instance.PlayMusic("Level4/delia1");
            AudioManager.Instance.PlayMusic("Level4/phoebe1");

            yield return new WaitForSeconds(1.7f);

            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe2";
        }
        else if (m_step == 2)
        {
            m_step = 3;

            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe2";
            deliaAni.Play("breathe2");

            // Stops the previous step's voice clips, which may still be playing if a skip cut that
            // step short.
            AudioManager.Instance.StopMusicByPath("Level4/delia1");
            AudioManager.Instance.StopMusicByPath("Level4/phoebe1");


            lisaAni.Play("Level4_1");

            arrow1.gameObject.SetActive(true);

            text.DOText("Morning……..I feel really bad today…..", 3.0f);
            m_skip = true;

            AudioManager.Instance.PlayMusic("Level4/lisa1");
        }
        else if (m_step == 3)
        {
            m_step = 4;
            lisaAni.Play("speak");
            AudioManager.Instance.StopMusicByPath("Level4/lisa1");


            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.4-2-We know";

            arrow3.gameObject.SetActive(true);

            text.DOText("We know. This is why we are here! We need to change you upside down!", 4.0f);
            m_skip = true;
            AudioManager.Instance.PlayMusic("Level4/phoebe2");


            yield return new WaitForSeconds(4.0f);
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe2";
        }
        else if (m_step == 4)
        {
            m_step = 5;
            AudioManager.Instance.StopMusicByPath("Level4/phoebe2");

            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.4-3-You will go to school tomorrow";

            arrow3.gameObject.SetActive(true);

            text.DOText("You will go to school tomorrow. And \nbreakup with that stupid Jack!!!", 4.0f);
            m_skip = true;

            AudioManager.Instance.PlayMusic("Level4/phoebe3");

            yield return new WaitForSeconds(3.4f);


            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe2";
        }
        else if (m_step == 5)
        {
            m_step = 6;

            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe2";

            AudioManager.Instance.StopMusicByPath("Level4/phoebe3");

            lisaAni.Play("Level4_2");
            arrow1.gameObject.SetActive(true);

            text.DOText(".....I don’t know…...I am not sure……..", 4.0f);
            m_skip = true;

            AudioManager.Instance.PlayMusic("Level4/lisa2");
        }
        else if (m_step == 6)
        {
            m_step = 7;
            lisaAni.Play("speak");
            AudioManager.Instance.StopMusicByPath("Level4/lisa2");

            deliaAni.Play("Level4_2");
            arrow2.gameObject.SetActive(true);

            text.DOText("Don’t worry! Girl! You are in the right \nhands! Trust me!!", 4.5f);
            m_skip = true;

            AudioManager.Instance.PlayMusic("Level4/delia2");
        }
        else if (m_step == 7)
        {
            m_step = 8;
            deliaAni.Play("breathe2");

            AudioManager.Instance.StopMusicByPath("Level4/delia2");

            arrow3.gameObject.SetActive(true);
            // This line spans two Spine clips and two voice clips. The second clip starts 4 s in,
            // and breathe2 resumes 2.2 s later, so 6.2 s of animation plays against 7 s of typing.
            text.DOText("First comes first! What happened to \nyour face?!!! Let me see how can I \nmake it right.", 7.0f);
            m_skip = true;

            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.4-4-First comes first";

            AudioManager.Instance.PlayMusic("Level4/phoebe4");
            yield return new WaitForSeconds(4f);
            phoebe1.AnimationName = "LV.4-5-Let me see how I can make right";
            AudioManager.Instance.PlayMusic("Level4/phoebe5");
            yield return new WaitForSeconds(2.2f);
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe2";
        }
        else
        {
            // Reached once m_step is 8 or more. Stops the last line's clips, hides the dialogue
            // box and all three characters, and starts the level through the manager.
            AudioManager.Instance.StopMusicByPath("Level4/phoebe4");
            AudioManager.Instance.StopMusicByPath("Level4/phoebe5");

            talkUI.gameObject.SetActive(false);
            lisa.gameObject.SetActive(false);
            phoebe1.gameObject.SetActive(false);
            delia.gameObject.SetActive(false);

            Level4PageManager.Instance.OnStart();
        }
    }

    /// <summary>
    /// 跳过动画
    /// </summary>
    public void OnClickSkip()
    {
        if (m_skip)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            // DOKill(false) stops the typing tween without jumping to its end. The zero-length
            // DOText then resets the box to a single space before the next line types in.
            text.DOKill(false);
            text.DOText(" ", 0);
            m_skip = false;
            // Ends the running ShowAnim, including a pending wait that would later reset the Spine
            // clip, then starts ShowAnim again to play the next step.
            StopAllCoroutines();
            StartCoroutine(ShowAnim());
        }
    }


    void OnDisable()
    {

    }
}
