using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ScribbleCleanTool : BaseTool {
    [Space]
    [Header("Scribble Clean Tool")]
    public RenderTexturePainter painterCanvas;
    public ParticleSystem dragingParticle;
    public float completeRate = 0.9f;
    public float completePecent;

    public UnityEvent onCleanComplete;

    private PaintCompleteChecker m_checker;
    private bool m_isComplete = false;

    protected override void Start() {
        base.Start();
        m_checker = painterCanvas.GetComponent<PaintCompleteChecker>();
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
        if(m_isComplete || !painterCanvas || !painterCanvas.isInited) return;

        Transform triggerPos = m_drag.triggerPos != null ? m_drag.triggerPos : m_drag.dragTarget;
        Vector3 pos = Camera.main.WorldToScreenPoint(triggerPos.position);
        painterCanvas.Drawing(pos, null);
        if(m_checker) {
            m_checker.Drawing(pos);
            completePecent = Mathf.Min(1, m_checker.Progress / completeRate);
            if(completePecent >= 1) {
                m_isComplete = true;
                onCleanComplete.Invoke();
            }
        }
    }

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolEnd(drag, eventData);
        if(painterCanvas && painterCanvas.isInited) {
            painterCanvas.EndDraw();
        }
        if(m_checker) {
            m_checker.EndDraw();
        }
        m_OnToolEnd.Invoke();
    }

    protected override void OnDragToolTweenOver(UGUIDrag drag) {
        base.OnDragToolTweenOver(drag);
        if(dragingParticle) {
            dragingParticle.Stop();
        }
    }

    #endregion
}
