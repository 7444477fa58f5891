/*
 * Flip turns this transform 180 degrees about axis, in local space, with probability chance.
 */
using UnityEngine;

public class FlipRandomly : MonoBehaviour
{
    public float chance = 0.333f;

    public Vector3 axis = new Vector3(0, 1, 0);

    public void Flip()
    {
        transform.Rotate(Random.value < chance ? (axis * 180) : Vector3.zero);
    }
}
