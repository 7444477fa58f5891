// Stand-in for Unity UI's Button: a component that holds whether it takes clicks.
namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public bool interactable = true;
    }
}
