/*
 * When the dragged tool hovers a collider that has no children, it attaches an eye mask sprite to
 * that target, hides the target, fades the tool image, turns off dragging and raises
 * OnDropEyeMask. Each mask it places is kept in a list, so ResetStatus can fade the masks away
 * unless keepStatus is set.
 */
using UnityEngine;
using UnityEngine.Events;

using System.Collections.Generic;

using DG.Tweening;

public class EyeMaskTool : CollisionTriggerTool {
    public UnityEvent OnDropEyeMask = new UnityEvent();

    private List<SpriteRenderer> eyeMasks = new List<SpriteRenderer>();

	protected override void OnToolHover(Collider2D[] hoverObjs) {
        foreach(Collider2D hover in hoverObjs) {
            // A target that already has a child is skipped, and the loop stops after the first
            // target it masks.
            if(hover.transform.childCount == 0) {
                GameObject eye_mask = new GameObject("eye_mask");
                SpriteRenderer sr = eye_mask.AddComponent<SpriteRenderer>();
                sr.sprite = tool_used_sprite;
                sr.sortingOrder = 21;
                eye_mask.transform.parent = hover.transform;
                eye_mask.transform.localScale = Vector3.one;
                eye_mask.transform.localPosition = Vector3.zero;
                eyeMasks.Add(sr);

                tool_default_Image.DOFade(0, 1);
                SetDragEnable(false);

                // With both the collider and the sprite disabled, only the mask shows and the
                // target gets no more hovers.
                hover.enabled = false;
                OnDropEyeMask.Invoke();
                hover.GetComponent<SpriteRenderer>().enabled = false;
                break;
            }
        }
	}

    public override void ResetStatus () {
        base.ResetStatus();
        if(!keepStatus) {
            for(int i = 0; i < eyeMasks.Count; i++) {
                FadeOutEyeMask(eyeMasks[i]);
            }
            // The list is cleared once the fades start, and each tween destroys its own mask
            // object when it ends.
            eyeMasks.Clear();
        }
    }

    private void FadeOutEyeMask(SpriteRenderer sr) {
        sr.DOFade(0, 0.5f).OnComplete(() => {
            Destroy(sr.gameObject);
        });
    }
}
