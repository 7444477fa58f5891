/*
 * Copies the target camera's field of view onto its own camera every frame.
 */
using UnityEngine;

public class FOVFollower : MonoBehaviour
{
    [SerializeField] private Camera self;
    [SerializeField] private Camera target;

    void Update()
    {
        self.fieldOfView = target.fieldOfView;
    }
}
