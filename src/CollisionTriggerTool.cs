/*
 * Turns a drag into hit detection against a set of 2D colliders. Start tells the drag component to
 * report hovers by calling OnToolHover and OnToolHoverOut by name, and switches the colliders off.
 * OnDragToolBegin switches them on and OnDragToolEnd switches them off again, so the colliders are
 * enabled only between a drag's begin and end. Each match stores the hit collider, starts the
 * hover particle and raises onHoverCollisionsEvt. With sendHoverEvtOnce the event fires at most
 * once per drag, because m_sendCount is reset on every drag begin.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CollisionTriggerTool : BaseTool {
    [Header("Collision Trigger Tool")]
    public bool sendHoverEvtOnce = false;
    public Collider2D[] colliders;
    public Transform collidersContainer;
    public ParticleSystem dragingParticle;
    public ParticleSystem hoverParticle;

    protected int m_sendCount = 0;
    private Collider2D m_currentCollider;
    [SerializeField]
    protected UnityEvent m_onHoverCollisions = new UnityEvent();

    public Collider2D currentCollider {
        get {
            return m_currentCollider;
        }
    }

    public UnityEvent onHoverCollisionsEvt {
        get {
            return m_onHoverCollisions;
        }
    }

    protected override void Start() {
        base.Start();
        if(m_drag) {
            m_drag.sendHoverEvent = true;
            // These strings must match the hover method names below; renaming OnToolHover or
            // OnToolHoverOut breaks the link to the drag component.
            m_drag.onHoverMethodName = "OnToolHover";
            m_drag.onHoverOutMethodName = "OnToolHoverOut";
        }

        if(collidersContainer != null) {
            // A container overrides any colliders assigned in the inspector with every Collider2D
            // found under it.
            colliders = collidersContainer.GetComponentsInChildren<Collider2D>();
        }
        if(colliders != null) {
            foreach(Collider2D col in colliders) {
                if(col)
                    col.enabled = false;
            }
        }
    }

	#region hover main program

    protected virtual void OnToolHover(Collider2D[] hoverObjs) {
        if(sendHoverEvtOnce && m_sendCount > 0) return;

        if(colliders != null && colliders.Length > 0) {
            bool hasCollider = false;
            foreach(Collider2D hover in hoverObjs) {
                foreach(Collider2D col in colliders) {
                    // The first hover object, in hoverObjs order, that is one of colliders becomes
                    // currentCollider; later matches in the same call only keep hasCollider true.
                    if(hover == col) {
                        if(!hasCollider)
                            m_currentCollider = hover;
                        hasCollider = true;
                    }
                }
            }

            if(hasCollider) {
                if(hoverParticle && !hoverParticle.isPlaying) {
                    hoverParticle.Play();
                }

                m_sendCount++;
                m_onHoverCollisions.Invoke();
            }
        }
    }

    protected virtual void OnToolHoverOut() {
        if(hoverParticle) {
            hoverParticle.Stop();
        }
    }

	#endregion

    protected override void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolBegin(drag, eventData);
        if(colliders != null && colliders.Length > 0) {
            if(colliders != null) {
                foreach(Collider2D col in colliders) {
                    if(col)
                        col.enabled = true;
                }
            }
        }
        if(dragingParticle) {
			dragingParticle.Play();
        }
        m_sendCount = 0;
    }

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolEnd(drag, eventData);
        if(colliders != null && colliders.Length > 0) {
            if(colliders != null) {
                foreach(Collider2D col in colliders) {
                    if(col)
                        col.enabled = false;
                }
            }
        }
        if(dragingParticle) {
			dragingParticle.Stop();
        }
        if(hoverParticle && hoverParticle.isPlaying) {
            hoverParticle.Stop();
        }
        m_OnToolEnd.Invoke();
    }

    public override void ResetStatus() {
        if(!keepStatus) {
            foreach(Collider2D col in colliders) {
                if(col)
                    col.enabled = false;
            }
        }
        m_sendCount = 0;
    }

    private void OnDisable() {
        // Runs the full end path with null drag and event data, so colliders, particles and
        // m_OnToolEnd are handled as on release when the component is disabled.
        OnDragToolEnd(null, null);
    }

    public override void InitStatus() {
        
    }
}
