// Stand-in for Unity's UnityEngine.Playables.IPropertyCollector: where a track lists the properties it drives (editor preview only).
namespace UnityEngine.Playables
{
    public interface IPropertyCollector
    {
    }
}
