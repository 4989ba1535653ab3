/*
 * Runs a four-slot bag-packing popup. Dropping the drag tool on the bag zone calls OnHoverBagZone;
 * after 0.1 s it blocks input, tweens the tool back to its start, and opens the popup when that
 * tween ends. Each OnPutInBag hides one tool, shows its matching part and marks its slot. When all
 * four slots are marked, the bag animator is enabled, the page's step 5 is granted the first time,
 * and the popup closes a second later. Closing resets the slots after the scale-out, so the popup
 * can be played again.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Level1BagController : MonoBehaviour
{
	[Space]
	public RectTransform container;

	public Image mask;

	public Animator bag;

	/// <summary>
	/// part and tool are paired by index, and each needs at least four entries because the loops
	/// run from 0 to 3.
	/// </summary>
	public RectTransform[] part;

	public RectTransform[] tool;

	public Button btn;

	public CollisionTriggerTool dragTool;

	private int m_Count;

	public Transform handTip;

	/// <summary>
	/// One flag per slot; CheckComplete returns early until all four are true.
	/// </summary>
	private bool[] m_Step = new bool[4];

	public void Init()
	{
		AudioManager.Instance.PlaySoundEffect("lv1/GlassCrackCrunch1");
	}

	public void OnPutInBag(int index)
	{
		tool[index].gameObject.SetActive(false);
		part[index].gameObject.SetActive(true);
		m_Step[index] = true;
		CheckComplete();
	}

	public void ShowBagUI()
	{
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
		mask.gameObject.SetActive(true);
		mask.DOFade(0.4f, 0.2f);
		container.DOScale(1f, 0.7f).SetEase(Ease.OutQuart).SetDelay(0.5f)
			.OnComplete(delegate
			{
				handTip.gameObject.SetActive(true);
				// Cancelling first restarts the three-second timer on each reopen, so a hide left
				// pending from an earlier opening cannot cut the new tip short.
				CancelInvoke("HideHandTip");
				Invoke("HideHandTip", 3f);
			});
	}

	public void HideBagUI()
	{
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
		mask.DOFade(0f, 0.2f);
		mask.gameObject.SetActive(false);
		container.DOScale(0f, 0.7f).SetEase(Ease.OutQuart).SetDelay(0.5f)
			.OnComplete(delegate
			{
				// The reset waits for the 0.7 s scale-out after its 0.5 s delay, so the slots
				// change only once the popup is hidden.
				for (int i = 0; i < 4; i++)
				{
					tool[i].gameObject.SetActive(true);
					part[i].gameObject.SetActive(false);
					m_Step[i] = false;
				}
			});
	}

	public void HideHandTip()
	{
		handTip.gameObject.SetActive(false);
	}

	public void CheckComplete()
	{
		for (int i = 0; i < 4; i++)
		{
			if (!m_Step[i])
			{
				return;
			}
		}
		bag.enabled = true;
		// The reward, the tick mark and the disabling of the tool and button happen only on the
		// first completion; later completions only close the popup again.
		if (!Level1SpaPageManager.Instance.STEP_5)
		{
			Level1SpaPageManager.Instance.quanpingParticle.Play();
			Level1SpaPageManager.Instance.STEP_5 = true;
			Level1SpaPageManager.Instance.CheckLevelComplete();
			Level1SpaPageManager.Instance.viewController.yes[4].gameObject.SetActive(true);
			dragTool.drager.enabled = false;
			AudioManager.Instance.PlaySoundEffect("UI/magic");
			btn.enabled = false;
		}
		StartCoroutine(Complete());
	}

	private IEnumerator Complete()
	{
		yield return new WaitForSeconds(1f);
		StopAllCoroutines();
		HideBagUI();
	}

	public void OnHoverBagZone(CollisionTriggerTool tool)
	{
		tool.enabled = false;
		tool.SetDragEnable(false);
		StartCoroutine(HoverBack(tool));
	}

	private void OnHoverBagZoneToolBack(UGUIDrag drager)
	{
		// Unsubscribing here makes the popup open once per hover, not on every later return tween.
		drager.OnTweenOverAction -= OnHoverBagZoneToolBack;
		BlockLayer.Remove();
		ShowBagUI();
	}

	private IEnumerator HoverBack(CollisionTriggerTool tool)
	{
		yield return new WaitForSeconds(0.1f);
		BlockLayer.Show("BlockLayer2");
		// Removing before adding keeps exactly one subscription even if the tool hovers again
		// before its return tween finishes.
		tool.drager.OnTweenOverAction -= OnHoverBagZoneToolBack;
		tool.drager.OnTweenOverAction += OnHoverBagZoneToolBack;
		tool.drager.BackPosition();
		tool.SetDragEnable();
		tool.enabled = true;
	}
}
