/*
 * Holds a serialized TextMeshPro text reference for a balance display.
 */
using TMPro;
using UnityEngine;

public class PixBalanceText : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI targetText;

    void Update()
    {
    }
}
