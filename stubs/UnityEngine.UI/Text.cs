// Stand-in for Unity UI's Text: holds the text it would draw.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public virtual string text { get; set; }
    }
}
