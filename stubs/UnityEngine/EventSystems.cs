// Stand-in for UnityEngine.EventSystems: the handler interfaces and PointerEventData, sent by the host acting as the EventSystem.
using System;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public partial class BaseEventData { }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0 }

        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public InputButton button = InputButton.Left;
        public bool dragging;

        internal GameObject m_over, m_press, m_drag;
        internal bool m_eligibleForClick;
    }
}

namespace UnityEngine
{
    /// <summary>The host as the EventSystem: it names the object the pointer ray hit (no raycasting here) and sends
    /// the events as the StandaloneInputModule does: press, drag past a 10 px threshold, release and click.</summary>
    public static partial class Host
    {
        const float k_dragThreshold = 10f;

        /// <summary>Presses the left pointer on <paramref name="over"/> (at its main-camera screen point unless given).</summary>
        public static PointerEventData PointerDown(GameObject over, Vector2? position = null)
        {
            Vector2 pos = position ?? ScreenPointOf(over);
            PointerEventData data = new PointerEventData { position = pos, pressPosition = pos, m_over = over, m_eligibleForClick = true };
            Input.mousePosition = pos;
            Input.SetMouseButton(0, true);
            if (over == null || !over.activeInHierarchy) return data;
            data.m_press = ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(data)) ?? GetEventHandler<IPointerClickHandler>(over);
            data.m_drag = GetEventHandler<IDragHandler>(over);
            return data;
        }

        /// <summary>Moves the pressed pointer: begins the drag once past the threshold, then drags.</summary>
        public static void PointerMove(PointerEventData data, Vector2 position)
        {
            data.delta = position - data.position;
            data.position = position;
            Input.mousePosition = position;
            if (data.delta == Vector2.zero || data.m_drag == null) return;
            if (!data.dragging && (position - data.pressPosition).sqrMagnitude >= k_dragThreshold * k_dragThreshold)
            {
                Execute<IBeginDragHandler>(data.m_drag, h => h.OnBeginDrag(data));
                data.dragging = true;
            }
            if (!data.dragging) return;
            if (data.m_press != data.m_drag)
            {
                Execute<IPointerUpHandler>(data.m_press, h => h.OnPointerUp(data));
                data.m_eligibleForClick = false;
                data.m_press = null;
            }
            Execute<IDragHandler>(data.m_drag, h => h.OnDrag(data));
        }

        /// <summary>Releases the pointer over <paramref name="over"/> (the pressed object unless given): up, click when
        /// released on what was pressed and not dragged away, end of drag.</summary>
        public static void PointerUp(PointerEventData data, GameObject over = null)
        {
            over = over ?? data.m_over;
            Input.SetMouseButton(0, false);
            Execute<IPointerUpHandler>(data.m_press, h => h.OnPointerUp(data));
            GameObject clickHandler = over != null && over.activeInHierarchy ? GetEventHandler<IPointerClickHandler>(over) : null;
            if (data.m_press != null && data.m_press == clickHandler && data.m_eligibleForClick)
                Execute<IPointerClickHandler>(data.m_press, h => h.OnPointerClick(data));
            if (data.m_drag != null && data.dragging) Execute<IEndDragHandler>(data.m_drag, h => h.OnEndDrag(data));
            data.dragging = false;
            data.m_press = data.m_drag = null;
        }

        /// <summary>A press and release on <paramref name="over"/>.</summary>
        public static void Click(GameObject over, Vector2? position = null) { PointerUp(PointerDown(over, position)); }

        /// <summary>Presses on <paramref name="over"/> at <paramref name="from"/>, moves to <paramref name="to"/> over
        /// <paramref name="frames"/> frames (one move then one Step each), and releases.</summary>
        public static void Drag(GameObject over, Vector2 from, Vector2 to, int frames = 10)
        {
            PointerEventData data = PointerDown(over, from);
            Step();
            for (int i = 1; i <= frames; i++)
            {
                PointerMove(data, Vector2.Lerp(from, to, (float)i / frames));
                Step();
            }
            PointerUp(data);
        }

        static Vector2 ScreenPointOf(GameObject go)
        {
            Camera cam = Camera.main;
            return go == null || cam == null ? Vector2.zero : (Vector2)cam.WorldToScreenPoint(go.transform.position);
        }

        static T[] Handlers<T>(GameObject go) where T : class
        {
            if (go == null) return new T[0];
            return go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled)).Cast<T>().ToArray();
        }

        static GameObject GetEventHandler<T>(GameObject go) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Length > 0) return t.gameObject;
            return null;
        }

        static void Execute<T>(GameObject go, Action<T> call) where T : class
        {
            foreach (T h in Handlers<T>(go)) call(h);
        }

        static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class
        {
            GameObject handler = GetEventHandler<T>(go);
            Execute(handler, call);
            return handler;
        }
    }
}
