// Stand-in for Spine's Spine.Animation: a named animation of a skeleton's data and its length in seconds (its timelines are not held: nothing is posed).
namespace Spine
{
    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; }

        public float Duration { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
