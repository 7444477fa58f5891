/*
 * Operator panel for failed pix transactions. Opening it requests the transaction history; the
 * network layer reports back through the public success and failure methods, and the labels then
 * show the first transaction. The sync button asks the network to sync the pix balance, and on
 * success the history is fetched again so the labels refresh. A shared warning screen shows
 * progress and results. The sync button stays dimmed and disabled until a loaded first transaction
 * is unsolved.
 */
using com.telbeno.cabinet.network;
using com.telbeno.cabinet;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class SyncCreditsPanel : OperatorPanel
{
	[SerializeField]
	private WarningScreen warningScreen;

	[Header("Buttons")]
	[SerializeField]
	private Button syncCreditsButton;
	[SerializeField]
	private Button DEVsyncCreditsButton;

	[Header("Labels")]
	[SerializeField]
	private TextMeshProUGUI operationLabel;
	[SerializeField]
	private TextMeshProUGUI stepFailedLabel;
	[SerializeField]
	private TextMeshProUGUI failedTimeLabel;
	[SerializeField]
	private TextMeshProUGUI solvedLabel;
	[SerializeField]
	private TextMeshProUGUI pixBalanceLabel;
	[SerializeField]
	private TextMeshProUGUI pilotBalanceLabel;

	[Header("Panel")]
	[SerializeField]
	private Transform holder;
	[SerializeField]
	private TextMeshProUGUI infoDisplay;

	[Header("Pagination")]
	[SerializeField]
	private Button pageLeft;
	[SerializeField]
	private Button pageRight;
	[SerializeField]
	private TextMeshProUGUI paginationLabel;

	private int currentPage;
	private int totalPages;
	private int linesPerPage;

	[Header("Prefabs (One Column)")]
	[SerializeField]
	private GameObject logHeaderOneColumn;
	[SerializeField]
	private GameObject logLineOneColumn;

	/// <summary>
	/// These are label prefixes: ClearLabels shows them bare, and the detail setters append values
	/// after them.
	/// </summary>
	private string LABEL_OPERATION_BASE = "Operation: ";
	private string LABEL_STEP_fAILED_BASE = "Step Failed: ";
	private string LABEL_FAILED_TIME_BASE = "Failed Time: ";
	private string LABEL_SOLVED_BASE = "Solved: ";
	private string LABEL_PIX_BALANCE_BASE = "Pix Initial Balance: ";
	private string LABEL_PILOT_BALANCE_BASE = "Pilot Initial Balance: ";

	/// <summary>
	/// Holds the last history answer received; it is replaced on every successful fetch.
	/// </summary>
	private CabinetNetwork.PixHistoryAnswer currentTransactionHistory;

	private void Awake()
	{
		AddButtonsListeners();
	}
	
	private void AddButtonsListeners()
	{
		syncCreditsButton.onClick.AddListener(() => SyncCredits());
		// Both buttons run the same sync.
		DEVsyncCreditsButton.onClick.AddListener(() => SyncCredits());
		pageLeft.onClick.AddListener(OnPageLeft);
		pageRight.onClick.AddListener(OnPageRight);
	}

	private void SyncCredits()
	{
		Cabinet.network.pixSyncBalance();
		warningScreen.ActivateWarning("Performing sync operation, please wait");
	}

	public override void Activate()
	{
		base.Activate();

		ClearHolder();
		ClearLabels();
		// Sync stays disabled until a history answer arrives whose first transaction is unsolved.
		SetSyncButtonEnabled(false);

		// Without a pix token, no request is sent and the warning closes with a hint to reset the
		// application.
		if (string.IsNullOrEmpty(Cabinet.model.pixToken))
		{
			warningScreen.DeactivateWarning("No pix token detected on this machine, please reset the application", 3);
			return;
		}

		warningScreen.ActivateWarning("Updating transaction info, please wait");
		Cabinet.network.pixGetTransactionHistory();
	}

	private void ClearHolder()
	{
		// Unity defers Destroy to the end of the frame, so the old children are still present
		// during this frame.
		foreach (Transform child in holder)
			Destroy(child.gameObject);
	}

	private void ClearLabels()
	{
		operationLabel.text = LABEL_OPERATION_BASE;
		stepFailedLabel.text = LABEL_STEP_fAILED_BASE;
		failedTimeLabel.text = LABEL_FAILED_TIME_BASE;
		solvedLabel.text = LABEL_SOLVED_BASE;
		pixBalanceLabel.text = LABEL_PIX_BALANCE_BASE;
		pilotBalanceLabel.text = LABEL_PILOT_BALANCE_BASE;
	}

	private void SetTransactionUIOnlyLabels(CabinetNetwork.PixHistoryAnswer pixHistory)
    {
		// Only the first transaction is shown; the caller checks the empty flag first, because
		// content[0] needs at least one entry.
		CabinetNetwork.PixTransaction data = pixHistory.content[0];
		ClearLabels();
		SetSyncButtonEnabled(true);

		operationLabel.text = LABEL_OPERATION_BASE + data.operationName;
		stepFailedLabel.text = LABEL_STEP_fAILED_BASE + data.GetTranslatedStepFailed();
		failedTimeLabel.text = LABEL_FAILED_TIME_BASE + data.FailedTimeLocal.ToString();
		solvedLabel.text = LABEL_SOLVED_BASE + data.solved.ToString();
		pixBalanceLabel.text = LABEL_PIX_BALANCE_BASE + data.pixBalance.ToString();
		pilotBalanceLabel.text = LABEL_PILOT_BALANCE_BASE + data.pilotBalance.ToString();

		// For a solved transaction the button ends up disabled.
		if (data.solved)
			SetSyncButtonEnabled(false);
	}

	private void SetTransactionUI(CabinetNetwork.PixHistoryAnswer pixHistory)
	{
		ClearHolder();
        SetSyncButtonEnabled(false);

        // One Columns
        GameObject header = logHeaderOneColumn;
        GameObject line = logLineOneColumn;

        Instantiate(header, holder);

        for (int i = 0; i < pixHistory.content.Count; i++)
		{
            string oneColumnResume = pixHistory.content[i].GetResume();
            LogLine logLine = Instantiate(line, holder).GetComponent<LogLine>();
            logLine.onButtonClickEvent += UpdateInfoDisplay;
            logLine.LoadJustResume(oneColumnResume);
            // i % 2 alternates 0,1,0,1, so neighbouring rows get different line colors.
            logLine.SetLineColorType(i % 2);

            // A single unsolved entry anywhere in the list is enough to enable sync.
            if (!pixHistory.content[i].solved)
            {
                SetSyncButtonEnabled(true);
            }
        }
    }

	private void UpdateInfoDisplay(string message)
	{
		infoDisplay.text = message;
	}

	private void UpdatePaginationInfo(int number, int totalPages, int size)
	{
		this.currentPage = number;
		this.totalPages = totalPages;
		this.linesPerPage = size;
		UpdatePaginationLabel();
	}

	public void GetPixTransactionHistoryPageSucceded(CabinetNetwork.PixHistoryAnswer pixHistory)
	{
		currentTransactionHistory = pixHistory;

		// An empty answer leaves the labels at their bare prefixes and the sync button disabled.
		if (currentTransactionHistory.empty)
		{
			warningScreen.DeactivateWarning("There are no failed transactions on this machine.", 3);
			return;
		}

		warningScreen.DeactivateWarning("Finished updating transaction info", 3);

		SetTransactionUIOnlyLabels(pixHistory);
	}

	public void GetPixTransactionHistoryPageFailed()
	{
		warningScreen.DeactivateWarning("Could not update info, check your network connection", 3);
	}

	public void SyncCreditsSucceded()
	{
		// Keeps the warning open and fetches the history again; the success callback of that fetch
		// closes the warning.
		warningScreen.ActivateWarning("Credits synced, updating info");
		Cabinet.network.pixGetTransactionHistory();
	}

	public void SyncCreditsFailed()
	{
		warningScreen.DeactivateWarning("Could not sync credits, check your network connection", 3);
	}

	public void OnPageLeft()
	{
        OperatorMenuScreen.playBtnSound();
        if (currentPage - 1 >= 0)
			currentPage--;
	}

	public void OnPageRight()
	{
        OperatorMenuScreen.playBtnSound();
        // currentPage is zero-based, so with 3 pages it can rise from 1 to 2 but not past 2.
        if (currentPage + 2 <= totalPages)
			currentPage++;
	}

	public void UpdatePaginationLabel()
	{
		// The page is shown one-based: page index 0 of 3 reads "1 / 3".
		paginationLabel.text = (currentPage + 1).ToString() + " / " + totalPages.ToString();
	}

	private void SetSyncButtonEnabled(bool value)
	{
		Color color = syncCreditsButton.image.color;
		// Dims the image to quarter opacity and disables the Button component so clicks are
		// ignored; DEVsyncCreditsButton is not affected.
		color.a = value ? 1 : 0.25f;
		syncCreditsButton.image.color = color;
		syncCreditsButton.enabled = value;
	}
}
