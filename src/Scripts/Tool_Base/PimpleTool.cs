/*
 * On hover, handles each collider that is still enabled and is listed in the tool's colliders. The
 * collider is disabled and destroyed, and the hover particle plays at its spot. Its sprite fades
 * out over half a second before the object is removed, and onPimpleRemoved fires once per pimple.
 */
using UnityEngine;
using UnityEngine.Events;

using DG.Tweening;

public class PimpleTool : CollisionTriggerTool {
    [Space]
    [Header("Pimple Tool")]
    public UnityEvent onPimpleRemoved = new UnityEvent();

    /*******
     * 碰到痘痘就去掉一颗：碰撞体立即失效，图片淡出后删除，每颗痘痘发一次事件
     */
    protected override void OnToolHover(Collider2D[] hoverObjs) {
        foreach(Collider2D hover in hoverObjs) {
            if(colliders == null || !hover.enabled || System.Array.IndexOf(colliders, hover) < 0) continue;

            // Disabling first means a collider reported again before Destroy takes effect fails
            // the enabled check and is not counted twice.
            hover.enabled = false;
            Destroy(hover);
            if(hoverParticle) {
                hoverParticle.transform.position = hover.transform.position;
                hoverParticle.Play();
            }
            SpriteRenderer sr = hover.GetComponent<SpriteRenderer>();
            if(sr) {
                sr.DOFade(0, 0.5f).OnComplete(() => {
                    Destroy(sr.gameObject);
                });
            } else {
                Destroy(hover.gameObject);
            }
            onPimpleRemoved.Invoke();
        }
    }
}
