/*
 * Fills the game recall detail panel for one logged game. Load refuses to start while another load
 * is running; otherwise it hides the panel, shows a waiting message and, after at least half a
 * second of real time, fills the text fields and rebuilds the screenshot strip from the prefab.
 * Any exception while filling marks the load as failed and shows a failure message; when that
 * message closes, onLoadFailedEvent is raised. Each screenshot calls back into SelectScreenshot
 * when clicked, which keeps a single screenshot highlighted and shown in the large image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.telbeno.common.log;
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.gamerecall;
using Rect = UnityEngine.Rect;
using _Core._Scripts.Utility;

public class GameRecallDetails : MonoBehaviour
{

    private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameRecallDetails));
    [Header("References")]
    [SerializeField] private TextMeshProUGUI date;
    [SerializeField] private TextMeshProUGUI game;
    [SerializeField] private TextMeshProUGUI id;
    [SerializeField] private TextMeshProUGUI ticketId;
    [SerializeField] private TextMeshProUGUI wager;
    [SerializeField] private TextMeshProUGUI prize;
    [SerializeField] private TextMeshProUGUI prebalance;
    [SerializeField] private TextMeshProUGUI postbalance;
    [SerializeField] private TextMeshProUGUI imageId;
    [SerializeField] private Image img;
    [SerializeField] private Transform contentHolder;
    [SerializeField] private WarningScreen warningScreen;
    [SerializeField] private GameObject panel;
    [SerializeField] private ScrollRect scrollRect;

    [Header("Prefabs")]
    [SerializeField] private GameObject screenshotPrefab;
    private List<GameRecallScreenshot> screenshots;

    /// <summary>
    /// Set at the start of Load and cleared only once the panel is shown or the failure message has
    /// closed, so any Load call in between is ignored.
    /// </summary>
    private bool isLoading = false;
    Coroutine countdownRoutine;
    private const float DEFAULT_MINIMAL_LOADING_TIME = 0.5f;
    public Action onLoadFailedEvent;

    public void Load(GameRecallLog entry)
    {
        if (isLoading)
        {
            logger.DEBUG(LogCategory.GENERAL, "Cant load new game recall details while another load is in progress");
            return;
        }

        //make detail panel invisible
        panel.SetActive(false);
        //stop countdown to load, if any
        if (countdownRoutine != null)
        {
            StopCoroutine(countdownRoutine);
        }

        isLoading = true;
        bool failed = false;
        warningScreen.ActivateWarning("Loading Game Recall details, please wait");
        countdownRoutine = StartCoroutine(CountdownRoutine(DEFAULT_MINIMAL_LOADING_TIME, () =>
        {
            try
            {
                // HH gives a 24-hour hour, followed by the AM/PM designator from tt, and the
                // result is upper-cased.
                date.text = entry.beginGamePlay.ToString("MMM dd, yyyy HH:mm:ss tt").ToUpper();
                game.text = $"Game: {entry.game}";
                id.text = $"Play ID: {entry.gameplayId.ToString()}";
                // A negative ticket id shows the label with no number.
                ticketId.text = entry.ticketId < 0 ? "Ticket ID: " : "Ticket ID: " + entry.ticketId.ToString();
                ticketId.text += entry.local ? " (Localsamples)" : " (Server)";
                wager.text = $"Wager: {MoneyFormatter.format(entry.wager, true)}";
                // The prize is the post-game balance minus what remained after the stake was
                // taken: pre 1000, wager 100 and post 1150 give 1150 - 900 = 250.
                prize.text = $"Prize: {MoneyFormatter.format(entry.postBalance - (entry.preBalance - entry.wager), true)}";
                prebalance.text = $"Balance Before: { MoneyFormatter.format(entry.preBalance, true)}";
                postbalance.text = $"Balance After: { MoneyFormatter.format(entry.postBalance, true)}";
                // This call runs inside the try, so an error here also fails the whole load, for
                // example an entry with no screenshots making the first-element lookup throw.
                LoadScreenshots(entry.gameplayId);
            }
            catch (Exception e)
            {
                logger.EXCEPTION(LogCategory.GENERAL, e);
                failed = true;
            }

            if (failed)
            {
                warningScreen.DeactivateWarning("Failed to load game recall details.", 3, () =>
                {
                    isLoading = false;
                    panel.SetActive(false);
                    onLoadFailedEvent?.Invoke();
                });
            }
            else
            {
                panel.SetActive(true);
                warningScreen.DeactivateManualWarning();
                isLoading = false;
            }
        }));
    }

    private void LoadScreenshots(Guid playId)
    {
        // Destroy only takes effect at the end of the frame, and each destroyed thumbnail frees
        // its own sprite and texture in its OnDestroy.
        ClearContentHolder();

        screenshots = new List<GameRecallScreenshot>();

        foreach (var screenshotPath in GameRecall.GetScreenshotsById(playId))
        {
            GameRecallScreenshot screenshot = Instantiate(screenshotPrefab, contentHolder).GetComponent<GameRecallScreenshot>();
            screenshot.Load(screenshotPath, this);
            screenshots.Add(screenshot);
        }

        //reset scroll to the start before showing the loaded screenshots
        scrollRect.horizontalNormalizedPosition = 0;
        SelectScreenshot(screenshots[0]);
    }

    IEnumerator CountdownRoutine(float time, Action callback = null)
    {
        // A real-time wait, so the minimum loading time holds even when Time.timeScale is zero or
        // slowed.
        yield return new WaitForSecondsRealtime(time);
        callback?.Invoke();
    }

    private void ClearContentHolder()
    {
        foreach (Transform child in contentHolder)
        {
            Destroy(child.gameObject);
        }
    }

    public void SelectScreenshot(GameRecallScreenshot screenshot)
    {
        // Clearing every border first leaves at most one thumbnail highlighted.
        UnselectAllScreenshots();
        screenshot.Select();
        img.sprite = screenshot.sprite;
        imageId.text = "Image ID: "+ screenshot.imageId;
    }

    public void UnselectAllScreenshots()
    {
        foreach (GameRecallScreenshot screenshot in screenshots)
        {
            screenshot.Unselect();
        }
    }

    public void SetDate(DateTime dt)
    {
        date.text = dt.ToString("MMM dd, yyyy HH:mm:ss tt").ToUpper();
    }
}
