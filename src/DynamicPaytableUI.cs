/*
 * Rescales the paytable prize labels by a multiplier and drives optional clue widgets placed
 * beside each label. Awake pairs each output of the base class with the first IPaytableVisualClue
 * found under the parent of its text component, so visualClues stays index-aligned with Outputs.
 * The other methods walk both collections by that shared index, and bonus-symbol outputs are never
 * rescaled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class DynamicPaytableUI : PaytableUI
{
    private List<IPaytableVisualClue> visualClues;
    private void Awake()
    {
        SetupVisualClues();
    }

    private void SetupVisualClues()
    {
        visualClues = new List<IPaytableVisualClue>();
        for (int i = 0; i < Outputs.Length; i++)
        {
            var output = Outputs[i];
            // The holder comes from the legacy Text parent first, and the TMP label's parent is
            // used only when that is missing.
            output.holder = output.outputText?.transform.parent;

            if (output.holder == null)
            {
                output.holder = output.outputTMPro?.transform.parent;
            }

            // A null entry is still added when there is no holder or no clue, which keeps
            // visualClues[i] matching Outputs[i].
            visualClues.Add(output.holder?.GetComponentInChildren<IPaytableVisualClue>());
        }
    }

    public void SetMultiplicator(float value, string clueText = "", bool setClueText = true)
    {
        for (int i = 0; i < Outputs.Length; i++)
        {
            var output = Outputs[i];
            var visualClue = visualClues[i];

            if (!output.type.IsBonusSymbol())
            {
                // Passing false keeps the stored base prize, so each call scales from the original
                // value; for example 50 × 2.5 shows 125, and the int cast truncates any fraction.
                output.SetText((int)(output.value * value), false);

                if (setClueText && visualClue != null)
                {
                    visualClue.SetValue(clueText);
                }
            }
        }
    }

    public void DisableVisualClues()
    {
        for (int i = 0; i < Outputs.Length; i++)
        {
            visualClues[i]?.SetEnabled(false);
        }

        // After the clues are hidden, the labels go back to their unscaled prizes.
        ResetMultiplicator();
    }

    public void ResetMultiplicator()
    {
        // setClueText is false, so the clue text stays as it was.
        SetMultiplicator(1, "", false);
    }
}
