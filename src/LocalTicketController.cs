/*
 * Loads sample ticket databases for form IDs from Addressables JSON, caches each one deserialized
 * by form ID, and hands out their tickets as JSON strings, either in sequence, at random or in a
 * demo order. While the game's input mode is LocalSamples, a coroutine pre-caches every paytable's
 * form on a worker thread. Update reloads the database whenever loadForm changes, using the cache
 * when it can. LoadLocalSamples must run after a database is set: it turns the answer entries into
 * sorted prize groups, which the prize/play cursor, the text properties and GetNextTicket read,
 * and it builds the demo order. OnLoad and OnUpdate tell listeners when a load ends or a cursor
 * moves. Every loaded TextAsset is kept in a static list, so it can be released before the next
 * caching pass and on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using core.models;
using com.telbeno.common.log;
using _Core._Scripts.Utility;

public class LocalTicketController : MonoBehaviour
{
    /// <summary>
    /// Form ID of the database to show. Update compares it with lastForm every frame, so setting it
    /// from the inspector or through LoadForm starts a reload.
    /// </summary>
    [SerializeField] string loadForm = "4301";
    /// <summary>
    /// Tickets kept by ResetTicketDataset for the current feature filter; cleared at the start of
    /// every database load.
    /// </summary>
    IList<SampleTicketModel> ticketDataset = new List<SampleTicketModel>();
    /// <summary>
    /// Deserialized databases keyed by form ID, filled by the caching coroutines and LoadJson. The
    /// first model stored for a form is kept and later ones are ignored. Emptied in OnDisable.
    /// </summary>
    Dictionary<string, SampleDatabaseModel> cachedDatabaseModels = new Dictionary<string, SampleDatabaseModel>();
    protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(LocalTicketController));

    /// <summary>
    /// Static, so it holds the assets loaded by every instance; UnLoadFormsAssets releases each of
    /// them through Addressables.
    /// </summary>
    static List<TextAsset> formsAssets = new List<TextAsset>();

    /// <summary>
    /// Filter used by the last ResetTicketDataset call; a finished load rebuilds the dataset only
    /// when featureFilter differs from it.
    /// </summary>
    string lastFeatureFilter;
    SampleDatabaseModel database;
    /// <summary>
    /// Starts null, so the first Update that passes the hacks check always loads loadForm.
    /// </summary>
    string lastForm;
    /// <summary>
    /// Sorted feature names from the last ResetTicketDataset; null until it has run.
    /// </summary>
    string[] allFeatures;

    //demo mode variables
    List<LocalSampleFeature> localSamples = new List<LocalSampleFeature>();
    /// <summary>
    /// Maps a bonus name to indexes into auxLocalSamples. demoModeKeys keeps the bonus names in the
    /// order they were first met, and demoModeIndexes holds, per group, the next list position to
    /// take, or -1 once that group is used up.
    /// </summary>
    Dictionary<string, List<int>> demoModeSamplesAuxDict = new Dictionary<string, List<int>>();
    List<string> demoModeKeys = new List<string>();
    List<int> demoModeIndexes = new List<int>();
    /// <summary>
    /// Demo play order built by LoadDemoModeSamples; demoModeSamplesIndex points into it.
    /// </summary>
    List<LocalSampleFeature> demoModeSamples = new List<LocalSampleFeature>();
    /// <summary>
    /// Copy of the demo entry at demoModeSamplesIndex, since LocalSampleFeature is a struct;
    /// refreshed by UpdateCurrentDemoModeTicketFeature.
    /// </summary>
    public LocalSampleFeature currentDemoModeTicketFeature;
    List<LocalSampleFeature> auxLocalSamples;
    int demoModeSamplesIndex;

    public int nextTicket = 0;
    /// <summary>
    /// Id of the ticket returned by the last sequential GetNextTicket call; demo and random modes
    /// leave it unchanged.
    /// </summary>
    public int LastTicketId = 0;

    public event Action OnLoad;
    public event Action OnUpdate;

    public string[] AllFeatures => allFeatures;

    [StringInList(typeof(LocalTicketController), "AllSampleFeatures")]
    public string featureFilter;

    public bool RandomPlays { get; set; }

    public bool DemoMode { get; set; }

    public string SelectedForm
    {
        get { return this.loadForm; }
    }

    public bool Active { get; private set; }

    private AbstractGameController gameController { get => Singleton<AbstractGameController>.Instance; }
    AutoplayTerminal autoplay => Singleton<AutoplayTerminal>.Instance;
    public string LoadForm
    {
        get => loadForm;
        set => loadForm = value;
    }

    /// <summary>
    /// Shared by both caching coroutines: a new deserialization aborts any thread of the previous
    /// one that is still running.
    /// </summary>
    private WaitForThreadedTask waitForDeserialization;

    /// <summary>
    /// Last form request made by the caching coroutines; LoadTicketDatabase uses its own local
    /// handle instead.
    /// </summary>
    private AsyncOperationHandle<TextAsset> resourceRequest;

    /// <summary>
    /// Loads all forms on start, caches them.
    /// </summary>
    /// <returns></returns>
    private IEnumerator Start()
    {
        // Caching starts at once if the game is already in LocalSamples mode; otherwise it waits
        // for the mode event.
        gameController.OnInputModeChangedEvent += GameControllerInputModeChanged;
        if (gameController.SelectedInputMode == InputMode.LocalSamples)
        {
            GameControllerInputModeChanged(InputMode.LocalSamples);
        }
        // The wager handler is attached only after a one-second wait. From then on, each wager
        // change restarts caching from the new wager's position in the paytable ring.
        yield return YieldInstructionUtility.RequestWaitForSeconds(1);
        gameController.OnWagerChangeEvent += (wagerValue) =>
        {
            GameControllerInputModeChanged(gameController.SelectedInputMode);
        };
    }
    void OnDisable()
    {
        // Only the deserialized models are dropped; loaded TextAssets stay in formsAssets until
        // the next caching pass or OnDestroy.
        cachedDatabaseModels?.Clear();
        logger.PLAYER_WARNING(GameLogCategory.DEFINITIONS, "Cleared all current game cached Forms.");
    }

    private Coroutine cacheRoutine;

    //WARNING: feiote para prevenir out of memory exceptions
    private void GameControllerInputModeChanged(InputMode inputMode)
    {
        // Any running caching pass is stopped first so the new one does not run alongside it on
        // the shared request field; a new pass starts only for LocalSamples.
        if (inputMode == InputMode.LocalSamples)
        {
            if (cacheRoutine != null)
            {
                StopCoroutine(cacheRoutine);
            }
            cacheRoutine = StartCoroutine(CacheDataBaseModel());
        }
        else
        {
            if (cacheRoutine != null)
            {
                StopCoroutine(cacheRoutine);
            }
        }
    }
    /// <summary>
    /// Loads and deserializes, one at a time, each paytable form that is not cached yet. It stops
    /// as soon as the input mode leaves LocalSamples, checked before and after each load.
    /// Previously loaded TextAssets are released first.
    /// </summary>
    private IEnumerator CacheDataBaseModel()
    {
        UnLoadFormsAssets();
        string formID = string.Empty;
        PaytableValues[] paytables = PulltabsPlayer.Instance.ActiveGameData.GetPaytables(true);
        for (int i = 0; i < paytables.Length; i++)
        {
            // Walks the paytables as a ring that starts just after the current wager, so the
            // current wager's form comes last. Example: 4 paytables and WagerIndex 2 give indexes
            // 3, 0, 1, 2.
            int index = (int)Mathf.Repeat(i + gameController.WagerIndex + 1, paytables.Length);
            formID = paytables[index].FormId;
            if (cachedDatabaseModels.ContainsKey(formID))
            {
                continue;
            }
            if (!resourceRequest.IsValid())
            {
                yield return new WaitUntil(() => resourceRequest.IsDone);
            }

            if (gameController.SelectedInputMode != InputMode.LocalSamples)
            {
                break;
            }

            string gametag = PulltabsPlayer.Instance.ActiveGameData.GameTag;
            // The path is built from the active game tag and the form ID; the handle is kept in
            // the field and awaited on the next line.
            resourceRequest = Addressables.LoadAssetAsync<TextAsset>($"Assets/_HackData/Tickets/{gametag}/{formID}.json");
            yield return new WaitUntil(() => resourceRequest.IsDone);
            if (gameController.SelectedInputMode != InputMode.LocalSamples)
            {
                break;
            }
            string content = "";
            if (resourceRequest.Result != null)
            {
                var result = resourceRequest.Result;
                // Recorded so UnLoadFormsAssets can release it later.
                formsAssets.Add(result);
                content = result.text;
            }
            else
            {
                logger.PLAYER_DEBUG(LogCategory.DEFINITIONS, $"Content is null");
                // A missing asset skips only this form; the loop goes on with the next one.
                continue;
            }

            SampleDatabaseModel dataBaseModel = null;

            // A thread from an earlier deserialization is aborted before a new one starts, since
            // only one waitForDeserialization is tracked.
            if (waitForDeserialization != null)
            {
                if (waitForDeserialization.thread != null)
                {
                    if (waitForDeserialization.thread.IsAlive)
                    {
                        waitForDeserialization.thread.Abort();
                    }
                }
            }

            waitForDeserialization = new WaitForThreadedTask(() =>
            {
                // Runs off the main thread at highest priority; the result reaches the coroutine
                // through the captured local, which is read after the yield.
                dataBaseModel = PulltabsUtility.Deserialize<SampleDatabaseModel>(content, true);

            }, System.Threading.ThreadPriority.Highest);

            yield return waitForDeserialization;

            // Checked again because LoadTicketDatabase can cache the same form while this pass was
            // waiting.
            if (!cachedDatabaseModels.ContainsKey(formID))
            {
                cachedDatabaseModels.Add(formID, dataBaseModel);
                logger.PLAYER_WARNING(LogCategory.DEFINITIONS, $"Form ID: {formID} cached!");
            }

        }
    }

    /// <summary>
    /// Public variant that caches every paytable's form in paytable order, without the input-mode
    /// checks. It catches deserialization errors, logs them and caches only non-null models.
    /// </summary>
    public IEnumerator CacheAllDataBaseModel()
    {
        UnLoadFormsAssets();

        string formID = string.Empty;
        string content = "";

        PaytableValues[] paytables = PulltabsPlayer.Instance.ActiveGameData.GetPaytables(true);
        for (int i = 0; i < paytables.Length; i++)
        {
            formID = paytables[i].FormId;
            if (cachedDatabaseModels.ContainsKey(formID))
            {
                continue;
            }

            if (!resourceRequest.IsValid())
            {
                yield return new WaitUntil(() => resourceRequest.IsDone);
            }
            string gametag = PulltabsPlayer.Instance.ActiveGameData.GameTag;
            resourceRequest = Addressables.LoadAssetAsync<TextAsset>($"Assets/_HackData/Tickets/{gametag}/{formID}.json");
            yield return new WaitUntil(() => resourceRequest.IsDone);
            content = string.Empty;
            if (resourceRequest.Result != null)
            {
                var result = resourceRequest.Result;
                formsAssets.Add(result);
                content = result.text;
            }
            else
            {
                logger.PLAYER_DEBUG(LogCategory.DEFINITIONS, $"Content is null");
                continue;
            }

            SampleDatabaseModel dataBaseModel = null;

            if (waitForDeserialization != null)
            {
                if (waitForDeserialization.thread != null)
                {
                    if (waitForDeserialization.thread.IsAlive)
                    {
                        waitForDeserialization.thread.Abort();
                    }
                }
            }

            waitForDeserialization = new WaitForThreadedTask(() =>
            {
                try { dataBaseModel = PulltabsUtility.Deserialize<SampleDatabaseModel>(content, true); }
                catch (Exception e) { logger.PLAYER_EXCEPTION(LogCategory.DEFINITIONS, e, $"Failed to deserialize Form ID: {formID}");}

            }, System.Threading.ThreadPriority.Highest);

            yield return waitForDeserialization;

            if (dataBaseModel != null && !cachedDatabaseModels.ContainsKey(formID))
            {
                cachedDatabaseModels.Add(formID, dataBaseModel);
                logger.PLAYER_DEBUG(LogCategory.DEFINITIONS, $"Form ID: {formID} cached!");
            }
        }
    }

    private void Update()
    {
        // Loading is blocked only when a GameTerminal exists and has hacks disabled; with no
        // GameTerminal the check passes.
        if (GameTerminal.Instance && !GameTerminal.Instance.isHacksEnabled)
        {
            return;
        }

        // lastForm is updated before the load starts, so a slow load is not started again on the
        // next frame.
        if (this.loadForm != this.lastForm)
        {
            this.lastForm = this.loadForm;
            StartCoroutine(this.LoadTicketDatabase(this.loadForm, this.OnLoadFinished));
        }
    }

    private void OnLoadFinished()
    {
        // Both events fire even when the load failed and database is null.
        this.OnLoad?.Invoke();
        this.OnUpdate?.Invoke();
        logger.PLAYER_WARNING(LogCategory.DEFINITIONS, $"TICKET LOAD FINISHED");

        if (this.featureFilter != this.lastFeatureFilter)
        {
            this.lastFeatureFilter = this.featureFilter;
            this.ResetTicketDataset(this.featureFilter);
        }
    }

    /// <summary>
    /// Returns the next ticket as JSON. Demo mode takes precedence over random plays; otherwise the
    /// ticket under the prize/play cursor is returned and the cursor moves on by one play.
    /// </summary>
    public string GetNextTicket()
    {
        if (DemoMode)
        {
            return GetDemoModeTicket();
        }

        if (this.RandomPlays)
        {
            return this.GetRandomTicket();
        }

        // Serialized before PlaySkip moves the cursor, so the caller gets the ticket that was on
        // display.
        string data = PulltabsUtility.Serialize<SampleTicketModel>(this.currentTicket, true, PulltabsUtility.ESerializer.Newtonsoft);

        LastTicketId = currentTicket.ticket.id;

        this.PlaySkip(1);
        logger.PLAYER_DEBUG(LogCategory.DEFINITIONS, "[LOCAL SAMPLES][TICKET: ] " + data);
        return data;
    }

    /// <summary>
    /// Picks a prize group uniformly, then a ticket inside it, so tickets in small groups come up
    /// more often than tickets in large ones. The int overload of Random.Range excludes the upper
    /// bound. Needs at least one group with tickets.
    /// </summary>
    public string GetRandomTicket()
    {
        var i = UnityEngine.Random.Range(0, this.localSamples.Count);
        var j = UnityEngine.Random.Range(0, this.localSamples[i].tickets.Length);
        return PulltabsUtility.Serialize<SampleTicketModel>(this.localSamples[i].tickets[j], true);
    }

    /// <summary>
    /// Sets database for a form, from the cache or else from the form's Addressables JSON, and
    /// calls onloadfinished at the end even when nothing loaded.
    /// </summary>
    private IEnumerator LoadTicketDatabase(string form, Action onloadfinished)
    {
        string gametag = PulltabsPlayer.Instance.ActiveGameData.GameTag;
        logger.PLAYER_DEBUG(LogCategory.DEFINITIONS, "Loading ticket database. Form = " + form);
        // Cleared first so that a failed load leaves database null, which ResetTicketDataset and
        // LoadLocalSamples check.
        database = null;
        this.ticketDataset.Clear();

        // On a cache hit the coroutine never yields, so the callback runs inside the
        // StartCoroutine call in Update.
        if (this.cachedDatabaseModels.TryGetValue(form, out SampleDatabaseModel cachedModel))
        {
            database = cachedModel;
        }
        else
        {
            logger.PLAYER_DEBUG(LogCategory.DEFINITIONS, "LOADING TICKETS FOR FORM " + form);
            // A default handle is invalid, so if LoadAssetAsync throws, the IsValid check below
            // skips the wait and the parse.
            var request = new AsyncOperationHandle<TextAsset>();

            try
            {
                request = Addressables.LoadAssetAsync<TextAsset>($"Assets/_HackData/Tickets/{gametag}/{form}.json");
            }
            catch (Exception e)
            {
                logger.PLAYER_DEBUG(LogCategory.DEFINITIONS, $"Could not load tickets from Assets/_HackData/Tickets/{gametag}/{form}.json");
                logger.PLAYER_DEBUG(LogCategory.DEFINITIONS, $"Exception: {e.Message} - {e.StackTrace}");
            }

            if (request.IsValid())
            {
                yield return new WaitUntil(() => request.IsDone);
                if (request.Result != null)
                {
                    var result = request.Result;
                    // Recorded so UnLoadFormsAssets can release it later.
                    formsAssets.Add(result);
                    var content = request.Result.text;

                    if (content != null)
                    {
                        this.LoadJson(form, content);
                    }
                }
            }
        }
        onloadfinished();
    }

    /// <summary>
    /// Deserializes on the main thread with Newtonsoft. database is set in every case, but the
    /// model is cached only if the form is not cached yet.
    /// </summary>
    private void LoadJson(string form, string content)
    {
        database = PulltabsUtility.Deserialize<SampleDatabaseModel>(content, true, PulltabsUtility.ESerializer.Newtonsoft);
        if (!cachedDatabaseModels.ContainsKey(form))
        {
            cachedDatabaseModels.Add(form, database);
        }
    }

    /// <summary>
    /// Writes the text to a form_PLAIN.json file beside the form's JSON, overwriting any existing
    /// file; the relative path resolves against the process working directory.
    /// </summary>
    private void SaveJson(string content, string form)
    {
        string gametag = PulltabsPlayer.Instance.ActiveGameData.GameTag;
        using (var writer = new StreamWriter(string.Format("Assets/_HackData/Tickets/{0}/{1}_PLAIN.json", gametag, form), false))
        {
            writer.Write(content);
            writer.Close();
        }
    }

    /// <summary>
    /// Rebuilds ticketDataset from database.answer for a filter and recomputes allFeatures. null,
    /// all and expectation take every entry; any other value takes only entries whose bonus, or
    /// base when an entry has none, equals it. The expectation filter then keeps only tickets
    /// carrying an almost_win.
    /// </summary>
    private void ResetTicketDataset(string featureFilter)
    {
        logger.PLAYER_DEBUG(LogCategory.DEFINITIONS, $"Reset ticket dataset. FeatureFilter= {featureFilter} LastFeatureFilter= {this.lastFeatureFilter}");

        if (this.database == null)
        {
            return;
        }

        this.ticketDataset.Clear();

        // The three fixed names are always offered, plus each bonus name found; the sorted set
        // drops duplicates and orders the result.
        ISet<string> features = new SortedSet<string>();

        features.Add("all");
        features.Add("base");
        features.Add("expectation");

        if (this.database.answer != null)
        {
            foreach (var entry in this.database.answer)
            {
                if (entry.bonus != null)
                {
                    features.Add(entry.bonus);
                }

                var feature = entry.bonus == null ? "base" : entry.bonus;

                if (featureFilter == null || featureFilter == "all" || featureFilter == "expectation" || feature == featureFilter)
                {
                    foreach (var ticket in entry.plays)
                    {
                        if (featureFilter == "expectation")
                        {
                            if (this.IsExpectationTicket(ticket))
                            {
                                this.ticketDataset.Add(ticket);
                            }
                        }
                        else
                        {
                            this.ticketDataset.Add(ticket);
                        }
                    }
                }
            }
        }

        this.allFeatures = new string[features.Count];
        features.CopyTo(this.allFeatures, 0);
        this.nextTicket = 0;
    }

    /// <summary>
    /// An expectation ticket has gameplay data with an almost_win value.
    /// </summary>
    private bool IsExpectationTicket(SampleTicketModel ticket)
    {
        return ticket.play.gameplay != null && ticket.play.gameplay.almost_win != null;
    }

    /// <summary>
    /// Cursor state for sequential play: currentPrize indexes localSamples and currentPlay indexes
    /// that group's tickets. maxPrizes and maxTotal are set by LoadLocalSamples.
    /// </summary>
    int maxPrizes;
    int currentPrize;
    int currentPlay;
    int maxTotal;
    /// <summary>
    /// Ticket count of the current group, so it changes whenever currentPrize moves.
    /// </summary>
    int maxPlays
    {
        get
        {
            return localSamples[currentPrize].tickets.Length;
        }
    }

    /// <summary>
    /// 1-based position of the current ticket across all groups, as numbered in LoadLocalSamples.
    /// </summary>
    int currentTotal
    {
        get
        {
            return currentTicket.total_index;
        }
    }
    SampleTicketModel currentTicket
    {
        get
        {
            return localSamples[currentPrize].tickets[currentPlay];
        }
    }

    public string currentBonus
    {
        get
        {
            return localSamples[currentPrize].bonus;
        }
    }

    public string currentGameplayBonus
    {
        get
        {
            return localSamples[currentPrize].gameplayBonus;
        }
    }
    public string currentFeature
    {
        get
        {
            return localSamples[currentPrize].feature;
        }
    }
    /// <summary>
    /// Display strings are 1-based: the third of five groups shows 3 / 5. Like the properties
    /// above, they index localSamples and throw while it is empty; only idText checks for that
    /// case.
    /// </summary>
    public string prizeText
    {
        get
        {
            return (currentPrize + 1).ToString() + " / " + maxPrizes.ToString();
        }
    }
    public string playText
    {
        get
        {
            return (currentPlay + 1).ToString() + " / " + maxPlays.ToString();
        }
    }
    public string idText
    {
        get
        {
            if (localSamples.Count <= 0)
            {
                return "";
            }
            else
            {
                return currentTicket.ticket.id.ToString();
            }
        }
    }

    public string totalText
    {
        get
        {
            return currentTotal.ToString() + " / " + maxTotal.ToString();
        }
    }
    /// <summary>
    /// Turns the loaded database into one prize group per answer entry, sorts the groups, numbers
    /// every ticket, and resets the cursor and the demo order. Does nothing without a database;
    /// each entry needs at least one play, since plays[0] is read.
    /// </summary>
    public void LoadLocalSamples()
    {
        if (database != null && database.answer != null)
        {
            this.localSamples.Clear();
            this.maxTotal = 0;
            foreach (var entry in database.answer)
            {
                var localSample = new LocalSampleFeature();
                localSample.form = entry.form;
                localSample.value = entry.value;
                localSample.range = new Vector2(this.maxTotal, this.maxTotal + entry.samples);

                if (entry.bonus == null)
                {
                    localSample.bonus = "base";
                    localSample.feature = $"base - {MoneyFormatter.formatWithoutSpace(entry.value, true)}";
                    // Sort key is the bonus name, a dash and the value padded to eight digits, so
                    // string order groups by bonus and then by value: 250 gives base-00000250,
                    // which sorts before base-00001000.
                    localSample.sortableFeature = "base-" + entry.value.ToString("D8");
                }
                else
                {
                    localSample.bonus = entry.bonus;
                    localSample.feature = $"{entry.bonus} - {MoneyFormatter.formatWithoutSpace(entry.value, true)}";
                    localSample.sortableFeature = entry.bonus + "-" + entry.value.ToString("D8");
                }
                localSample.tickets = entry.plays;

                if (entry.plays[0].play.gameplay != null && entry.plays[0].play.gameplay.bonus != null)
                {
                    // The gameplay bonus label comes from the first play only and goes through the
                    // server's custom alias.
                    string gameplayBonus = gameController.ServerData.GetGameplayBonusCustomAlias(entry.plays[0].play.gameplay.bonus);
                    localSample.gameplayBonus = gameplayBonus;
                }

                // Each substitution name found anywhere in the first play's JSON puts its alias in
                // front of the label; with matches A and then B, the label reads B - A - base -
                // followed by the amount.
                var substitionNames = gameController.ServerData.RawSubstitutionNames;
                if (substitionNames != null && substitionNames.Length > 0)
                {
                    string serialized = PulltabsUtility.Serialize(entry.plays[0], true);
                    for (int i = 0; i < substitionNames.Length; i++)
                    {
                        var substitutionName = substitionNames[i];
                        if (serialized.Contains(substitutionName.name))
                        {
                            localSample.feature = $"{substitutionName.alias} - {localSample.feature}";
                        }
                    }

                }

                localSamples.Add(localSample);
            }

            //sorting feature by reward (lower first)
            this.localSamples.Sort((LocalSampleFeature a, LocalSampleFeature b) => a.sortableFeature.CompareTo(b.sortableFeature));

            // Numbers the tickets 1-based across the sorted groups: groups of 3 and 2 tickets get
            // 1 to 3 and 4 to 5, and maxTotal becomes 5. The index is written onto the ticket
            // objects held by the groups.
            int countTotal = 0;
            foreach (var sampleFeature in localSamples)
            {
                foreach (var sample in sampleFeature.tickets)
                {
                    countTotal++;
                    sample.total_index = countTotal;
                }
            }
            maxTotal = countTotal;

            maxPrizes = localSamples.Count;
            currentPrize = 0;
            currentPlay = 0;
            // The demo order is rebuilt from the new groups. It needs at least one group, since
            // UpdateCurrentDemoModeTicketFeature reads its first entry.
            LoadDemoModeSamples();
            OnUpdate?.Invoke();
        }
    }
    /// <summary>
    /// Moves by whole groups and wraps only once at either end, not by modulo. With 3 groups, -1
    /// from group 0 goes to 2, and +1 from group 2 goes to 0 and sets the autoplay flag
    /// WasOnLastTicket. The play index always restarts at 0.
    /// </summary>
    public void PrizeSkip(int amount)
    {
        currentPrize += amount;
        if (currentPrize < 0)
        {
            currentPrize = maxPrizes - 1;
        }
        else if (currentPrize >= maxPrizes)
        {
            currentPrize = 0;
            autoplay.WasOnLastTicket = true;
        }
        currentPlay = 0;
        OnUpdate?.Invoke();
    }

    /// <summary>
    /// Moves within the current group. Stepping before the first play or past the last moves to the
    /// previous or next group, where PrizeSkip resets the play to 0 and fires OnUpdate itself, so
    /// the clamped values set here do not last. Example: PlaySkip(-1) on play 0 of group 2 lands on
    /// play 0 of group 1.
    /// </summary>
    public void PlaySkip(int amount)
    {
        currentPlay += amount;
        if (currentPlay < 0)
        {
            currentPlay = 0;
            PrizeSkip(-1);
        }
        else if (currentPlay >= maxPlays)
        {
            currentPlay = maxPlays - 1;
            PrizeSkip(1);
        }
        else
        {
            OnUpdate?.Invoke();
        }
    }

    public void SetActive(bool value)
    {
        this.Active = value;
    }

    /// <summary>
    /// Builds rich text for the current group: the server's alias for its bonus in bold, with the
    /// gameplay bonus appended when there is one, and the feature label on a new line.
    /// </summary>
    public string GetLocalSamplesFeatureText()
    {
        string bonusName = this.gameController.ServerData.GetFeatureAlias(currentBonus);

        if (currentGameplayBonus != null)
        {
            bonusName = $"{bonusName} - {currentGameplayBonus}";
        }

        string feature = currentFeature;
        return $"<b>{bonusName}</b>\n{feature}";
    }

    /// <summary>
    /// Builds the demo play order. Samples are sorted by value from high to low, grouped by the
    /// first ticket's play bonus (base if none), then taken round-robin, one per group per pass,
    /// each group from its highest value down, until every group is used up.
    /// </summary>
    void LoadDemoModeSamples()
    {
        demoModeSamplesAuxDict.Clear();
        demoModeKeys.Clear();
        demoModeIndexes.Clear();

        demoModeSamples.Clear();
        demoModeSamplesIndex = 0;

        auxLocalSamples = new List<LocalSampleFeature>(localSamples);

        //Sorting by highest reward first
        auxLocalSamples.Sort((a, b) => b.value - a.value);

        //binding each bonus with their respective samples
        for (int i = 0; i < auxLocalSamples.Count; i++)
        {
            LocalSampleFeature sample = auxLocalSamples[i];
            // Grouping reads play.bonus of the first ticket, not the entry bonus that
            // LoadLocalSamples used for the labels.
            string bonus = sample.tickets[0].play.bonus != null ? sample.tickets[0].play.bonus : "base";

            if (!demoModeSamplesAuxDict.ContainsKey(bonus))
            {
                demoModeSamplesAuxDict.Add(bonus, new List<int> { i });
                demoModeKeys.Add(bonus);
            }
            else
            {
                // Later indexes go to the front, so each list ends with its highest-value sample,
                // and reading from the end walks the values downward.
                demoModeSamplesAuxDict[bonus].Insert(0, i);
            }
        }

        //setting up indexes for each bonus group
        foreach (var item in demoModeSamplesAuxDict)
        {
            // Each group starts at its last list position, which holds its highest value.
            demoModeIndexes.Add(item.Value.Count - 1);
        }

        //building DemoModeSamples list
        int countSkips = 0;
        // Example: base samples worth 500 and 100 and one free sample worth 300 give 500, 300,
        // then 100; the third pass finds both groups used up, which ends the loop.
        for (int i = 0; i < demoModeIndexes.Count; i++)
        {
            string bonusKey = demoModeKeys[i];
            int currentIndex = demoModeIndexes[i];
            if (currentIndex >= 0)
            {
                demoModeIndexes[i]--;
                int auxSamplesIndex = demoModeSamplesAuxDict[bonusKey][currentIndex];
                LocalSampleFeature localSample = auxLocalSamples[auxSamplesIndex];
                demoModeSamples.Add(localSample);
            }
            else if (demoModeIndexes[i] == -1)
            {
                // countSkips grows on every visit to an exhausted group and is reset at the start
                // of each pass.
                countSkips++;
            }
            // At the end of a pass, the loop restarts from the first group unless every group was
            // skipped during that pass.
            if (i == demoModeIndexes.Count - 1 && countSkips < demoModeIndexes.Count)
            {
                countSkips = 0;
                i = -1;
            }
        }

        UpdateCurrentDemoModeTicketFeature();
    }

    /// <summary>
    /// Expects demoModeSamplesIndex to lie inside demoModeSamples.
    /// </summary>
    private void UpdateCurrentDemoModeTicketFeature()
    {
        currentDemoModeTicketFeature = demoModeSamples[demoModeSamplesIndex];
        OnUpdate?.Invoke();
    }

    private string GetDemoModeTicket()
    {
        // Demo mode serves only the first ticket of each sample, then steps forward by one sample.
        SampleTicketModel currentTicket = currentDemoModeTicketFeature.tickets[0];
        SkipDemoModeTicketTracker(1);

        return PulltabsUtility.Serialize(currentTicket, true, PulltabsUtility.ESerializer.Newtonsoft);
    }

    /// <summary>
    /// Clamps instead of wrapping: past the end the index stays on the last sample, so further
    /// GetDemoModeTicket calls return that sample again.
    /// </summary>
    public void SkipDemoModeTicketTracker(int step)
    {
        demoModeSamplesIndex += step;
        if (demoModeSamplesIndex < 0)
            demoModeSamplesIndex = 0;
        else if (demoModeSamplesIndex > demoModeSamples.Count - 1)
            demoModeSamplesIndex = demoModeSamples.Count - 1;

        UpdateCurrentDemoModeTicketFeature();
    }

    /// <summary>
    /// Returns display strings for the current demo sample. The payout comes from the game's
    /// current paytable, not from the sample, and playTracker is 1-based, for example 3/10.
    /// </summary>
    public (string formId, string featureText, string payout, string id, string playTracker) GetDemoModeCurrentTicketTextData()
    {
        var formId = loadForm;
        string bonusName = this.gameController.ServerData.GetFeatureAlias(currentDemoModeTicketFeature.bonus);
        if (currentDemoModeTicketFeature.gameplayBonus != null)
        {
            bonusName = $"{bonusName} - {currentDemoModeTicketFeature.gameplayBonus}";
        }

        string feature = currentDemoModeTicketFeature.feature;
        var featureText = $"<b>{bonusName}</b>\n{feature}";
        var payout = gameController.CurrentPaytable.Payout.ToString();
        var id = currentDemoModeTicketFeature.tickets[0].ticket.id.ToString();
        var playTracker = $"{demoModeSamplesIndex + 1}/{demoModeSamples.Count}";
        return (formId, featureText, payout, id, playTracker);
    }

    /// <summary>
    /// Returns the current ticket without moving any cursor; unlike GetNextTicket, it does not pass
    /// the Newtonsoft serializer option.
    /// </summary>
    public string GetCurrentTicketJSON()
    {
        if (DemoMode)
            return PulltabsUtility.Serialize<SampleTicketModel>(currentDemoModeTicketFeature.tickets[0], true);
        return PulltabsUtility.Serialize<SampleTicketModel>(currentTicket, true);

    }

    void OnDestroy()
    {
        UnLoadFormsAssets();
    }

    /// <summary>
    /// Releases every recorded asset, including those loaded by other instances, since the list is
    /// static; the deserialized models in cachedDatabaseModels are kept.
    /// </summary>
    void UnLoadFormsAssets()
    {
        for (int i = 0; i < formsAssets.Count; i++)
        {
            Addressables.Release<TextAsset>(formsAssets[i]);
        }
        formsAssets.Clear();
    }

    /// <summary>
    /// A value type: copies such as currentDemoModeTicketFeature do not follow later changes to
    /// localSamples, though a copy still refers to the same tickets array.
    /// </summary>
    public struct LocalSampleFeature
    {
        public string form;
        public int value;
        public string bonus;
        public string feature;
        public string sortableFeature;
        public string gameplayBonus;
        public Vector2 range;
        public SampleTicketModel[] tickets;
    }
}
