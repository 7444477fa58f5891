/*
 * Transform event asset, created from the Scriptable Events/Transform asset menu.
 */
using UnityEngine;

namespace Scriptable.Events
{
    [CreateAssetMenu(fileName = "New Transform Event", menuName = "Scriptable Events/Transform")]
    public class TransformEvent : BaseGameEvent<Transform>
    {
    }
}
