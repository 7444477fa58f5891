/*
 * Loading screen that lists the selected game titles and animates trailing dots after them.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OpenQuarterScreen : GameTerminalScreen<OpenQuarterScreen>
{
    private string headerString = "\nGames Selected:\n";
    bool loadingAnimating = false;
    string initialStatusBeforeAnimation = string.Empty;
    /// <summary>
    /// Real-time wait, so the dots keep moving even when Time.timeScale is zero.
    /// </summary>
    WaitForSecondsRealtime wait = new(0.5f);
    private string[] gameTitles;

    private void OnEnable()
    {
        StartCoroutine(ConnectingAnimation());
    }

    private IEnumerator ConnectingAnimation()
    {
        int count = 0;
        loadingAnimating = true;
        while (loadingAnimating)
        {
            if (count == 0)
            {
                status.text = initialStatusBeforeAnimation;
            }
            yield return wait;
            status.text += ".";
            count++;
            // After the fourth dot, count wraps to zero and the loop resets the text in the same
            // frame, so the visible states are the base text with zero to three dots, each for
            // about half a second.
            if (count == 4)
            {
                count = 0;
            }
        }
   }

   public void SetGameTitles(string[] titles)
   {
       gameTitles = titles;
       status.text = headerString;
       foreach (var gameTitle in gameTitles)
       {
           status.text += (
               Environment.NewLine +
               gameTitle + 
               Environment.NewLine
               );
       }

       status.text += Environment.NewLine;
       // Stored as the base text the animation resets to; before this runs it is empty.
       initialStatusBeforeAnimation = status.text;

   }
}
