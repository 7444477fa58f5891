// Stand-in for TextMeshPro's TMPro.TMP_InputField: an editable text field that holds its text and tells its listeners of changes.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public int caretPosition { get; set; }

        // Setting a new text calls onValueChanged with it.
        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_Text == value) return;
            m_Text = value;
            if (caretPosition > m_Text.Length) caretPosition = m_Text.Length;
            if (sendCallback) onValueChanged?.Invoke(m_Text);
        }
    }
}
