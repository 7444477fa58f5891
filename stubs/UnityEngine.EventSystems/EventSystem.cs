// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the enabled one is the current one and holds the selected object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        internal static EventSystem current;

        internal GameObject selectedObject;

        protected override void OnEnable()
        {
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
