/*
 * On Awake, sets the first child's active state from a local flag that is set to true.
 */
using UnityEngine;

public class BuildRelevantObject : MonoBehaviour
{
    [SerializeField] private bool keepActive;


    void Awake()
    {
        bool isInCurrentCabinet = true;

        transform.GetChild(0).gameObject.SetActive(isInCurrentCabinet);
    }
}
