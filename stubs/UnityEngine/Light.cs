// Stand-in for Unity's Light: a light source; it holds its settings and lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
