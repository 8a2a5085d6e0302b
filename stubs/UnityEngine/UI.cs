// Stand-in for Unity's UnityEngine.UI components: plain state holders; Slider and Dropdown keep Unity's value rules and events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Slider clamps its value between minValue and maxValue in either order, and setting either
    /// bound clamps the current value again; Dropdown clamps its value to a valid option index and
    /// writes that option's text to captionText.
    /// </summary>
    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Image image;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
    }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
    }

    public class InputField : Selectable
    {
        public string text = "";
        public bool isFocused;
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        /// <summary>
        /// Focus is set at once here, as in ActivateInputField below; in Unity isFocused is
        /// read-only and turns true only on a later frame.
        /// </summary>
        public void Select() { isFocused = true; }

        public void ActivateInputField() { isFocused = true; }
    }

    public class Slider : Selectable
    {
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1;
        [SerializeField] float m_Value;
        public RectTransform handleRect;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public float value { get { return m_Value; } set { Set(value); } }

        void Set(float input)
        {
            float v = Math.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (v == m_Value)
                return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text) { this.text = text; }
        }

        public Text captionText;
        public List<OptionData> options = new List<OptionData>();
        [SerializeField] int m_Value;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                    return;
                m_Value = Math.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> newOptions)
        {
            foreach (string s in newOptions)
                options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = options.Count > 0 ? options[Math.Clamp(m_Value, 0, options.Count - 1)].text : "";
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight = -1;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
    }
}
