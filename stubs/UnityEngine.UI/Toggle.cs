// Stand-in for Unity's UnityEngine.UI.Toggle: an on/off control that tells onValueChanged when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            // Unlike Unity, no toggle group or checkmark graphic is updated here.
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(m_IsOn);
        }
    }
}
