/*
 * A two-character dialogue scene driven by a step counter. Init reads StyleIndex from PlayerPrefs
 * and appends it to Lisa's animation names. After the loading screen, ShowSceneLock's callback
 * starts ShowAnim. Each ShowAnim call plays the line for the current step and advances it.
 * OnClickSkip stops the running coroutine and calls ShowAnim again to move to the next line. The
 * final call plays the finish effect and loads the End sequence through Loading2.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Level6PageManager : GamePageManager
{
    [Space]
    public SpriteRenderer bg;
	public Transform lisa;
	public Transform jack;
	public Transform btnSkip;
    public RectTransform talkUI;
    public RectTransform arrow1;
    public RectTransform arrow2;
	public Text text;

	private Animator lisaAni;
	private Animator jackAni;

    /// <summary>
    /// Dialogue position from 1 to 6. ShowAnim reads it, plays that step and advances it.
    /// </summary>
    private int m_step = 1;
    /// <summary>
    /// Set once a line has started. It is still false during the opening wait, so taps are ignored
    /// until the first line appears.
    /// </summary>
    private bool m_skip;
    private int styleIndex;

    protected override void Init()
    {
		bg.sprite = loadedSprite["bg/schoolbg.png"];
        lisaAni = lisa.GetComponent<Animator>();
        jackAni = jack.GetComponent<Animator>();

        // Defaults to 1. Lisa's animator state names are built by appending this number: style 2
        // gives "breathe12" and "Level6_12". The animator needs a state for each style.
        styleIndex = PlayerPrefs.GetInt("StyleIndex", 1);
        lisaAni.Play("breathe1" + styleIndex);
        jackAni.Play("breathe");
    }

    protected override void OnLoadingRemoved()
    {
        ModuleManager.Instance.EnterModule("salon2.0_core_animation", false);
        ShowSceneLock("Level2", () =>
        {
            StartCoroutine(ShowAnim());
        });
    }

    IEnumerator ShowAnim()
    {
        // Both arrows are cleared first. The branch then re-enables arrow2 on Jack's lines and
        // arrow1 on Lisa's.
        arrow1.gameObject.SetActive(false);
        arrow2.gameObject.SetActive(false);
        if (m_step == 1)
        {
            // Only step 1 waits, one end-of-frame plus 2 s. Later steps run as soon as OnClickSkip
            // restarts the coroutine.
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(2.0f);

            m_step = 2;
            talkUI.gameObject.SetActive(true);
			jackAni.Play("Level6_1");
			arrow2.gameObject.SetActive(true);
			text.DOText("Hey Lisa, didn’t see you for 2 days. \nWhere have you been?", 2.5f);
            m_skip = true;
            AudioManager.Instance.PlayMusic("Level6/jack1", 1.0f, false, false);
        }
        else if (m_step == 2)
        {
            m_step = 3;
            jackAni.Play("breathe");
            AudioManager.Instance.StopMusicByPath("Level6/jack1");
            lisaAni.Play("Level6_1" + styleIndex);
            arrow1.gameObject.SetActive(true);
            text.DOText("Where did I go? It’s not your business. At least not anymore! ", 4.5f);
            m_skip = true;
            AudioManager.Instance.PlayMusic("Level6/lisa1", 1.0f, false, false);
        }
        else if (m_step == 3)
        {
            m_step = 4;
            AudioManager.Instance.StopMusicByPath("Level6/lisa1");
            lisaAni.Play("Level6_2" + styleIndex);
            arrow1.gameObject.SetActive(true);
            text.DOText("Jack, just letting you know. I am not \nyour girlfriend anymore!", 3.5f);
            m_skip = true;
            AudioManager.Instance.PlayMusic("Level6/lisa2", 1.0f, false, false);
        }
        else if (m_step == 4)
        {
            m_step = 5;
            lisaAni.Play("breathe1" + styleIndex);
            AudioManager.Instance.StopMusicByPath("Level6/lisa2");
            jackAni.Play("Level6_2");
            arrow2.gameObject.SetActive(true);
            text.DOText("Are you breaking up with me?!!", 2f);
            m_skip = true;
            AudioManager.Instance.PlayMusic("Level6/jack2", 1.0f, false, false);
        }
        else if (m_step == 5)
        {
            m_step = 6;
			jackAni.Play("breathe");
			AudioManager.Instance.StopMusicByPath("Level6/jack2");
			arrow1.gameObject.SetActive(true);
			text.DOText("Yes!! I am breaking up with you!! You \ncan go find Barbara now. Best \nwishes & GOOD! BYE!", 6.5f);
			m_skip = true;
            lisaAni.Play("Level6_3" + styleIndex);
			AudioManager.Instance.PlayMusic("Level6/lisa3", 1.0f, false, false);
            // The second Lisa clip follows 3 s later. A skip tap during this wait stops the
            // coroutine, so the second animation and clip do not play.
            yield return new WaitForSeconds(3f);
            lisaAni.Play("Level6_4" + styleIndex);
			AudioManager.Instance.PlayMusic("Level6/lisa4", 1.0f, false, false);
		}
        else
        {
			// Reached only through OnClickSkip after step 5. m_skip stays false here, so further
			// taps cannot restart the ending.
			AudioManager.Instance.StopMusicByPath("Level6/lisa3");
			AudioManager.Instance.StopMusicByPath("Level6/lisa4");
			talkUI.gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("UI/MagicWand");
            levelfinishParticle.Play();

            yield return new WaitForSeconds(3.5f);
            OnClickNext();
        }
    }

	public void OnClickSkip()
	{
        if (m_skip)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            // Kills the typewriter tween without completing it and blanks the text, so the next
            // line types from empty.
            text.DOKill(false);
			text.DOText(" ", 0f);
			m_skip = false;
            // Cancels any pending wait in ShowAnim before starting the next step.
            StopAllCoroutines();
			StartCoroutine(ShowAnim());
        }
	}

	public void OnClickNext()
	{
		// Resets the saved current level to 1 and saves it and the completion count before
		// spawning the loading overlay.
		int nextLv = 1;
		UnlockManager.currentLv = nextLv;
		UnlockManager.instance.SaveCurrentlv();
		UnlockManager.instance.SaveLvCompleteCount();

		GameObject prefab = Instantiate(Resources.Load<GameObject>("Loading2"));
		Loading2 loading = prefab.GetComponent<Loading2>();

		loading.delay = 1.0f;
		loading.isAutoLoad = true;
		// "End" makes Loading2 play its four-line ending and then load MapPage.
		loading.nextScene = "End";
		loading.StartCoroutine(loading.ShowLoading());
	}

	private void OnDisable()
	{
    }
}
