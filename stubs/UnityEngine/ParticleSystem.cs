// Stand-in for Unity's UnityEngine.ParticleSystem: holds whether it plays (with its child systems, if asked); emits and draws nothing.
namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            Set(true, withChildren);
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            Set(false, withChildren);
        }

        void Set(bool playing, bool withChildren)
        {
            if (!withChildren)
            {
                isPlaying = playing;
                return;
            }
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true)) system.isPlaying = playing;
        }
    }
}
