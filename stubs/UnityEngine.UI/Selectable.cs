// Stand-in for Unity's UnityEngine.UI.Selectable: a UI control that can be interactable and selected.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        // The graphic that shows the control's state: the one on the same object unless another is set.
        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }

        // Becomes the current EventSystem's selected object.
        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.selectedObject = gameObject;
        }
    }
}
