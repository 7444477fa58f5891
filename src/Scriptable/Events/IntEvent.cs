/*
 * Int event asset, created from the Scriptable Events/Int asset menu.
 */
using UnityEngine;

namespace Scriptable.Events
{
    [CreateAssetMenu(fileName = "New Int Event", menuName = "Scriptable Events/Int")]
    public class IntEvent : BaseGameEvent<int>
    {
    }
}
