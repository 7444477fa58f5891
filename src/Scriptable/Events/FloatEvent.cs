/*
 * Float event asset, created from the Scriptable Events/Float asset menu.
 */
using UnityEngine;

namespace Scriptable.Events
{
    [CreateAssetMenu(fileName = "New Float Event", menuName = "Scriptable Events/Float")]
    public class FloatEvent : BaseGameEvent<float>
    {
    }
}
