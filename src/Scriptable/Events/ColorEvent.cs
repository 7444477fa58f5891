/*
 * Color event asset, created from the Scriptable Events/Color asset menu.
 */
using UnityEngine;

namespace Scriptable.Events
{
    [CreateAssetMenu(fileName = "New Color Event", menuName = "Scriptable Events/Color")]
    public class ColorEvent : BaseGameEvent<Color>
    {
    }
}
