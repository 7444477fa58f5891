using System.Collections;
using UnityEngine;
using UnityEngine.Video;

namespace Lobby
{
    /// <summary>
    /// The lobby's demo video screen: prepares a clip, plays it once, and can drop it again.
    /// </summary>
    public class LobbyDemoVideo : MonoBehaviour
    {
        public VideoPlayer videoPlayer;

        public IEnumerator PrepareVideo(VideoClip clip)
        {
            videoPlayer.Stop();
            videoPlayer.isLooping = false;
            videoPlayer.clip = clip;
            videoPlayer.Prepare();
            while (clip != null && !videoPlayer.isPrepared)
            {
                yield return null;
            }
        }

        public void PlayVideo()
        {
            if (videoPlayer.clip != null)
            {
                videoPlayer.Play();
            }
        }

        public void StopAndRemoveVideo()
        {
            videoPlayer.Stop();
            videoPlayer.clip = null;
        }
    }
}
