/*
 * Bool event asset, created from the Scriptable Events/Bool asset menu.
 */
using UnityEngine;

namespace Scriptable.Events
{
    [CreateAssetMenu(fileName = "New Bool Event", menuName = "Scriptable Events/Bool")]
    public class BoolEvent : BaseGameEvent<bool>
    {
    }
}
