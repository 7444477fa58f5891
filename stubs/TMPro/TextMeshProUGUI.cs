// Stand-in for TextMeshPro's TMPro.TextMeshProUGUI: a text on a UI canvas (all it does is TMP_Text's).
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
