/*
 * Runs a nine-slot cake-decorating popup, opened the same way as the bag: a hover over the cake
 * zone sends the tool back and opens the popup when the tool's return tween ends. Tools are
 * revealed in a chain. When a placed tool's drag ends, UnlockButton hides that tool's group and
 * shows the next groups. When all nine slots are marked, the page's step 6 is granted the first
 * time and the popup closes after a second. Closing hides every group except the first, so the
 * chain restarts from tool 0.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Level1CakeController : MonoBehaviour
{
	[Space]
	public RectTransform container;

	public Image mask;

	/// <summary>
	/// part and tool are paired by index, and each needs at least nine entries, one per slot.
	/// </summary>
	public RectTransform[] part;

	public RectTransform[] tool;

	public Button btn;

	public CollisionTriggerTool dragTool;

	private int m_Count;

	public Transform handTip;

	/// <summary>
	/// One flag per cake slot; all nine must be set before CheckComplete goes on.
	/// </summary>
	private bool[] m_Step = new bool[9];

	public void Init()
	{
		AudioManager.Instance.PlaySoundEffect("lv1/GlassCrackCrunch1");
	}

	public void OnPutInPlate(int index)
	{
		tool[index].gameObject.SetActive(false);
		part[index].gameObject.SetActive(true);
		m_Step[index] = true;
		CheckComplete();
	}

	public void OnToolEnd(int index)
	{
		UnlockButton(index);
	}

	public void UnlockButton(int index)
	{
		// This acts only after OnPutInPlate has hidden the tool. As traced: placing tool 0 opens
		// groups 1 and 2, tool 1 opens 3 and 4, tool 4 opens 5 and 6, and tool 5 opens 7 and 8.
		// Tools 2, 3, 6, 7 and 8 only close their own group.
		if (!tool[index].gameObject.activeSelf)
		{
			tool[index].parent.gameObject.SetActive(false);
			if (index == 0)
			{
				tool[1].parent.gameObject.SetActive(true);
				tool[2].parent.gameObject.SetActive(true);
			}
			else if (index == 1)
			{
				tool[3].parent.gameObject.SetActive(true);
				tool[4].parent.gameObject.SetActive(true);
			}
			else if (index == 4)
			{
				tool[5].parent.gameObject.SetActive(true);
				tool[6].parent.gameObject.SetActive(true);
			}
			else if (index == 5)
			{
				tool[7].parent.gameObject.SetActive(true);
				tool[8].parent.gameObject.SetActive(true);
			}
		}
	}

	public void ShowCakeUI()
	{
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
		mask.gameObject.SetActive(true);
		mask.DOFade(0.4f, 0.2f);
		container.DOScale(1f, 0.7f).SetEase(Ease.OutQuart).SetDelay(0.5f)
			.OnComplete(delegate
			{
				handTip.gameObject.SetActive(true);
				CancelInvoke("HideHandTip");
				Invoke("HideHandTip", 3f);
			});
	}

	public void HideCakeUI()
	{
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
		mask.DOFade(0f, 0.2f);
		mask.gameObject.SetActive(false);
		container.DOScale(0f, 0.7f).SetEase(Ease.OutQuart).SetDelay(0.5f)
			.OnComplete(delegate
			{
				// Every group is hidden and every flag cleared first, then only tool 0's group is
				// shown again, which is the start of the unlock chain.
				for (int i = 0; i < 9; i++)
				{
					tool[i].gameObject.SetActive(true);
					part[i].gameObject.SetActive(false);
					tool[i].parent.gameObject.SetActive(false);
					m_Step[i] = false;
				}
				tool[0].parent.gameObject.SetActive(true);
			});
	}

	public void HideHandTip()
	{
		handTip.gameObject.SetActive(false);
	}

	public void CheckComplete()
	{
		for (int i = 0; i < 9; i++)
		{
			if (!m_Step[i])
			{
				return;
			}
		}
		// Only the first full plate sets step 6, plays the effects and disables the drag tool and
		// button; later completions only close the popup.
		if (!Level1SpaPageManager.Instance.STEP_6)
		{
			Level1SpaPageManager.Instance.quanpingParticle.Play();
			Level1SpaPageManager.Instance.STEP_6 = true;
			Level1SpaPageManager.Instance.CheckLevelComplete();
			Level1SpaPageManager.Instance.viewController.yes[5].gameObject.SetActive(true);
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
		HideCakeUI();
	}

	public void OnHoverCakeZone(CollisionTriggerTool tool)
	{
		tool.enabled = false;
		tool.SetDragEnable(false);
		StartCoroutine(HoverBack(tool));
	}

	private void OnHoverCakeZoneToolBack(UGUIDrag drager)
	{
		drager.OnTweenOverAction -= OnHoverCakeZoneToolBack;
		BlockLayer.Remove();
		ShowCakeUI();
	}

	private IEnumerator HoverBack(CollisionTriggerTool tool)
	{
		yield return new WaitForSeconds(0.1f);
		BlockLayer.Show("BlockLayer2");
		// Removing before adding prevents a duplicate handler, so one return tween opens the popup
		// only once.
		tool.drager.OnTweenOverAction -= OnHoverCakeZoneToolBack;
		tool.drager.OnTweenOverAction += OnHoverCakeZoneToolBack;
		tool.drager.BackPosition();
		tool.SetDragEnable();
		tool.enabled = true;
	}
}
