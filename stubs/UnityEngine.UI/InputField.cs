// Stand-in for Unity's UnityEngine.UI.InputField: an editable line of text with a caret; holds its values.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        int caretPosition;

        public string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? "";
                caretPosition = Mathf.Min(caretPosition, m_Text.Length);
            }
        }

        // Puts the caret after the last character (shift would extend the selection; there is none to show here).
        public void MoveTextEnd(bool shift)
        {
            caretPosition = m_Text.Length;
        }
    }
}
