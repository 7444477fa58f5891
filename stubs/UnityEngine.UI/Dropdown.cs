// Stand-in for Unity's UnityEngine.UI.Dropdown: a list of options and the index of the chosen one.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        public int value => m_Value;

        // Chooses the option at the index, kept within the list, without telling any listener; with no options nothing is chosen.
        public void SetValueWithoutNotify(int input)
        {
            if (m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
        }
    }
}
