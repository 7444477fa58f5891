/*
 * String event asset, created from the Scriptable Events/String asset menu.
 */
using UnityEngine;

namespace Scriptable.Events
{
    [CreateAssetMenu(fileName = "New String Event", menuName = "Scriptable Events/String")]
    public class StringEvent : BaseGameEvent<string>
    {
    }
}
