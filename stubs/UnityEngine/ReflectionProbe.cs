// Stand-in for Unity's ReflectionProbe: a source of reflections; it holds its settings.
namespace UnityEngine
{
    public class ReflectionProbe : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
