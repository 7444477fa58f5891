/*
 * Drives device enrollment: the operator fills server URL, serial and alias with an on-screen
 * keyboard, or finds the URL through UDP discovery, and the enroll routine then checks the URL,
 * probes the server and raises the enrollment event. The public autoEnrollInProgress flag switches
 * between modes: while it is true the serial comes from the MAC address and the alias may be
 * empty. Every exit from the enroll routine clears it, and OnDiscoverClick clears it too.
 * Discovery runs a background receiver thread whose fields the main thread polls once a second.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using com.telbeno.common.network;
using NaughtyAttributes;
using System.Net.Sockets;
using com.telbeno.cabinet.gamefsm;
using com.telbeno.common.log;
using com.telbeno.common.utils;
using System.Threading;
using System.Net;
using System.Security.Cryptography;
using com.telbeno.cabinet.network;
using Console = System.Console;
using UnityEngine.Profiling;
using _Core._Scripts.Utility;

public class EnrollmentScreen : GameTerminalScreen<EnrollmentScreen> {
    [SerializeField] private Animator anim;
    [SerializeField] GameObject invalidURLBaloon;
    static readonly ILog Logger = LoggerFactory.getLogger(typeof(EnrollmentScreen));

    [Header("Input Fields")]
    [SerializeField] InputField ServerURL;
    [SerializeField] InputField Serial;
    [SerializeField] InputField Alias;
    [SerializeField] Button EnrollButton;
    [SerializeField] Button DiscoverButton;

    [Header("Keyboard Controller")]
    [SerializeField] KeyboardScript keyboard;
    int inputCount;
    List<InputField> inputs = new List<InputField>();
    char[] charsToTrim = { ' ', '\t' };
    /// <summary>
    /// Matches any character other than ASCII letters, digits, space and hyphen, so input is
    /// stripped of them, e.g. "00:1A-2B" becomes "001A-2B".
    /// </summary>
    Regex regex = new Regex(@"[^a-zA-Z0-9 -]");
    UDPBroadcastReceiver broadcastReceiver;

    /// <summary>
    /// Starts true, so the first enroll run is treated as automatic unless discovery or a finished
    /// enroll has cleared it.
    /// </summary>
    public bool autoEnrollInProgress = true;

    private void Awake()
    {
        inputs.Add(ServerURL);
        inputs.Add(Serial);
        inputs.Add(Alias);
        inputCount = 0;
        // The server URL field gets the keyboard at start; NextInput cycles onward from this
        // index.
        OnSelectInputField(inputs[inputCount]);

        broadcastReceiver = new UDPBroadcastReceiver();
    }

    private void OnEnable()
    {
        // Refreshed from the model each time the screen is enabled, which replaces any URL typed
        // before the screen was last disabled.
        ServerURL.text = Cabinet.model.serverUrl.Value;
        ServerURL.interactable = true;
    }


    public override void Activate() {
        base.Activate();
        SetUpInputFields();
        DisableEnrollPanel();
    }

    public override void Disable() {
        base.Disable();
    }

    public void SetStatusActive(bool state) {
        status.gameObject.SetActive(state);
    }

    public void EnableEnrollPanel() {
        SetStatusActive(false);
        anim.SetBool("Enabled", true);
        Title.text = "REGISTRAR";

        // Re-sanitizes serial and alias and sets the enroll button from the current field
        // contents.
        checkEnrollButtonDisable(null);
    }

    public void DisableEnrollPanel() {
        anim.SetBool("Enabled", false);
        Title.text = "Dispositivo não registrado";
    }

    public void OnEnrollClick() {
        logger.DEBUG(LogCategory.GAME_TERMINAL, "Executing enroll operation");

        ToogleButtonsIteraction(false);
        EnrollButton.GetComponentInChildren<Text>().text = "POR FAVOR AGUARDE";
        StartCoroutine(ExecuteEnrollRoutine());
    }

    IEnumerator ExecuteEnrollRoutine()
    {
        // The server check below returns its result synchronously and holds the frame, so yielding
        // first lets the disabled buttons and waiting label render.
        yield return YieldInstructionUtility.WaitForEndOfFrame;

        if (!checkServerUrl()) {
            logger.DEBUG(LogCategory.GAME_TERMINAL, "Invalid URL, finishing enroll");
            
            EnrollButton.GetComponentInChildren<Text>().text = "REGISTRAR";
            ToogleButtonsIteraction(true);

            autoEnrollInProgress = false;
            yield break;
        }
        //check connection with server
        var result = madeCallToServerAndWorked();
        // Fails both when no state came back and when the network result is not OK; the message
        // tells the two apart, showing the HTTP status code in the second case.
        if (result?.result.isNetworkOK != true) {
            logger.DEBUG(LogCategory.GAME_TERMINAL, $"Enrolling to {ServerURL.text} failed, finishing operation");
            string message = result == null ? "Sem resposta do servidor" : $"Requisição falhou com status {(int)result.result.httpStatus}";
            showWarningBallon(message);
            EnrollButton.GetComponentInChildren<Text>().text = "REGISTRAR";
            ToogleButtonsIteraction(true);
            
            autoEnrollInProgress = false;
            yield break;
        }

        // Automatic mode ignores what was typed: serial becomes the MAC address and alias is
        // emptied.
        if (autoEnrollInProgress)
        {
            Serial.text = IPManager.GetMacAddress();
            Alias.text = "";
        }

        if (Serial.text != "")
        {
            // A blank alias is accepted only in automatic mode; manual mode needs both fields.
            if (Alias.text != "" || autoEnrollInProgress)
            {
                logger.DEBUG(LogCategory.GAME_TERMINAL, "Enroll operation succeeded.");
            
                EnrollmentData enrollmentData = new EnrollmentData();
                // Trimming spaces and tabs, upper-casing and the regex give the same form
                // checkEnrollButtonDisable writes back, e.g. " ab-1 " becomes "AB-1".
                string serial = Serial.text.TrimStart(charsToTrim).TrimEnd(charsToTrim).ToUpper();
                string alias = Alias.text.TrimStart(charsToTrim).TrimEnd(charsToTrim);

                serial = regex.Replace(serial, "");
                alias = regex.Replace(alias, "");
            
                enrollmentData.serial_number = serial;
                enrollmentData.alias = alias;
                enrollmentData.enroll_mode = autoEnrollInProgress ? (int)EnrollModeType.AUTOMATIC : (int)EnrollModeType.MANUAL;

                Serial.text = Serial.text;
                Alias.text = Alias.text;

                // Dispatched only when the typed URL differs from the stored one, and ahead of the
                // enrollment data event.
                if (Cabinet.model.serverUrl.Value != ServerURL.text)
                {
                     Cabinet.gameEvents.dispatch(GameEventType.SERVER_URL_CHANGED, ServerURL.text);
                }

                Cabinet.gameEvents.dispatch(GameEventType.ENROLLMENT_DATA_RECEIVED, enrollmentData);
            }
            else
            {
                logger.DEBUG(LogCategory.GAME_TERMINAL, "Missing serial or alias, can't enroll.");
            }
        }
        else
        {
            logger.DEBUG(LogCategory.GAME_TERMINAL, "Missing serial or alias, can't enroll.");
        }

        // Both the dispatch path and the missing-field paths end here, restoring the label,
        // re-enabling the buttons and clearing automatic mode.
        EnrollButton.GetComponentInChildren<Text>().text = "REGISTRAR";
        ToogleButtonsIteraction(true);
        
        autoEnrollInProgress = false;
    }

    void ToogleButtonsIteraction(bool value)
    {
        DiscoverButton.interactable = value;
        EnrollButton.interactable = value;
    }

    public bool GetButtonsInteractable()
    {
        return DiscoverButton.interactable && EnrollButton.interactable;
    }

    bool checkURLValid(string source) {
        Uri uri;
        return Uri.TryCreate(source, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
    }

    /// <summary>
    /// Requests the current-session route with session_token "invalid" on the typed URL plus "/pt"
    /// plus the route; the caller looks only at whether the network call succeeded.
    /// </summary>
    NetworkRequestState madeCallToServerAndWorked() {
        NetworkManager networkManager = Cabinet.network.networkManager;
        NetworkRoute route = networkManager.getRouteFor(CabinetNetwork.GET_CURRENT_SESSION_ROUTE,
            new Dictionary<string, string> { { "session_token", "invalid" } });

        string reqUrl = ServerURL.text + "/pt" + route;

        return StableNetworkManager.instance.httpGet(reqUrl, 1000, 2, 1000).callAndWaitForEnd();
    }

    public void OnDiscoverClick()
    {
        autoEnrollInProgress = false;
        ToogleButtonsIteraction(false);
        
        StartCoroutine(Discovery());
    }
    
    /// <summary>
    /// Counts down ten one-second waits on the Discover button label, from (10) to (1), stopping
    /// early once the receiver thread reports a URL and copying it into the URL field.
    /// </summary>
    IEnumerator Discovery()
    {
        broadcastReceiver.start();

        for (int i = 0; i < 10; ++i)
        {
            // Set on each pass, keeping the URL field locked until discovery ends.
            ServerURL.interactable = false;
            DiscoverButton.GetComponentInChildren<Text>().text = "DESCOBRIR" + " (" + (10 - i) + ")";
            
            yield return new WaitForSeconds(1);

            if (broadcastReceiver.receivedServerUrl)
            {
                ServerURL.text = broadcastReceiver.serverUrl;
                break;
            }
        }

        broadcastReceiver.stop();

        DiscoverButton.GetComponentInChildren<Text>().text = "DESCOBRIR";
        ToogleButtonsIteraction(true);
        ServerURL.interactable = true;

        // If automatic mode is still set when discovery ends, enrollment starts straight away with
        // the discovered URL.
        if (autoEnrollInProgress)
        {
            logger.BOTH_DEBUG(GameLogCategory.GAME_TERMINAL, "Auto Discovery - Enroll Click");
            OnEnrollClick();
        }

        yield return null;
    }

    /// <summary>
    /// Listens for encrypted UDP broadcasts on the model's discovery port on a background thread
    /// and exposes the URL it decodes through two public fields that the main thread polls.
    /// </summary>
    public class UDPBroadcastReceiver
    {
        public class UdlUrlArray
        {
            public UdpUrl[] urls;
        }

        public class UdpUrl
        {
            public string url;
            public bool ssl;
        }

        Thread receiver;

        UdpClient client;
        bool running;

        public bool receivedServerUrl;
        public string serverUrl;

        public void start()
        {
            Logger.DEBUG(LogCategory.GAME_TERMINAL, "Discovery started");
            // Flags are reset before the thread starts so a result from an earlier run is not
            // seen.
            receivedServerUrl = false;
            serverUrl = null;
            client = new UdpClient(discoveryPort);

            // IsBackground keeps this thread from holding the process open on exit.
            receiver = new Thread(Receiver)
            {
                IsBackground = true
            };
            running = true;
            receiver.Start();
        }

        /// <summary>
        /// Read from the model on every access, so the client binding and the endpoint use its
        /// current value.
        /// </summary>
        public int discoveryPort => Cabinet.model.serverURLDiscoveryPort.Value;
        
        void Receiver()
        {
            CustomSampler.Create("Discovery Process", false);

            try
            {
                Logger.DEBUG(LogCategory.GAME_TERMINAL, $"Server URL Discovery port: {discoveryPort}");
                // Receive blocks until a datagram arrives; stop closes the client, which makes the
                // blocked call throw into the catch and ends the loop.
                while (running)
                {
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, discoveryPort);
                    byte[] receiveBytes = client.Receive(ref endPoint);
                
                    if (receiveBytes != null && receiveBytes.Length > 0)
                    {
                        string receiveString = Decrypt(receiveBytes);

                        // The payload is a JSON array of url entries; only the first entry's url
                        // is taken, and later packets overwrite it while the loop runs.
                        UdpUrl[] urlsList = JsonUtils.fromJson<UdpUrl[]>(receiveString);
                    
                        serverUrl = urlsList[0].url;
                        Logger.DEBUG(LogCategory.GAME_TERMINAL, "Received Discovery data: " + serverUrl);
                        receivedServerUrl = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception, including a packet that does not decrypt or parse, or an empty array,
            // ends the loop and reaches this point.
            Profiler.EndThreadProfiling();
        }

        /// <summary>
        /// Decrypts with AES in ECB mode and PKCS7 padding; the 16-character key string gives 16
        /// UTF-8 bytes, hence AES-128, and ECB takes no IV, hence the null. Input whose length is
        /// not a block multiple or whose padding does not check throws.
        /// </summary>
        static string Decrypt(byte[] encryptedBytes)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = System.Text.Encoding.UTF8.GetBytes("DISCOVERY-KEY-16");
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, null))
                {
                    var decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                    return System.Text.Encoding.UTF8.GetString(decryptedBytes);
                }
            }
        }

        public void stop()
        {
            Logger.DEBUG(LogCategory.GAME_TERMINAL, "Discovery stopped");

            // Cleared first; the close that follows interrupts the Receive blocked in the thread.
            running = false;

            try
            {
                client.Close();
                client.Dispose();
            }
            catch (Exception)
            {
            }

            // Dropping the references lets the next start create a fresh client and thread.
            client = null;
            receiver = null;
        }
    }

    /// <summary>
    /// Moves the caret to the end of the existing text and routes on-screen keyboard input to this
    /// field.
    /// </summary>
    public void OnSelectInputField(InputField field) {
        field.MoveTextEnd(false);
        keyboard.TextField = field;
    }

    /// <summary>
    /// Cycles URL, serial, alias and back: with three fields, index 2 steps to 3 and wraps to 0.
    /// </summary>
    public void NextInput() {
        inputCount++;
        if (inputCount >= inputs.Count) {
            inputCount = 0;
        }
        OnSelectInputField(inputs[inputCount]);
    }

    /// <summary>
    /// Hides the warning balloon three seconds after it was shown; each showWarningBallon call
    /// starts its own timer.
    /// </summary>
    public IEnumerator hideBaloon() {
        yield return YieldInstructionUtility.RequestWaitForSeconds(3f, true, false);
        invalidURLBaloon.SetActive(false);
    }

    bool checkServerUrl () {
        var url = ServerURL.text;
        var result = checkURLValid(url);
        if (result == false) {
            showWarningBallon("Endereço inválido");
        }
        return result;
    }

    void showWarningBallon(string message) {
        invalidURLBaloon.SetActive(true);
        invalidURLBaloon.GetComponentInChildren<Text>().text = message;
        StartCoroutine(hideBaloon());
    }

    /// <summary>
    /// Shows the invalid-address balloon when needed and recomputes the enroll button.
    /// </summary>
    public void checkServerVal(string val) {
        if (checkServerUrl() == false) {
            val = "";
        }
        
        checkEnrollButtonDisable(val);
    }

    /// <summary>
    /// Writes the sanitized serial and alias back into the fields and enables enroll only when
    /// alias, serial and URL are all non-empty; URL format is checked separately at enroll time.
    /// </summary>
    public void checkEnrollButtonDisable(string val) {
        string serial =  Serial.text.TrimStart(charsToTrim).TrimEnd(charsToTrim).ToUpper();
        string alias = Alias.text.TrimStart(charsToTrim).TrimEnd(charsToTrim);
        serial = regex.Replace(serial, "");
        alias = regex.Replace(alias, "");
        Serial.text = serial;
        Alias.text = alias;
        EnrollButton.interactable = !System.String.IsNullOrEmpty(Alias.text) && !System.String.IsNullOrEmpty(Serial.text) && !System.String.IsNullOrEmpty(ServerURL.text);
    }

    /// <summary>
    /// A stored serial fills and locks the serial field; a stored alias fills the alias field but
    /// leaves it editable.
    /// </summary>
    private void SetUpInputFields() {
        string serialNumber = Cabinet.model.serial_number.Value;
        string deviceAlias = Cabinet.model.alias.Value;

        if (serialNumber.Length > 0) {
            Serial.text = serialNumber;
            Serial.interactable = false;
        }

        if (deviceAlias.Length > 0) {
            Alias.text = deviceAlias;
        }
    }

    /// <summary>
    /// Maps a disable reason to a Portuguese message: known INVALID_DATA texts get fixed wording,
    /// and other reasons pass their own message through.
    /// </summary>
    public void SetEnrollmentError(CabinetDisableReason error) {
        string errorMessage = "";

        if (error.type == CabinetDisableReasonType.OFFLINE_ERROR) {
            errorMessage = "Server não encontrado";
        }
        else if (error.type == CabinetDisableReasonType.INVALID_DATA) {
            if (error.message == "Device already enrolled.") {
                errorMessage = "Não foi possivel registrar, número serial já existente";
            }
            else if (error.message == "Alias already in use.") {
                errorMessage = "Não foi possivel registrar, alias já existente";
            }
            else if (error.message.StartsWith("Device already enrolled as alias")) {
                // Takes the text between the first '(' and the last ')', e.g. "Device already
                // enrolled as alias (ABC)" yields "ABC".
                var parentPosStart = error.message.IndexOf('(');
                var parentPosEnd = error.message.LastIndexOf(')');
                errorMessage = "Não foi possivel registrar, dispositivo já registrado com este alias " 
                    + error.message.Substring(parentPosStart + 1, parentPosEnd - (parentPosStart + 1));
            }
            else {
                errorMessage = error.message;
            }
        }
        else if (error.type == CabinetDisableReasonType.GENERIC_HTTP_ERROR) {
            errorMessage = "Problema de comunicação com o server";
        }
        else {
            errorMessage = error.message;
        }

        SetMessage(errorMessage);
    }
}
