// Stand-in for Unity (stubs/): Selectable, Button, ColorBlock, ScrollRect. No transitions or scrolling.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier;

        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }

        internal static ColorBlock Default => new ColorBlock
        {
            m_DisabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f),
            m_ColorMultiplier = 1f,
        };
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.Default;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        internal bool IsActiveAndInteractable() => isActiveAndEnabled && m_Interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>Invokes onClick only while the button is active, enabled and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // eventData and CanvasGroups are ignored here; Unity also requires a left click and
            // interactable groups.
            if (!IsActiveAndInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;

        public RectTransform content { get => m_Content; set => m_Content = value; }
    }
}
