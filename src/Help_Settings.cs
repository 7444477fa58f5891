/*
 * Volume tab whose slider takes the global AudioListener volume each time it is enabled and writes
 * changes to both that volume and the player's volume setting.
 */
using UnityEngine;
using UnityEngine.UI;
using com.telbeno.cabinet;

public class Help_Settings : Help_ContentSection
{
    [SerializeField]
    Slider volumeSlider;

    private void OnEnable()
    {
        if (volumeSlider != null)
        {
            volumeSlider.value = AudioListener.volume;
        }
    }

    public void OnVolumeSliderChange()
    {
        Cabinet.gameModel.playerVolume.Value = volumeSlider.value;
        AudioListener.volume = volumeSlider.value;
    }
}
