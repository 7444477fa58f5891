// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour: the base of the UI components, its messages as overridable methods.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        // Sent by the RectTransform when its size changes.
        protected virtual void OnRectTransformDimensionsChange()
        {
        }

        // Sent by the animation system after it wrote animated values; nothing animates UI properties here.
        protected virtual void OnDidApplyAnimationProperties()
        {
        }
    }
}
