/*
 * Shows the current log file with the newest line first, split into pages of linesPerPage lines
 * that the operator steps through. Activate starts an asynchronous load that reads the whole file,
 * builds the pages list and renders page 1. The previous and next handlers then re-render one page
 * at a time. The loaded flag keeps navigation off until the pages list is complete, because
 * Activate clears the flag and the load finishes only after its await.
 */
using com.telbeno.common.log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LogViewerPanel : OperatorPanel
{
    [SerializeField]
    private Transform contentHolder;
    [SerializeField]
    private GameObject logLinePrefab;
    [SerializeField]
    private Text logText;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private TextMeshProUGUI pagesLabel;
    [SerializeField]
    private TextMeshProUGUI loading;

    [Header("Config")]
    [SerializeField]
    private int linesPerPage;
    private int lineCount;
    [SerializeField]
    private List<string> pages;
    private int currentPage = 1;
    private bool loaded = false;

    public override void Activate()
    {
        base.Activate();
        loaded = false;
        pagesLabel.text = "LOADING";
        loading.gameObject.SetActive(true);
        LoadLogs();
    }

    private async void LoadLogs()
    {
        pages = new List<string>();

        string[] newLine = { "\n" };
        // FileShare.ReadWrite allows the file to be opened while the logger still has it open for
        // writing.
        using (FileStream fs = File.Open(LoggerFactory.currentLogFileName,
            FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            byte[] fileBytes = new byte[fs.Length];
            await fs.ReadAsync(fileBytes, 0, (int)fs.Length);
            string[] logs = System.Text.Encoding.UTF8.GetString(fileBytes).Split(newLine, StringSplitOptions.None);

            // Reversing puts the newest line first. If the file ends with a newline, Split
            // produces an empty last entry, which becomes the first line after reversing.
            Array.Reverse(logs);

            string page = "";
            // With linesPerPage 3 and 7 lines, i reaches 3 and 6 and closes two full pages; the
            // last line is added as a third page after the loop.
            for (int i = 1; i <= logs.Length; i++)
            {
                page += logs[i - 1] + "\n";
                if (i % linesPerPage == 0)
                {
                    pages.Add(page);
                    page = "";
                }

            }
            if (page.Length > 0)
            {
                pages.Add(page);
            }

            // After the await, Unity's synchronization context resumes this method on the main
            // thread, so the UI can be updated here.
            currentPage = 1;
            UpdatePagesLabel();
            loading.gameObject.SetActive(false);
            ScrollToBottom(scrollRect);
            loaded = true;
        }
    }

    private void ScrollToBottom(ScrollRect scrollRect)
    {
        // In a ScrollRect, (0,0) is the bottom-left of the content.
        scrollRect.normalizedPosition = new Vector2(0, 0);
    }

    private void UpdatePagesLabel()
    {
        pagesLabel.text = currentPage + "/" + pages.Count;
        // Old rows are destroyed before the selected page's lines are created as new rows.
        foreach (Transform child in contentHolder)
        {
            Destroy(child.gameObject);
        }
        // Every page text ends in "\n", so this split also yields a trailing empty string, which
        // gets its own row.
        string[] logLines = pages[currentPage - 1].Split('\n');
        for (int i = 0; i < logLines.Length; i++)
        {
            string logLine = logLines[i];
            if (logLine.Length > 16200)
            {
                // Lines longer than the limit are cut and marked with " (...)".
                logLine = logLine.Substring(0, 16200) + " (...)";
            }
            Text newLogLine = GameObject.Instantiate(logLinePrefab, contentHolder).GetComponent<Text>();
            newLogLine.text = logLine;
            // Even-indexed rows are gray, which gives alternating row colors.
            if (i % 2 == 0)
            {
                newLogLine.color = Color.gray;
            }
        }
    }

    public void OnPreviousClick()
    {
        // Pages run from 1 to pages.Count. A click at either end, or before loading finishes, does
        // nothing and plays no sound.
        if (loaded && currentPage > 1)
        {
            OperatorMenuScreen.playBtnSound();
            currentPage--;
            UpdatePagesLabel();
        }
    }

    public void OnNextClick()
    {
        if (loaded && currentPage < pages.Count)
        {
            OperatorMenuScreen.playBtnSound();
            currentPage++;
            UpdatePagesLabel();
        }
    }
}
