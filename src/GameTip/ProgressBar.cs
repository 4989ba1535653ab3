/*
 * Setting progress clamps it to 0..1, slides bar to 335 times the value and tweens probar's width.
 * It also restarts the lights sweep from -270 to 270 once the lights reach the right end.
 */
using UnityEngine;
using DG.Tweening;

public class ProgressBar : MonoBehaviour
{
	public RectTransform bar;
	public RectTransform lights;
	public RectTransform probar;
	const float Light_POS = 270;
	const float BAR_POS = 335;
	const float MIN_Pro = 30;
	const float MAX_pro = 367;
	private float m_Progress = 0f;
	public float progress
	{
		set
		{
			m_Progress = value;
			m_Progress = Mathf.Clamp01(m_Progress);
			if (lights.anchoredPosition.x >= 269)
			{
				DOTween.Kill(lights);
				lights.anchoredPosition = new Vector2(-Light_POS, lights.anchoredPosition.y);
				lights.DOAnchorPosX(Light_POS, 0.5f).SetDelay(1);
			}
			DOTween.Kill(bar);
			bar.DOAnchorPosX(BAR_POS * m_Progress, 0.15f);
			// For example, 0.5 gives 198.5, which is above 183.5, so 15 is taken off to give
			// 183.5; 0 gives 15, which is then clamped up to 30.
			float probarSizeX = MAX_pro * m_Progress + 15;
			if (probarSizeX > MAX_pro / 2)
			{
				probarSizeX = probarSizeX - 15;
			}
			Vector2 size = new Vector2(Mathf.Clamp(probarSizeX, MIN_Pro, MAX_pro), probar.sizeDelta.y);
			probar.DOSizeDelta(size, 0.15f);
		}
		get
		{
			return m_Progress;
		}
	}
}
