/*
 * Erases on one or more RenderTexturePainter canvases while dragging. Each drag step feeds the
 * screen position of the drag's trigger point to every initialized painter, and release ends their
 * strokes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EarserTool : BaseTool {
    [Space]
    [Header("Earser Tool")]
    public RenderTexturePainter[] painterCanvas;
    public ParticleSystem dragingParticle;

    protected override void Start() {
        base.Start();
    }

    #region drag main program

    protected override void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolBegin(drag, eventData);
        if(dragingParticle) {
			dragingParticle.Play();
        }
        m_OnToolStart.Invoke();
    }

	protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragTool(drag, eventData);
        // Falls back to the drag target when no separate trigger point is set; Camera.main
        // converts the position to screen space for Drawing.
        Transform triggerPos = m_drag.triggerPos != null ? m_drag.triggerPos : m_drag.dragTarget;
        foreach(RenderTexturePainter painter in painterCanvas) {
            if(painter.isInited) {
                painter.Drawing(Camera.main.WorldToScreenPoint(triggerPos.position), null);
            }
        }
	}

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolEnd(drag, eventData);

        foreach(RenderTexturePainter painter in painterCanvas) {
            if(painter.isInited) {
                painter.EndDraw();
            }
        }
        m_OnToolEnd.Invoke();
    }
    
    protected override void OnDragToolTweenOver(UGUIDrag drag) {
        base.OnDragToolTweenOver(drag);
        // The dragging particle keeps playing after release and stops only when the tween-over
        // callback arrives.
        if(dragingParticle) {
            dragingParticle.Stop();
        }
    }

	#endregion

    public override void ResetStatus() {
    }

    public override void InitStatus() {
        
    }
}
