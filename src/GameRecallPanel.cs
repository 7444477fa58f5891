/*
 * Lists game recall logs 23 per page and switches between this listing and a GameRecallDetails
 * view. Activate subscribes to the details' load-failure event, counts pages, loads the first page
 * and shows the listing. Disable removes that subscription. Page numbers are 1-based. Each page
 * change reloads entries from the cabinet and rebuilds the rows under listHolder.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using com.telbeno.cabinet;
using com.telbeno.cabinet.log;

public class GameRecallPanel : OperatorPanel
{
    [Header("References")]
    [SerializeField] private GameObject listingMode;
    [SerializeField] private Transform listHolder;
    public GameRecallDetails detailsMode;

    int maxPages = 1;
    /// <summary>
    /// 1-based here, unlike the events panel, so offsets are computed from currentPage - 1.
    /// </summary>
    int currentPage = 1;

    [Header("Prefabs")]
    [SerializeField] private GameObject headerPrefab;
    [SerializeField] private GameObject entryPrefab;

    [Header("Pagination")]
    [SerializeField] private TextMeshProUGUI pagesLabel;

    /// <summary>
    /// Set once the first page has loaded. Until then changePage ignores every request.
    /// </summary>
    bool loaded = false;

    List<GameRecallLog> entries;

    private int LINES_PER_PAGE => 23;

    public void EnableListing()
    {
        listingMode.gameObject.SetActive(true);
        // Showing one mode always hides the other, so only one of them is active at a time.
        DisableDetails();
    }

    private void DisableListing()
    {
        listingMode.gameObject.SetActive(false);
    }

    public void EnableDetails()
    {
        detailsMode.gameObject.SetActive(true);
        DisableListing();
    }

    private void DisableDetails()
    {
        detailsMode.gameObject.SetActive(false);
    }

    public override void Activate()
    {
        base.Activate();

        // Paired with the removal in Disable, so repeated activations do not stack handlers. A
        // failed detail load falls back to the listing.
        detailsMode.onLoadFailedEvent += OnGameRecallDetailsLoadFailed;

        InitGameRecall();
        EnableListing();
        DisplayCurrentPage();
    }

    public override void Disable()
    {
        base.Disable();

        detailsMode.onLoadFailedEvent -= OnGameRecallDetailsLoadFailed;
    }

    private void OnGameRecallDetailsLoadFailed()
    {
        EnableListing();
    }

    void ClearHolder()
    {
        foreach (Transform t in listHolder)
        {
            Destroy(t.gameObject);
        }
    }

    
    void InitGameRecall()
    {
        currentPage = 1;
        // Always counts at least one page. For example, 50 logs give floor(50 / 23) + 1 = 3 pages.
        maxPages = Mathf.FloorToInt(Cabinet.eventLogs.gameRecallLogCount() / LINES_PER_PAGE) + 1;
        LoadCurrentPageEntries();
        loaded = true;
    }

    void LoadCurrentPageEntries()
    {
        // Page 3 asks for 23 entries starting at (3 - 1) * 23 = 46.
        entries = new List<GameRecallLog>(Cabinet.eventLogs.getGameRecallLogs(LINES_PER_PAGE, (currentPage - 1) * LINES_PER_PAGE));
    }

    void DisplayCurrentPage()
    {
        ClearHolder();
        // The header is spawned first, so it stays above every entry row.
        Instantiate(headerPrefab, listHolder);

        for (int i = 0; i < entries.Count; i++)
        {
            GameRecallLog entry = entries[i];
            GameObject newEntry = Instantiate(entryPrefab, listHolder);
            GameRecallEntry entryRow = newEntry.GetComponent<GameRecallEntry>();
            // Each row receives this panel and its row index within the page.
            entryRow.Load(entry, this, i);
        }

        UpdatePagesLabel();
    }

    private void UpdatePagesLabel()
    {
        pagesLabel.text = currentPage.ToString() + "/" + maxPages.ToString();
    }

    public void changePage(int page)
    {
        if (loaded)
        {
            // Out-of-range requests do nothing, with no sound and no redraw. This covers Previous
            // on page 1 and Next on the last page.
            if (page >= 1 && page <= maxPages)
            {
                OperatorMenuScreen.playBtnSound();
                currentPage = page;
                LoadCurrentPageEntries();
                DisplayCurrentPage();
            }
        }
    }
    public void OnPreviousClick()
    {
        changePage(currentPage - 1);
    }

    public void OnNextClick()
    {
        changePage(currentPage + 1);
    }

    public void OnFirstPageClick()
    {
        changePage(1);
    }

    public void OnLastPageClick()
    {
        changePage(maxPages);
    }
}
