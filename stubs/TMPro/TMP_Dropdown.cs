// Stand-in for TextMeshPro's TMPro.TMP_Dropdown: a choice among options by index, telling its listeners when it changes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
        }

        int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options { get; set; } = new List<OptionData>();

        // The index of the option chosen, kept within the options; setting another calls onValueChanged with it.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (options.Count == 0) return;
                value = Mathf.Clamp(value, 0, options.Count - 1);
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged?.Invoke(m_Value);
            }
        }
    }
}
