using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On-screen keyboard of the enrollment screen: its keys type into TextField, the input field
/// the screen last selected.
/// </summary>
public class KeyboardScript : MonoBehaviour
{
    public InputField TextField { get; set; }
}
