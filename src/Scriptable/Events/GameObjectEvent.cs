/*
 * GameObject event asset, created from the Scriptable Events/GameObject asset menu.
 */
using UnityEngine;

namespace Scriptable.Events
{
    [CreateAssetMenu(fileName = "New Game Object Event", menuName = "Scriptable Events/GameObject")]
    public class GameObjectEvent : BaseGameEvent<GameObject>
    {
    }
}
