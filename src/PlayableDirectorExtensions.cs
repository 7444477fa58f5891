using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

public static class PlayableDirectorExtensions
{
    /// <summary>
    /// Runs the director's timeline at speed times its normal rate, building its graph first if
    /// there is none.
    /// </summary>
    public static void SetSpeed(this PlayableDirector director, double speed)
    {
        if (!director.playableGraph.IsValid())
        {
            director.RebuildGraph();
        }
        director.playableGraph.GetRootPlayable(0).SetSpeed(speed);
    }

    /// <summary>
    /// Plays the timeline from its start after delay seconds; yielded from a coroutine, it waits
    /// until the timeline has played through or was stopped.
    /// </summary>
    public static IEnumerator PlayDelayed(this PlayableDirector director, float delay = 0f)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        director.time = director.initialTime;
        director.Play();
        while (director.state == PlayState.Playing && director.time < director.duration)
        {
            yield return null;
        }
    }
}
