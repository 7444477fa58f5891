/*
 * Debug panel for the local-samples and demo input modes that mirrors the game controller's
 * LocalTicketController on screen. While enabled it refreshes its texts on the ticket controller's
 * OnUpdate, and reloads samples on OnLoad and on wager changes. It also restores a separate cash
 * balance for this mode on the PulltabsPlayer. On disable it saves the player's cash back into
 * that balance if local samples is still the selected mode. onInputModeChange and SetActive switch
 * the panel between the normal sample view and the demo view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using com.telbeno.common.log;

public class LocalSampleController : MonoBehaviour
{
	private static readonly ILog logger = LoggerFactory.getLogger(typeof(LocalSampleController));

	private LocalTicketController _ticketController;

    [Header("Local Samples")]
    [SerializeField] private GameObject localSamplesHolder;
	[SerializeField] private TextMeshProUGUI form;
	[SerializeField] private TextMeshProUGUI feature;
	[SerializeField] private TextMeshProUGUI payout;
	[SerializeField] private TextMeshProUGUI prize;
	[SerializeField] private TextMeshProUGUI play;
	[SerializeField] private TextMeshProUGUI id;
	[SerializeField] private TextMeshProUGUI total;
    [Header("Demo Mode")]
    [SerializeField] private GameObject demoModeHolder;
    [SerializeField] private TextMeshProUGUI demoForm;
    [SerializeField] private TextMeshProUGUI demoFeature;
    [SerializeField] private TextMeshProUGUI demoPayout;
    [SerializeField] private TextMeshProUGUI demoId;
    [SerializeField] private TextMeshProUGUI demoPlayTracker;

    private int localSamplesBalance;
	private bool randomPlays = false;

	private AbstractGameController gameController => Singleton<AbstractGameController>.Instance;
    
    private void OnEnable()
	{
		logger.PLAYER_DEBUG(GameLogCategory.HACKS, "Local Sample controller Enabled.");
        // The ticket controller is fetched once and then cached; if the game controller has none
        // yet, enabling subscribes to nothing and leaves the player's cash unchanged.
        if (_ticketController == null) {
            _ticketController = gameController.LocalTicketController;
            if (_ticketController == null) {
                return;
            }
        }

        _ticketController.OnUpdate += Refresh;
        _ticketController.OnLoad += Load;
        gameController.OnWagerChangeEvent += OnGameControllerWagerChanged;

        PulltabsPlayer.Instance.SetCashAmount(localSamplesBalance);
    }

	private void OnGameControllerWagerChanged(int wagerIndex)
	{
		// on wager index update we should re-calculate feature.
		_ticketController.LoadLocalSamples();
	}

	public void onInputModeChange(InputMode inputMode, bool demoMode = false)
    {
        if (inputMode == InputMode.LocalSamples)
        {
            // Reactivates only when the panel is hidden or the wrong view is showing; otherwise it
            // just restores this mode's cash balance, which OnEnable would otherwise have done.
            if (!this.gameObject.activeSelf || demoModeHolder.activeSelf != demoMode)
			{
                SetActive(true, demoMode);
			}
            else
            {
                PulltabsPlayer.Instance.SetCashAmount(localSamplesBalance);
            }
        }
        else
        {
            SetActive(false, false);
        }
    }

	private void OnDisable()
	{
        logger.PLAYER_DEBUG(GameLogCategory.HACKS, "Local Sample controller Disbled.");
        if (_ticketController != null) {
            _ticketController.OnUpdate -= Refresh;
            _ticketController.OnLoad -= Load;
        }

        Singleton<AbstractGameController>.IfInstanceNotNull((gameController) =>
        {
            if (gameController.SelectedInputMode == InputMode.LocalSamples)
            {
                localSamplesBalance = PulltabsPlayer.Instance.CashAmount;
            }
            gameController.OnWagerChangeEvent -= OnGameControllerWagerChanged;
        });
    }

    public void Load()
    {
        _ticketController.LoadLocalSamples();
    }

    public void Refresh()
	{
        // Demo mode
        if (_ticketController.DemoMode)
        {
            // Demo mode fills only the demo texts from a single tuple and returns, leaving the
            // local-sample texts as they were.
            var (formId, featureText, payoutAsStr, id, playTrack) = _ticketController.GetDemoModeCurrentTicketTextData();
            demoForm.text = formId;
            demoFeature.text = featureText;
            demoPayout.text = payoutAsStr + "%";
            demoId.text = id;
            demoPlayTracker.text = playTrack;

            return;
        }

        form.text = _ticketController.LoadForm;
		feature.text = _ticketController.GetLocalSamplesFeatureText();
		payout.text = gameController.CurrentPaytable.Payout.ToString() + "%";
		prize.text = _ticketController.prizeText;
		play.text = _ticketController.playText;
		id.text = _ticketController.idText;
		total.text = _ticketController.totalText;
	}

	public void PrizeSkip(int amount)
	{
		_ticketController.PrizeSkip(amount);
	}

	public void PlaySkip(int amount)
	{
		_ticketController.PlaySkip(amount);
	}

    public void SetActive(bool state, bool demoMode = false)
	{
		// Activating the GameObject runs OnEnable at once if its parents are active, which
		// subscribes and may cache the ticket controller before the checks below use it.
		this.gameObject.SetActive(state);
		if (state)
		{
			if (_ticketController != null && !_ticketController.Active)
			{
                _ticketController.SetActive(true);
            }
            localSamplesHolder.SetActive(!demoMode);
            demoModeHolder.SetActive(demoMode);
        }

        // Runs for both states, so even when hiding, an active ticket controller is given the
        // current paytable's form id and has its demo flag set to the passed value.
        if (_ticketController != null && _ticketController.Active) {
            _ticketController.LoadForm = gameController.CurrentPaytable.FormId;
            _ticketController.DemoMode = demoMode;
        }
    }

    public void ToggleRandomPlays()
	{
		randomPlays = !randomPlays;
		_ticketController.RandomPlays = randomPlays;
	}

    public void PlaySkipDemoMode(int amount)
    {
        _ticketController.SkipDemoModeTicketTracker(amount);
    }
}
