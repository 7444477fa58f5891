/*
 * Links one UI Toggle to a volume level. VolumeToogle sets its type and on/off state, and when the
 * toggle turns on it applies its level through the target.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class VolumeToogleHolder : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;

    [SerializeField]
    private VolumeToogle target;

    [SerializeField]
    private EVolumeToogleType volumeToogleType;

    public EVolumeToogleType GetVolumeToogleType()
    {
        return volumeToogleType;
    }

    public void SetVolumeToogleType(EVolumeToogleType type)
    {
        volumeToogleType = type;
    }

    public void SetOn()
    {
        toggle.isOn = true;
    }

    public void SetOff()
    {
        toggle.isOn = false;
    }

    public void OnValueChange()
    {
        // Turn-off events are ignored, so switching levels applies only the newly selected one.
        if (!toggle.isOn)
        {
            return;
        }

        target?.SetVolume(volumeToogleType);
    }
}
