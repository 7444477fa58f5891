using UnityEngine;

/// <summary>
/// Has no fields, and its Start and Update do nothing.
/// </summary>
public class RTR_SIR_PickTypes : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
