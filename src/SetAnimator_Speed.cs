/*
 * Gives one Animator a random playback speed between speed.x and speed.y each time Set is called,
 * which by default is 0.8 to 1.2.
 */
using UnityEngine;

//-----------------------------------------------------------------

public class SetAnimator_Speed : MonoBehaviour
{
    public Animator itsAnimator;

    //-----------------------------------------------------------------

    public Vector2 speed = new Vector2(0.8f, 1.2f);

    //-----------------------------------------------------------------

    public void Set()
    {
        itsAnimator.speed = Random.Range(speed.x, speed.y);
    }
}
