using UnityEngine;

/// <summary>
/// Marks the object an ActivationComponentTrack binds to: the track's mixer sets this component's
/// GameObject active while one of its clips plays.
/// </summary>
public class ActivatorBehaviour : MonoBehaviour
{
}
