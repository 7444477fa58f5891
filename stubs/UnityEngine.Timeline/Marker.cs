// Stand-in for Unity's UnityEngine.Timeline.Marker: a point in time on a timeline track.
namespace UnityEngine.Timeline
{
    public abstract class Marker : ScriptableObject
    {
        public double time { get; set; }
    }
}
