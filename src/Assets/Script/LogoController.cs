/*
 * Plays a squash-and-stretch scale bounce on the logo when it is clicked.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class LogoController : MonoBehaviour, IPointerClickHandler
{
	private float m_scale;

	private void Start()
	{
		m_scale = transform.localScale.x;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// The component stays disabled until the sequence completes, so clicks in between start no
		// overlapping bounce.
		enabled = false;
		AudioManager.Instance.PlayMusic("Home/breakup", 1f);
		Sequence sequence = DOTween.Sequence();
		// With m_scale 1, the logo scales to (1.05, 0.95), then (0.95, 1.05), then back to 1 over
		// 0.5 seconds.
		sequence.Append(transform.DOScale(new Vector3(m_scale + 0.05f, m_scale - 0.05f, 1f), 0.15f));
		sequence.Append(transform.DOScale(new Vector3(m_scale - 0.05f, m_scale + 0.05f, 1f), 0.2f));
		sequence.Append(transform.DOScale(new Vector3(m_scale, m_scale, 1f), 0.15f));
		sequence.Play();
		sequence.OnComplete(delegate
		{
			enabled = true;
		});
	}
}
