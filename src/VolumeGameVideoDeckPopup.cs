/*
 * Volume popup with low, medium and high toggles that mirror and set the saved volume, opened and
 * closed with a fade plus a director timeline transition. Opening shows the saved volume without
 * firing toggle events. Toggle listeners are attached only once opening ends and removed as
 * closing starts, and changes made elsewhere update the toggles through the volume's change event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WaitForSecondsCustom = _Core._Scripts.Utility.WaitForSecondsCustom;

public sealed class VolumeGameVideoDeckPopup : VideoDeckPopupBase
{
    [SerializeField]
    private DirectorLerp transitionDirectorLerp;

    [SerializeField]
    private Toggle lowToggle;

    [SerializeField]
    private Toggle mediumToggle;

    [SerializeField]
    private Toggle highToggle;

    protected override IEnumerator CloseInternal()
    {
        // Closing reverses the open order: after a short wait the director transition runs first
        // and the base fade runs last.
        yield return WaitForSecondsCustom.Get(0.15f, true, false);
        yield return transitionDirectorLerp.LerpTo(this, AnimRoutineConfigFloat.Get(0.5f, 1f, 0.6f));
        yield return base.CloseInternal();
    }

    protected override IEnumerator OpenInternal()
    {
        yield return base.OpenInternal();
        yield return transitionDirectorLerp.LerpTo(this, AnimRoutineConfigFloat.Get(0f, 0.5f, 0.85f));
    }

    protected override void OpenImmediateInternal()
    {
        // The immediate variants set the director time to 0.5 here and to 1 on close, the values
        // the animated lerps pass as their second argument.
        base.OpenImmediateInternal();
        transitionDirectorLerp.time = 0.5f;
    }

    protected override void CloseImmediateInternal()
    {
        base.CloseImmediateInternal();
        transitionDirectorLerp.time = 1f;
    }

    protected override void OnWindowOpenStart ()
    {
        base.OnWindowOpenStart();
        EVolumeToogleType lastSavedVolume = VolumeToogle.GetSavedVolume();
        SetVolumeTogglesState(lastSavedVolume);
    }

    private void SetVolumeTogglesState (EVolumeToogleType volumeType)
    {
        // SetIsOnWithoutNotify updates the toggles without calling the volume handlers, so
        // reflecting a change never triggers another one. A value matching none of the three
        // leaves all toggles off and none selected.
        lowToggle.SetIsOnWithoutNotify(volumeType == EVolumeToogleType.Low);
        mediumToggle.SetIsOnWithoutNotify(volumeType == EVolumeToogleType.Mid);
        highToggle.SetIsOnWithoutNotify(volumeType == EVolumeToogleType.High);

        switch (volumeType)
        {
            case EVolumeToogleType.Low:
                lowToggle.Select();
                break;
            case EVolumeToogleType.Mid:
                mediumToggle.Select();
                break;
            case EVolumeToogleType.High:
                highToggle.Select();
                break;
 
        }
    }

    protected override void OnWindowOpenEnd ()
    {
        base.OnWindowOpenEnd();
        // Listeners exist only between the end of opening and the start of closing, so the toggles
        // do not change the volume during transitions.
        RegisterToggleEvents();
    }

    protected override void OnWindowCloseStart ()
    {
        base.OnWindowCloseStart();

        UnRegisterToggleEvents();
    }

    private void OnVolumeLowToggleValueChanged (bool value)
    {
        // Only the toggle being turned on acts; the false value a toggle reports when switched off
        // is ignored.
        if (value)
        {
            VolumeToogle.Instance.TriggerButtonVolume(EVolumeToogleType.Low);
        }
    }

    private void OnVolumeMediumToggleValueChanged(bool value)
    {
        if (value)
        {
            VolumeToogle.Instance.TriggerButtonVolume(EVolumeToogleType.Mid);
        }
    }

    private void OnVolumeHighToggleValueChanged(bool value)
    {
        if (value)
        {
            VolumeToogle.Instance.TriggerButtonVolume(EVolumeToogleType.High);
        }
    }

    private void UnRegisterToggleEvents()
    {
        lowToggle.onValueChanged.RemoveListener(OnVolumeLowToggleValueChanged);
        mediumToggle.onValueChanged.RemoveListener(OnVolumeMediumToggleValueChanged);
        highToggle.onValueChanged.RemoveListener(OnVolumeHighToggleValueChanged);
        VolumeToogle.Instance.OnVolumeValueChangedEvent -= SetVolumeTogglesState;
    }

    private void RegisterToggleEvents ()
    {
        lowToggle.onValueChanged.AddListener(OnVolumeLowToggleValueChanged);
        mediumToggle.onValueChanged.AddListener(OnVolumeMediumToggleValueChanged);
        highToggle.onValueChanged.AddListener(OnVolumeHighToggleValueChanged);
        VolumeToogle.Instance.OnVolumeValueChangedEvent += (SetVolumeTogglesState);
    }
}
