/*
 * Removes hovered objects showing the douYin sprite by dropping their collider at once, then
 * fading them out and destroying them.
 */
using UnityEngine;

using DG.Tweening;

public class CottonSwabTool : CollisionTriggerTool {
	public Sprite douYin;

	protected override void OnToolHover(Collider2D[] hoverObjs) {
		foreach(Collider2D hover in hoverObjs) {
            SpriteRenderer sr = hover.GetComponent<SpriteRenderer>();
            if(sr.sprite == douYin) {
                // Destroys only the Collider2D component, so the object stops being hovered while
                // its fade plays.
                Destroy(hover);
                FadeOutDou(sr);
            }
        }
	}

    private void FadeOutDou(SpriteRenderer sr) {
        sr.DOFade(0, 1).SetDelay(0.25f).OnComplete(() => {
            Destroy(sr.gameObject);
        });
    }
}
