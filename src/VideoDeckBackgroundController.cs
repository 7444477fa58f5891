/*
 * Shows the background for the current deck window, choosing in order of priority the window's
 * video clip, image, material or background camera. Awake sets up the VideoPlayer to render
 * looping, silent, stretched video onto the video sprite renderer. OnWindowChanged picks the
 * background. The player's prepare-completed and started events then play the clip and fade out
 * the image that covered the switch.
 */
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer))]
public class VideoDeckBackgroundController : MonoBehaviour
{
    protected VideoPlayer backgroundVideoPlayer;

    [SerializeField]
    private SpriteRenderer videoSpriteRenderer;

    [SerializeField]
    private SpriteRenderer imageSpriteRenderer;

    [SerializeField]
    private SpriteRenderer materialSpriteRenderer;

    /// <summary>
    /// The last background window shown, kept so that its background camera can be turned off when
    /// another window opens.
    /// </summary>
    private BackgroundVideoDeckWindow lastOpenedWindow;

    protected virtual void Awake()
    {
        backgroundVideoPlayer = GetComponent<VideoPlayer>();
        backgroundVideoPlayer.renderMode = VideoRenderMode.MaterialOverride;
        backgroundVideoPlayer.isLooping = true;
        backgroundVideoPlayer.playOnAwake = false;
        backgroundVideoPlayer.aspectRatio = VideoAspectRatio.Stretch;
        backgroundVideoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        backgroundVideoPlayer.targetMaterialRenderer = videoSpriteRenderer;
        backgroundVideoPlayer.prepareCompleted += BackgroundVideoPlayer_prepareCompleted;
        // Together these handlers make Prepare lead to Play, and Play lead to fading out the
        // covering image.
        backgroundVideoPlayer.started += BackgroundVideoPlayer_started;
    }

    private void BackgroundVideoPlayer_started (VideoPlayer source)
    {
        if (imageSpriteRenderer.sprite != null)
        {
            // Fades the image to transparent white over 0.25 seconds with cubic easing, then
            // deactivates it so the video shows.
            imageSpriteRenderer.ColorTo(this, AnimRoutineConfigColor.Get(imageSpriteRenderer.color, new Color(1f, 1f, 1f, 0f), 0.25f), Interpolator.Get(EaseStyle.CubicEaseInOut), delegate
            {
                imageSpriteRenderer.gameObject.SetActive(value: false);
            });
        }
    }

    private void BackgroundVideoPlayer_prepareCompleted (VideoPlayer source)
    {
        source.Play();
    }

    public void OnWindowChanged (CanvasGroupVideoDeckWindow window)
    {
        if (lastOpenedWindow != null && lastOpenedWindow.backgroundCamera != null)
        {
            lastOpenedWindow.backgroundCamera.gameObject.SetActive(value: false);
        }

        // Windows without background settings stop here: the previous camera is already off, and
        // lastOpenedWindow keeps its old value.
        if (!(window is BackgroundVideoDeckWindow backgroundVideoDeckWindow))
        {
            return;
        }

        lastOpenedWindow = backgroundVideoDeckWindow;
        // Every renderer is hidden first, so only the branch chosen below turns one back on.
        videoSpriteRenderer.gameObject.SetActive(value: false);
        imageSpriteRenderer.gameObject.SetActive(value: false);
        materialSpriteRenderer.gameObject.SetActive(value: false);

        if (backgroundVideoDeckWindow.videoClip != null)
        {
            videoSpriteRenderer.gameObject.SetActive(value: true);
            // A clip that is already playing is paused. If the image renderer still holds a
            // sprite, the new window's image fades in over 0.25 seconds before the clip is
            // swapped, covering the change, and the started handler later fades it out.
            if (backgroundVideoPlayer.isPlaying && backgroundVideoPlayer.clip != null)
            {
                backgroundVideoPlayer.Pause();
                if (imageSpriteRenderer.sprite != null)
                {

                    imageSpriteRenderer.sprite = backgroundVideoDeckWindow.image;
                    imageSpriteRenderer.gameObject.SetActive(true);
                    imageSpriteRenderer.ColorTo(this, AnimRoutineConfigColor.Get(imageSpriteRenderer.color, Color.white, 0.25f), Interpolator.Get(EaseStyle.CubicEaseInOut), delegate
                    {
                        backgroundVideoPlayer.clip = backgroundVideoDeckWindow.videoClip;
                        backgroundVideoPlayer.Prepare();
                    });
                }
                else
                {
                    backgroundVideoPlayer.clip = backgroundVideoDeckWindow.videoClip;
                    backgroundVideoPlayer.Prepare();
                }
            }
            else
            {
                // With nothing playing there is nothing to cover, so the clip is prepared directly
                // with the image hidden.
                imageSpriteRenderer.gameObject.SetActive(false);
                backgroundVideoPlayer.clip = backgroundVideoDeckWindow.videoClip;
                backgroundVideoPlayer.Prepare();
            }
        }
        else if (backgroundVideoDeckWindow.image != null)
        {
            imageSpriteRenderer.sprite = backgroundVideoDeckWindow.image;
            imageSpriteRenderer.gameObject.SetActive(value: true);
            imageSpriteRenderer.SetAlpha(1f);
            backgroundVideoPlayer.Stop();
        }
        else if (backgroundVideoDeckWindow.material != null)
        {
            materialSpriteRenderer.material = (backgroundVideoDeckWindow.material);
            materialSpriteRenderer.gameObject.SetActive(value: true);
            materialSpriteRenderer.SetAlpha(1f);
            backgroundVideoPlayer.Stop();
        }
        else if (backgroundVideoDeckWindow.backgroundCamera != null)
        {
            // Only the camera is switched on; the video player is left in its current state.
            backgroundVideoDeckWindow.backgroundCamera.gameObject.SetActive(value: true);
        }
    }
}
