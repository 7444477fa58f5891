/*
 * Fills a prize label for each symbol from the current paytable whenever the wager changes, then
 * has a camera render once to refresh a snapshot. Start waits for the game controller, applies the
 * current wager and subscribes, and OnDestroy unsubscribes. UpdatePrizes uses the regular paytable
 * entry when one exists. For bonus symbols without an entry, it reads flare values either by
 * matching the key or at the fixed bonusIndex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using _Core._Scripts.Utility;

public class PaytableUI : MonoBehaviour
{
    #region Nested Classes

    /// <summary>
    /// Because this is a struct, calls made through output[i] change the array element in place,
    /// while a copy held in a local keeps its changes to itself.
    /// </summary>
    [Serializable]
    protected struct SymbolOutput
    {
        public SymbolType type;
        public Text outputText;
        public TMP_Text outputTMPro;
        public string format;
        public bool includeDecimals;

        [HideInInspector] public Transform holder;
        /// <summary>
        /// This holds the last prize written with storeValue true, which DynamicPaytableUI
        /// multiplies.
        /// </summary>
        [HideInInspector] public int value;

        public string FormatCash(int value)
        {
            // The first character of the formatted cash string is dropped before the text is
            // inserted into format.
            return PulltabsUtility.FormatCash(value, !includeDecimals).Remove(0, 1);
        }

        public void SetText(int prizeValue, bool storeValue = true)
        {
            if (storeValue) value = prizeValue;

            if (outputText)
            {
                // The format string must contain a {0} placeholder, and both label types receive
                // the same text when both are set.
                outputText.text = string.Format(format, FormatCash(prizeValue));
            }

            if (outputTMPro)
            {
                outputTMPro.text = string.Format(format, FormatCash(prizeValue));
            }
        }
    }

    #endregion

    #region Variables

    #region ReferenceVariables

    [SerializeField] private SymbolOutput[] output;

    [Tooltip("Used on EasyMoney to alternate which bonus value is being used. Set to a negative number to get all bonuses.")]
    [SerializeField] private int bonusIndex;

    [SerializeField] private Camera camera;

    #endregion

    #region ReuseVariables

    private IEnumerator snapShotRoutine;

    #endregion

    #region Properties

    protected SymbolOutput[] Outputs => output;

    #endregion

    #endregion

    #region Unity Methods

    private void Start()
    {
        StartCoroutine(Setup_Routine());
    }

    #endregion

    #region Helper Methods

    private IEnumerator Setup_Routine()
    {
        // This waits until a controller instance exists, then one more end of frame, before
        // reading the current wager.
        yield return new WaitUntil(() => AbstractGameController.Instance);
        yield return YieldInstructionUtility.WaitForEndOfFrame;
        OnWagerChange(AbstractGameController.Instance.CurrentWager);

        // The subscription is made after the first update, so later wager changes refresh the
        // labels.
        AbstractGameController.Instance.OnWagerChangeEvent += OnWagerChange;
    }

    private void OnWagerChange(int wager)
    {
        // When no paytable is found, both the prize update and the snapshot are skipped, and the
        // labels keep their previous values.
        PaytableValues paytable = PulltabsPlayer.Instance.ActiveGameData.GetCurrentPaytable();

        if (paytable != null)
        {
            UpdatePrizes(paytable);
            TakeSnapshot();
        }
    }

    private void UpdatePrizes(PaytableValues paytable)
    {
        Debug.Log($"Updating from {paytable.FormId}");
        for (int i = 0; i < output.Length; i++)
        {
            var paytableElement = paytable.GetPaytableElement(output[i].type);

            if (paytableElement != null)
            {
                output[i].SetText(paytableElement.prize);
            }
            else
            {
                if (output[i].type.IsBonusSymbol())
                {
                    // With a negative bonusIndex, the flare whose featureKey equals the symbol's
                    // enum name is found, and its first ticket value is shown.
                    if (bonusIndex < 0)
                    {
                        string key = output[i].type.ToString();
                        int index = 0;
                        for (; index < paytable.BonusFlares.Length; index++)
                        {
                            if (key == paytable.BonusFlares[index].featureKey) break;
                        }

                        if (index < paytable.BonusFlares.Length)
                        {
                            output[i].SetText(paytable.BonusFlares[index].ticketValues[0].value);
                        }
                        else
                        {
                            Debug.LogError($"No Flare value for special symbol {output[i].type}");
                        }
                    }
                    else
                    {
                        // With a fixed index, the same flare is used for every bonus symbol. Its
                        // value is shown only when its key contains "bonus"; otherwise the label
                        // is left unchanged with no log.
                        var flareValues = paytable.BonusFlares[bonusIndex];
                        if (flareValues != null)
                        {
                            if (flareValues.featureKey.Contains("bonus"))
                            {
                                output[i].SetText(flareValues.ticketValues[0].value);
                                continue;
                            }
                        }
                        else
                        {
                            Debug.LogError($"No Flare value for special symbol {output[i].type}");
                        }
                    }
                }
                else
                {
                    Debug.LogError($"Found no paytable entry for {output[i].type}");
                }
            }
        }
    }

    private void TakeSnapshot()
    {
        // A snapshot still running is stopped so that only the latest one toggles the camera.
        if (snapShotRoutine != null)
        {
            StopCoroutine(snapShotRoutine);
        }
        snapShotRoutine = UpdateRenderTexture();
        StartCoroutine(snapShotRoutine);
    }

    private IEnumerator UpdateRenderTexture()
    {
        // The camera is enabled for just one frame, so it renders a single time for each wager
        // change.
        if (camera != null)
        {
            camera.enabled = true;
            yield return YieldInstructionUtility.WaitForEndOfFrame;
            camera.enabled = false;
        }
        else
        {
            yield return null;
        }
    }

    private void OnDestroy()
    {
        // The handler is removed only when a controller instance is still available.
        Singleton<AbstractGameController>.IfInstanceNotNull(gameContoller =>
        {
            gameContoller.OnWagerChangeEvent -= OnWagerChange;
        });
    }
    #endregion
}
