/*
 * Plays the level's opening story in five stages tracked by m_step. Each ShowAnim call runs one
 * stage: it stops the previous voice clip, plays the next Lisa animation, types the line with
 * DOTween, starts the matching voice, and advances m_step. Only the first stage waits, one frame
 * and then one second. OnClickSkip clears the text and calls ShowAnim again, so each tap moves one
 * stage forward. The fifth call hides Lisa and the talk box and calls the page manager's OnStart.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Level1SpaPageStoryController : BaseView
{
	public AudioClip bgm;

	public Transform btnSkip;

	public Transform lisa;

	public RectTransform talkUI;

	public Text text;

	private Animator lisaAni;

	/// <summary>
	/// Set once a stage has started and cleared on a tap. Taps during the first stage's opening
	/// delay are ignored, and one tap cannot advance two stages.
	/// </summary>
	private bool m_skip;

	/// <summary>
	/// Counts from 1 to 5; any value above 4 runs the closing branch.
	/// </summary>
	private int m_step = 1;

	private void Awake()
	{
		lisaAni = lisa.GetComponent<Animator>();
	}

	protected override void PreLoadComplete()
	{
		base.PreLoadComplete();
	}

	public IEnumerator ShowAnim()
	{
		if (m_step == 1)
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(1f);
			m_step = 2;
			lisaAni.Play("Level1_1");
			text.DOText("I am Lisa. Today, it’s my world’s cutest boyfriend Jack’s Birthday!", 4.5f);
			m_skip = true;
			AudioManager.Instance.PlayMusic("Level1/1", 1f, fadeIn: false);
		}
		else if (m_step == 2)
		{
			m_step = 3;
			AudioManager.Instance.StopMusicByPath("Level1/1");
			lisaAni.Play("Level1_2");
			text.DOText(" He is a football player on our school \nteam!", 2f);
			m_skip = true;
			AudioManager.Instance.PlayMusic("Level1/2", 1f, fadeIn: false);
		}
		else if (m_step == 3)
		{
			m_step = 4;
			AudioManager.Instance.StopMusicByPath("Level1/2");
			lisaAni.Play("Level1_3");
			text.DOText("I baked a cake for him already.", 1.5f);
			m_skip = true;
			AudioManager.Instance.PlayMusic("Level1/3", 1f, fadeIn: false);
		}
		else if (m_step == 4)
		{
			m_step = 5;
			AudioManager.Instance.StopMusicByPath("Level1/3");
			lisaAni.Play("Level1_4");
			text.DOText("It’s time for me to change my clothes \nnow. Don’t want to be late!", 2.5f);
			m_skip = true;
			AudioManager.Instance.PlayMusic("Level1/4", 1f, fadeIn: false);
		}
		else
		{
			AudioManager.Instance.StopMusicByPath("Level1/4");
			lisa.gameObject.SetActive(false);
			talkUI.gameObject.SetActive(false);
			Level1SpaPageManager.Instance.OnStart();
		}
	}

	public void OnClickSkip()
	{
		if (m_skip)
		{
			AudioManager.Instance.PlaySoundEffect("UI/button_common");
			// The typing tween is killed before the text is blanked, so the old line stops typing
			// and cannot overwrite the blank or the next line.
			text.DOKill();
			text.DOText(" ", 0f);
			m_skip = false;
			StopAllCoroutines();
			StartCoroutine(ShowAnim());
		}
	}

	private void OnDisable()
	{
	}
}
