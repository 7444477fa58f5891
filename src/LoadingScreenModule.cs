/*
 * Defines a base for loading-screen visuals driven by a step index, plus a dots variant that
 * animates itself. The dots grow one after another and then shrink from the first onward on a
 * fixed 0.1 s timer started in Start. Its UpdateVisual override is empty, so steps passed in from
 * outside have no effect.
 */
using _Core._Scripts.Utility;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class LoadingScreenModule : MonoBehaviour
{
    public abstract void UpdateVisual(int processIndex);
}

public class LoadingScreen_Dots : LoadingScreenModule
{
    [SerializeField] private Image[] dots;
    [SerializeField] private float passiveScale;
    [SerializeField] private float activeScale;

    private void Start()
    {
        for (int i = 0; i < dots.Length; i++)
        {
            dots[i].transform.localScale = Vector3.one * passiveScale;
        }

        StartCoroutine(DotsRoutine());
    }

    private IEnumerator DotsRoutine()
    {
        var wait = YieldInstructionUtility.RequestWaitForSeconds(0.1f, false);

        int i = 0;

        while (true)
        {
            LocalUpdateVisual(i);
            yield return wait;

            i++;
        }
    }

    public void LocalUpdateVisual(int processIndex)
    {
        // With 3 dots the cycle is 7 steps. Steps 0 to 3 make 0, 1, 2 and then 3 dots active.
        // Steps 4, 5 and 6 keep dots with 3 + i >= step active, which is two, then one, then none.
        var cycleLength = dots.Length * 2 + 1;
        var step = processIndex % cycleLength;

        if (step <= dots.Length)
        {
            for (int i = 0; i < dots.Length; i++)
            {
                dots[i].transform.localScale = Vector3.one * (i < step ? activeScale : passiveScale);
            }
        }
        else
        {
            for (int i = 0; i < dots.Length; i++)
            {
                dots[i].transform.localScale = Vector3.one * (dots.Length + i >= step ? activeScale : passiveScale);
            }
        }
    }

    public override void UpdateVisual(int processIndex)
    {

    }
}
