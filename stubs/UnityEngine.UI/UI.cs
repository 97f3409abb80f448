// Stand-in for UnityEngine.UI (graphics, selectables, scroll rect, layout and scaler data) and UnityEngine.Canvas, headless.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        /// <summary>
        /// Does nothing here; Unity's clears its buffered vertices and indices.
        /// </summary>
        public void Clear() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        /// <summary>
        /// Empty here, so no rebuild follows a change. In Unity these mark the graphic for a
        /// material or mesh rebuild.
        /// </summary>
        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = sprite.textureRect.size;
        }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Only the flag here; Unity's also returns false when a parent CanvasGroup blocks
        /// interaction.
        /// </summary>
        public virtual bool IsInteractable() { return interactable; }
        // Pressing a selectable only changes its look in Unity; taking the events keeps them from bubbling further up.
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        ToggleGroup m_Group;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                bool inGroup = m_Group != null && IsActive();
                if (!value && inGroup && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
                m_IsOn = value;
                if (value && inGroup) m_Group.TurnOthersOff(this);
                onValueChanged.Invoke(value);
            }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.Unregister(this);
                m_Group = value;
                if (m_Group != null && IsActive()) m_Group.Register(this);
            }
        }

        void OnEnable() { if (m_Group != null) m_Group.Register(this); }
        void OnDisable() { if (m_Group != null) m_Group.Unregister(this); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized] List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        internal void Register(Toggle t)
        {
            if (!m_Toggles.Contains(t)) m_Toggles.Add(t);
            if (t.isOn) TurnOthersOff(t);
        }
        internal void Unregister(Toggle t) { m_Toggles.Remove(t); }
        internal bool AnyOtherOn(Toggle t) { return m_Toggles.Exists(o => o != t && o.isOn); }
        internal void TurnOthersOff(Toggle t)
        {
            foreach (var o in m_Toggles.ToArray())
                if (o != t && o.isOn) o.isOn = false;
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        public Text textComponent { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        int m_Value;
        List<OptionData> m_Options = new List<OptionData>();
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        // As in Unity: a value other than the current one is clamped to the options and reported, even if it clamps back.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>
        /// Only appends here; Unity's also calls RefreshShownValue to update the caption.
        /// </summary>
        public void AddOptions(List<string> texts)
        {
            foreach (var t in texts) m_Options.Add(new OptionData(t));
        }
    }

    // Scrolls by moving content inside viewport; onValueChanged reports moves in LateUpdate, as Unity does.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        Vector2 m_PrevPosition, m_DragStart, m_ContentStart;

        RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
        }
        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(0, value); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(1, value); } }

        // The content's rect in the viewport's space: min corner and size on the axis.
        void ContentBounds(int axis, out float min, out float size)
        {
            Rect r = content.rect;
            Vector3 a = viewRect.InverseTransformPoint(content.TransformPoint(new Vector3(r.xMin, r.yMin, 0)));
            Vector3 b = viewRect.InverseTransformPoint(content.TransformPoint(new Vector3(r.xMax, r.yMax, 0)));
            float av = axis == 0 ? a.x : a.y, bv = axis == 0 ? b.x : b.y;
            min = Mathf.Min(av, bv);
            size = Mathf.Abs(bv - av);
        }

        float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            Rect view = viewRect.rect;
            ContentBounds(axis, out float min, out float size);
            float viewMin = axis == 0 ? view.xMin : view.yMin, viewSize = axis == 0 ? view.width : view.height;
            if (size <= viewSize + 0.0001f) return viewMin > min + 0.0001f ? 1f : 0f;
            return (viewMin - min) / (size - viewSize);
        }

        void SetNormalized(int axis, float value)
        {
            if (content == null) return;
            Rect view = viewRect.rect;
            ContentBounds(axis, out float min, out float size);
            float viewMin = axis == 0 ? view.xMin : view.yMin, viewSize = axis == 0 ? view.width : view.height;
            float shift = viewMin - value * (size - viewSize) - min;
            if (Mathf.Abs(shift) < 0.0001f) return;
            MoveContent(axis == 0 ? new Vector3(shift, 0, 0) : new Vector3(0, shift, 0));
        }

        // Moves content by d, given in the viewport's space.
        void MoveContent(Vector3 d)
        {
            Vector3 w0 = viewRect.TransformPoint(Vector3.zero), w1 = viewRect.TransformPoint(d);
            Transform p = content.parent;
            content.localPosition += p != null ? p.InverseTransformPoint(w1) - p.InverseTransformPoint(w0) : w1 - w0;
        }

        Vector2 ScreenToView(PointerEventData e, Vector2 screen)
        {
            Vector3 world = e.enterEventCamera != null ? e.enterEventCamera.ScreenToWorldPoint(screen) : (Vector3)screen;
            return viewRect.InverseTransformPoint(world);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (content == null) return;
            m_DragStart = ScreenToView(eventData, eventData.pressPosition);
            m_ContentStart = ViewPosition();
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content == null) return;
            Vector2 target = m_ContentStart + (ScreenToView(eventData, eventData.position) - m_DragStart), now = ViewPosition();
            MoveContent(new Vector3(horizontal ? target.x - now.x : 0, vertical ? target.y - now.y : 0, 0));
            // Clamped movement: the content never leaves the viewport's range.
            if (horizontal) SetNormalized(0, Mathf.Clamp01(GetNormalized(0)));
            if (vertical) SetNormalized(1, Mathf.Clamp01(GetNormalized(1)));
        }

        /// <summary>
        /// Empty, with no inertia, so the content stays where the last drag left it; Unity's
        /// ScrollRect by default keeps it gliding after release.
        /// </summary>
        public virtual void OnEndDrag(PointerEventData eventData) { }

        Vector2 ViewPosition() { return viewRect.InverseTransformPoint(content.position); }

        void OnEnable() { if (content != null) m_PrevPosition = content.localPosition; }

        void LateUpdate()
        {
            if (content == null) return;
            Vector2 pos = content.localPosition;
            if (pos == m_PrevPosition) return;
            m_PrevPosition = pos;
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
    }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }
}
