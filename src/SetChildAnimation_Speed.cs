/*
 * Randomizes the playback speed of a group of animators, timeline directors and animation
 * components. Set picks one shared base speed from speed_Range, then gives each target that base
 * times its own random factor from speed_Range_PerChild. The whole group thus runs at a similar
 * but not identical pace.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Playables;
using SlotsGame.SharedResources;

//-----------------------------------------------------------------

public class SetChildAnimation_Speed : MonoBehaviour
{
    [ReadOnly] public float speed;
    [MinMaxSlider(0.0F, 8.0F)] public Vector2 speed_Range = new Vector2(1F, 1F);
    [MinMaxSlider(0.0F, 1.0F)] public Vector2 speed_Range_PerChild = new Vector2(0.95F, 1.05F);
    public Animator[] animators = new Animator[0];
    public PlayableDirector[] playableDirectors = new PlayableDirector[0];
    public AnimationComponent[] animationComponents = new AnimationComponent[0];

    //-----------------------------------------------------------------

    [Button]
    public void Set()
    {
        // The chosen base is kept in the field so it shows in the Inspector. For example, a base
        // of 2 with a child factor of 1.05 gives that child 2.1.
        speed = Random.Range(speed_Range.x, speed_Range.y);

        for (int i = 0, max = animators.Length; i < max; i++)
        {
            animators[i].speed = speed * Random.Range(speed_Range_PerChild.x, speed_Range_PerChild.y);
        }

        for (int i = 0, max = playableDirectors.Length; i < max; i++)
        {
            float speed_Local = speed * Random.Range(speed_Range_PerChild.x, speed_Range_PerChild.y);
            playableDirectors[i].SetSpeed(speed_Local);
            playableDirectors[i].RebuildGraph();
        }

        for (int i = 0, max = animationComponents.Length; i < max; i++)
        {
            animationComponents[i].speed = speed * Random.Range(speed_Range_PerChild.x, speed_Range_PerChild.y);
        }
    }
}
