// Stand-in for UnityEngine.UI (uGUI): graphics hold what they show; Button and Toggle answer the pointer events the host sends.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;

        /// <summary>Graphic requires a RectTransform: one added to a plain object gets it, as the editor does.</summary>
        public RectTransform rectTransform
        {
            get
            {
                // The RectTransform is added on the first read of this property, not when the
                // Graphic itself is added, as Unity's required component is. Until then, transform
                // may be a plain Transform.
                if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
                return (RectTransform)transform;
            }
        }
    }

    public partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        public Sprite sprite;

        /// <summary>Size of the sprite in canvas units (canvas reference pixels per unit 100).</summary>
        public void SetNativeSize()
        {
            if (sprite == null) return;
            float scale = sprite.pixelsPerUnit / 100f;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(sprite.rect.width / scale, sprite.rect.height / scale);
        }
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture;

        /// <summary>
        /// This uses the whole texture size. Unity scales the width and height by uvRect, which
        /// this stub lacks.
        /// </summary>
        public void SetNativeSize()
        {
            if (texture == null) return;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public partial class Text : MaskableGraphic
    {
        public string text = "";
    }

    public partial class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        /// <summary>The target graphic as an Image; unset, the Image on the same object (the editor's default).</summary>
        public Image image
        {
            // Reading this property stores the found Image in targetGraphic. Unity's getter only
            // casts targetGraphic and looks nothing up.
            get { if (targetGraphic == null) targetGraphic = GetComponent<Image>(); return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        /// <summary>
        /// Unity's check also honours CanvasGroup interactable flags, which this stub ignores.
        /// </summary>
        public bool IsInteractable() { return interactable; }
        protected bool IsActive() { return isActiveAndEnabled; }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public partial class Scrollbar : Selectable
    {
        float m_Size = 0.2f;

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
    }

    /// <summary>Normalized positions come from where content lies within the viewport (this object when unset), as in uGUI.</summary>
    public partial class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;

        RectTransform ViewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        void GetBounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            Rect v = ViewRect.rect;
            viewMin = axis == 0 ? v.xMin : v.yMin;
            viewSize = axis == 0 ? v.width : v.height;
            contentMin = viewMin;
            contentSize = 0;
            if (content == null) return;
            Rect c = content.rect;
            Vector3 min = ViewRect.InverseTransformPoint(content.TransformPoint(new Vector3(c.xMin, c.yMin, 0)));
            Vector3 max = ViewRect.InverseTransformPoint(content.TransformPoint(new Vector3(c.xMax, c.yMax, 0)));
            float a = axis == 0 ? min.x : min.y, b = axis == 0 ? max.x : max.y;
            contentMin = Mathf.Min(a, b);
            contentSize = Mathf.Abs(b - a);
        }

        float GetNormalizedPosition(int axis)
        {
            float viewMin, viewSize, contentMin, contentSize;
            GetBounds(axis, out viewMin, out viewSize, out contentMin, out contentSize);
            if (contentSize - viewSize < 0.001f) return viewMin > contentMin ? 1 : 0;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (content == null) return;
            float viewMin, viewSize, contentMin, contentSize;
            GetBounds(axis, out viewMin, out viewSize, out contentMin, out contentSize);
            float offset = viewMin - value * (contentSize - viewSize) - contentMin;
            Vector2 pos = content.anchoredPosition;
            if (axis == 0) pos.x += offset; else pos.y += offset;
            content.anchoredPosition = pos;
        }
    }
}
