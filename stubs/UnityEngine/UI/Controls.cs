// Stand-in for the uGUI controls: Selectable, Button, Slider, Toggle, InputField, Scrollbar and ScrollRect; they hold
// their values and raise their events as Unity does (onValueChanged only when the value changes).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
        };
    }

    public class Selectable : Behaviour
    {
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        public Image image
        {
            // Falls back to the Image on the same object, unlike Unity, whose image is only the
            // target graphic cast to Image, and null when it is not one.
            get => m_TargetGraphic as Image ?? GetComponent<Image>();
            set => m_TargetGraphic = value;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        float m_Value;
        float m_MinValue;
        float m_MaxValue = 1f;

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>
        /// Setting this does not round the current value, unlike Unity, which applies it to the
        /// value at once and raises onValueChanged if that changes it.
        /// </summary>
        public bool wholeNumbers { get; set; }

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        void Set(float input, bool notify)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (wholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            if (newValue == m_Value)
            {
                return;
            }
            m_Value = newValue;
            if (notify)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();
        bool m_IsOn;

        public ToggleEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    m_OnValueChanged.Invoke(value);
                }
            }
        }

    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] Text m_TextComponent;
        string m_Text = "";

        public OnChangeEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public SubmitEvent onEndEdit
        {
            get => m_OnEndEdit;
            set => m_OnEndEdit = value;
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set => m_Placeholder = value;
        }

        public Text textComponent
        {
            get => m_TextComponent;
            set => m_TextComponent = value;
        }

        public int characterLimit { get; set; }

        [field: NonSerialized] public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set
            {
                string newText = value ?? "";
                if (characterLimit > 0 && newText.Length > characterLimit)
                {
                    newText = newText.Substring(0, characterLimit);
                }
                if (newText == m_Text)
                {
                    return;
                }
                m_Text = newText;
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = newText;
                }
                m_OnValueChanged.Invoke(newText);
            }
        }

        /// <summary>
        /// Focus is given at once whatever the field's state, unlike Unity, which activates an
        /// active, interactable field only on its next update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField()
        {
            if (isFocused)
            {
                isFocused = false;
                m_OnEndEdit.Invoke(m_Text);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();
        float m_Value;

        public ScrollEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public float size { get; set; } = 0.2f;

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp01(value);
                if (v != m_Value)
                {
                    m_Value = v;
                    m_OnValueChanged.Invoke(v);
                }
            }
        }
    }

    public class ScrollRect : Behaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        float vertical = 1f;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set => m_VerticalScrollbar = value;
        }

        /// <summary>
        /// The value is only stored, clamped to 0..1, and passed to the scrollbar; the content does
        /// not move. Unity instead derives it from the content's position in the viewport and moves
        /// the content when it is set.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get => vertical;
            set
            {
                vertical = Mathf.Clamp01(value);
                if (m_VerticalScrollbar != null)
                {
                    m_VerticalScrollbar.value = vertical;
                }
            }
        }

    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }
}
