/*
 * Drag tool that paints on a RenderTexturePainter at the tool's trigger point. It feeds the same
 * screen point to an optional PaintCompleteChecker on the painter, and raises onScribbleComplete
 * once, when the checker's progress reaches completeRate. Ending the drag ends the stroke on both
 * the painter and the checker.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ScribbleTool : BaseTool {
    [Space]
    [Header("Scribble Tool")]
    public RenderTexturePainter painterCanvas;
    public float completeRate = 0.9f;
    public float completePecent;

    public UnityEvent onScribbleComplete;

    private PaintCompleteChecker m_checker;
    private bool m_isComplete = false;

    protected override void Start() {
        base.Start();
        m_checker = painterCanvas.GetComponent<PaintCompleteChecker>();
    }

    /*******
     * 按下开始涂抹
     * 拖动时在画布上涂画，画满 completeRate 后发完成事件（只发一次）
     */
    protected override void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolBegin(drag, eventData);
        m_OnToolStart.Invoke();
    }

    protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragTool(drag, eventData);
        // While the painter is not ready, the whole step is skipped, the checker included.
        if(!painterCanvas.isInited) return;

        // Paints where triggerPos sits if it is set, else at the dragged object, projected through
        // the main camera.
        Transform triggerPos = m_drag.triggerPos != null ? m_drag.triggerPos : m_drag.dragTarget;
        Vector3 pos = Camera.main.WorldToScreenPoint(triggerPos.position);
        painterCanvas.Drawing(pos, null);
        if(m_checker) {
            m_checker.Drawing(pos);
            // Scales progress so completeRate counts as full: with completeRate 0.9 and Progress
            // 0.45 this gives 0.5; Progress 0.9 or more is clamped to 1.
            completePecent = Mathf.Min(1, m_checker.Progress / completeRate);
            if(!m_isComplete && completePecent >= 1) {
                m_isComplete = true;
                OnComplete();
            }
        }
    }

    protected virtual void OnComplete() {
        onScribbleComplete.Invoke();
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

    public static void DisableCurrentScribbleTool() {
        // Only a current tool that is a ScribbleTool is reset and cleared; a current tool of any
        // other kind is left as it is.
        if(BaseTool.currentTool != null && (BaseTool.currentTool as ScribbleTool) != null) {
            BaseTool.currentTool.ResetAnim();
            BaseTool.currentTool = null;
        }
    }
}
