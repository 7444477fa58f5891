/*
 * Keeps a coroutine suspended while a PlayableDirector's timeline plays, choosing the end test by
 * the director's wrap mode. With no extrapolation the wait ends when the time drops below the last
 * polled time. With Loop it ends once playback stops, and with any other mode it ends when the
 * time reaches the duration.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

/// <summary>
/// When yielded upon, the coroutine will pause until the timeline has completed playing.
/// </summary>
public class WaitForTimeline : CustomYieldInstruction {
    private PlayableDirector director;
    private double lastTime;

    public WaitForTimeline(PlayableDirector director) {
        this.director = director;
        lastTime = this.director.time;
    }

    public override bool keepWaiting {
        get {
            if (director.extrapolationMode == DirectorWrapMode.None) {
                // Unity polls keepWaiting once per frame, so a time of 3.2 at the last poll
                // followed by 0.0 now ends the wait.
                if (lastTime > director.time) {
                    return false;
                }
                else {
                    lastTime = director.time;
                    return true;
                }
            }
            else if (director.extrapolationMode == DirectorWrapMode.Loop) {
                return director.state == PlayState.Playing;
            } else {
                return director.time < director.duration;
            }
        }
    }

    public override void Reset() {
        if(director != null) {
            lastTime = director.time;
        }
    }
}
