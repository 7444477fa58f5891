/*
 * Holds designer-tuned timing, audio and symbol settings for grid expectation sequences as an
 * asset created from the editor menu. Its two lookup methods choose between the default and the
 * bonus timings by asking PulltabsUtility whether the win-line symbol counts as a bonus.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Expectation Data", menuName = "Data/Grid/Expectation")]
public class GridExpectationData : ScriptableObject
{
    public float startDelay;
    public float defaultDuration;
    public float defaultVfxDuration;
    public float bonusDuration;
    public float bonusVfxDuration;
    public float midDelay;
    public float endDelay;
    public float scatterEndDelay;

    public bool postRevealExpectation;
    public bool expectByColumn;

    [SerializeField]
    public AudioClipCollection sfx;

    [SerializeField]
    public CustomAudioClip onSuccessSfx;

    [SerializeField]
    public CustomAudioClip onFailSfx;

    public List<SymbolType> expectationSymbols = new List<SymbolType>() { SymbolType.p1 };
    public List<SymbolType> removedSymbolsForScatterExpectations = new List<SymbolType>();

    public float GetExpectationDuration(SymbolType winlineSymbol)
    {
        // A symbol that PulltabsUtility does not class as a bonus gets defaultDuration; a bonus
        // symbol gets bonusDuration.
        if (!PulltabsUtility.IsBonusSymbol(winlineSymbol))
            return defaultDuration;

        return bonusDuration;
    }

    public float GetExpectationVfxDuration(SymbolType winlineSymbol)
    {
        // Same choice as for the main duration, but between the default and bonus VFX durations.
        if (!PulltabsUtility.IsBonusSymbol(winlineSymbol))
            return defaultVfxDuration;

        return bonusVfxDuration;
    }
}
