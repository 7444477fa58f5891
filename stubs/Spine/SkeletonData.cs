// Stand-in for Spine's Spine.SkeletonData: the setup data of a skeleton; here only its animations, by name.
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        public string Name { get; set; }

        public List<Animation> Animations { get; } = new List<Animation>();

        public Animation FindAnimation(string animationName)
        {
            return Animations.Find(a => a.Name == animationName);
        }
    }
}
