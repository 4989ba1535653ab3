using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class LogoController : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	private float m_sc;

	private void Start()
	{
		m_sc = base.transform.localScale.x;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		base.enabled = false;
		AudioManager.Instance.PlayMusic("Home/breakup", 1f);
		Sequence sequence = DOTween.Sequence();
		sequence.Append(base.transform.DOScale(new Vector3(m_sc + 0.05f, m_sc - 0.05f, 1f), 0.15f));
		sequence.Append(base.transform.DOScale(new Vector3(m_sc - 0.05f, m_sc + 0.05f, 1f), 0.2f));
		sequence.Append(base.transform.DOScale(new Vector3(m_sc, m_sc, 1f), 0.15f));
		sequence.Play();
		sequence.OnComplete(delegate
		{
			base.enabled = true;
		});
	}
}
