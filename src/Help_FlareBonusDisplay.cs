/*
 * Holds texts into which Help_PrizesPopulator writes one bonus flare's prize and ticket columns.
 */
using UnityEngine.UI;
using UnityEngine;

public class Help_FlareBonusDisplay : MonoBehaviour
{
    public Text Name;
    public Text Prizes;
    public Text Tickets;
}
