/*
 * Washes away foam added by FoamTool instances. Starting a drag plays the shower particle and
 * drops any active FoamTool as the current tool. Each drag step then removes foam within the
 * drag's trigger radius from every listed FoamTool.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class FoamCleanTool : BaseTool {
    [Space]
    [Header("Foam Clean Tool")]
    public ParticleSystem showerParticle;
    public FoamTool[] foamTools;

    public UnityEvent onCleanComplete;

    protected override void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolBegin(drag, eventData);
        if(showerParticle) {
            showerParticle.Play();
        }
        FoamTool.DisableCurrentFoamTool();
        m_OnToolStart.Invoke();
    }

    protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragTool(drag, eventData);
        // The totals before and after removal are compared below to detect the step that clears
        // the last foam.
        int foamCountBefore = 0;
        for(int i = 0; i < foamTools.Length; i++) {
            foamCountBefore += foamTools[i].foamCount;
        }

        for(int i = 0; i < foamTools.Length; i++) {
            foamTools[i].RemoveFoam(m_drag.triggerPos.position, drag.triggerRadius);
        }

        int foamCountAfter = 0;
        for(int i = 0; i < foamTools.Length; i++) {
            foamCountAfter += foamTools[i].foamCount;
        }

        // Fires only on the step that removes the last foam, e.g. 3 before and 0 after; 0 before
        // and 0 after does not fire, so an already cleared board does not repeat the event.
        if(foamCountBefore > 0 && foamCountAfter == 0) {
            onCleanComplete.Invoke();
        }
    }

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolEnd(drag, eventData);
        m_OnToolEnd.Invoke();
    }

    protected override void OnDragToolTweenOver(UGUIDrag drag) {
        base.OnDragToolTweenOver(drag);
        if(showerParticle) {
            showerParticle.Stop();
        }
    }

    public override void ResetStatus() {
        
    }

    public override void InitStatus() {
        
    }

    private void OnDisable() {
        // Disabling the component mid-drag still runs the end path and raises m_OnToolEnd.
        OnDragToolEnd(m_drag, null);
    }
}
