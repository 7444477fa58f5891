// Stand-in for Unity's UnityEngine.AnimationEvent: a function a clip calls at a time, with its parameters.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }

        public float time { get; set; }

        public string stringParameter { get; set; }

        public float floatParameter { get; set; }

        public int intParameter { get; set; }

        public Object objectReferenceParameter { get; set; }
    }
}
