/*
 * Plays level five's dialogue as a chain of stages, where each ShowAnim call runs exactly one
 * stage and advances m_step. Stage 1 slides two characters in and starts the first line. Stage 2
 * hides the cast and calls the page manager's OnStart so play can begin. Stages 3 to 6 replay
 * lines using the saved StyleIndex. Any later call plays the finish particle, saves level 6 and
 * loads the loading scene with the map page as its target. OnClickSkip moves to the next stage,
 * but only while m_skip allows it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Spine.Unity;
using Spine;

public class Level5PageStoryController : BaseView
{
    public Transform lisa;
    public Transform phoebe;
    public Transform delia;
    public SkeletonRenderer lisaSkeleton;

    public AudioClip bgm;

    public Transform btnSkip;
    public RectTransform talkUI;
    public RectTransform arrow1;
    public RectTransform arrow2;
    public RectTransform arrow3;

    public Text text;

    /// <summary>
    /// The stage the next ShowAnim call will play. Each stage sets it to the following value before
    /// doing anything else, so a restarted coroutine never repeats a stage.
    /// </summary>
    int m_step = 1;
    Animator lisaAni;
    Animator phoebeAni;
    Animator deliaAni;

    /// <summary>
    /// Set true only once a stage has started its line, and cleared by a click. In stage 1 that
    /// happens after the two-second wait, so earlier clicks do nothing.
    /// </summary>
    bool m_skip = false;

    private void Awake()
    {
        lisaAni = lisa.GetComponent<Animator>();
        phoebeAni = phoebe.GetComponent<Animator>();
        deliaAni = delia.GetComponent<Animator>();

        lisaAni.Play("breathe8");
        phoebeAni.Play("breathe2");
        deliaAni.Play("breathe2");
    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
    }

    public IEnumerator ShowAnim()
    {
        arrow1.gameObject.SetActive(false);
        arrow2.gameObject.SetActive(false);
        arrow3.gameObject.SetActive(false);

        if (m_step == 1)
        {
            yield return new WaitForEndOfFrame();

            m_step = 2;
            phoebe.DOLocalMoveX(2.01f, 1.4f).SetEase(Ease.OutBack);
            delia.DOLocalMoveX(0.4f, 1.4f).SetEase(Ease.OutBack);

            yield return new WaitForSeconds(2);

            talkUI.gameObject.SetActive(true);

            phoebeAni.Play("Level5_1");
            arrow3.gameObject.SetActive(true);
            text.DOText("We need something cool for the \nschool uniform!!", 2);

            m_skip = true;

            AudioManager.Instance.PlayMusic("Level5/phoebe1");
        }
        else if (m_step == 2)
        {
            m_step = 3;
            AudioManager.Instance.StopMusicByPath("Level5/phoebe1");

            talkUI.gameObject.SetActive(false);
            lisa.gameObject.SetActive(false);
            phoebe.gameObject.SetActive(false);
            delia.gameObject.SetActive(false);

            Level5PageManager.Instance.OnStart();
            m_skip = true;
        }
        else if (m_step == 3)
        {
            m_step = 4;
            // Defaults to 1 when nothing is stored. The value is appended to the state names, so
            // index 2 gives "breathe12" and "Level5_12".
            var styleIndex = PlayerPrefs.GetInt("StyleIndex", 1);
            lisaAni.Play("breathe1" + styleIndex);

            yield return new WaitForEndOfFrame();

            talkUI.gameObject.SetActive(true);
            lisa.gameObject.SetActive(true);
            phoebe.gameObject.SetActive(true);
            delia.gameObject.SetActive(true);

            lisaAni.Play("Level5_1" + styleIndex);
            arrow1.gameObject.SetActive(true);
            text.DOText("Wow! Is this me?! Cannot believe it!", 2.5f);
            m_skip = true;

            AudioManager.Instance.PlayMusic("Level5/lisa1");
        }
        else if (m_step == 4)
        {
            m_step = 5;

            var styleIndex = PlayerPrefs.GetInt("StyleIndex", 1);
            lisaAni.Play("breathe1" + styleIndex);

            AudioManager.Instance.StopMusicByPath("Level5/lisa1");
            phoebeAni.Play("Level5_2");
            arrow3.gameObject.SetActive(true);
            text.DOText("This is what we are talking about!!!", 2);
            m_skip = true;

            AudioManager.Instance.PlayMusic("Level5/phoebe2");
        }
        else if (m_step == 5)
        {
            m_step = 6;
            phoebeAni.Play("breathe2");
            AudioManager.Instance.StopMusicByPath("Level5/phoebe2");

            deliaAni.Play("Level5_1");
            arrow2.gameObject.SetActive(true);
            text.DOText("You looked so so Great!!! Jack will \nregret. I guarantee you!!", 5);
            m_skip = true;

            AudioManager.Instance.PlayMusic("Level5/delia1");
        }
        else if (m_step == 6)
        {
            m_step = 7;
            deliaAni.Play("breathe2");
            AudioManager.Instance.StopMusicByPath("Level5/delia1");

            phoebeAni.Play("Level5_3");
            arrow3.gameObject.SetActive(true);
            text.DOText("Yes!! And he doesn’t deserve you!! \nGo & break up with him!! Girl.", 4.5f);
            m_skip = true;

            AudioManager.Instance.PlayMusic("Level5/phoebe3");
        }
        else
        {
            AudioManager.Instance.StopMusicByPath("Level5/phoebe3");

            talkUI.gameObject.SetActive(false);

            AudioManager.Instance.PlaySoundEffect("UI/MagicWand");
            Level5PageManager.Instance.levelfinishParticle.Play();
            yield return new WaitForSeconds(3.5f);

            // The current level is stored as 6 and saved before the loading scene is opened with
            // "MapPage" as its target.
            int nextLv = 6;
            UnlockManager.currentLv = nextLv;
            UnlockManager.instance.SaveCurrentlv();
            UnlockManager.loadingScenes = "MapPage";
            SceneManager.LoadScene("LoadingPage");
        }
    }

    public void OnClickSkip()
    {
        if (m_skip)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            // Kills the typing tween that is still running and clears the text, so the next line
            // starts fresh instead of fighting the old tween.
            text.DOKill();
            text.DOText(" ", 0);
            m_skip = false;
            // Stopping the coroutines cancels any pending wait in the current stage before the
            // next stage starts. This covers the 3.5-second finish delay.
            StopAllCoroutines();
            StartCoroutine(ShowAnim());
        }
    }

    void OnDisable()
    {
    }
}
