/*
 * Listener component that forwards GameObjectEvent values to its UnityEvent response.
 */
using UnityEngine;

namespace Scriptable.Events
{
    public class GameObjectGameEventListener : GameEventListener<GameObject, GameObjectEvent>
    {
    }
}
