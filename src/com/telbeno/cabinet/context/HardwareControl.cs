/*
 * Decides which cabinet control context currently owns the hardware and routes button input to it.
 * Callers enter and exit contexts, optionally with callbacks, and every change reruns
 * EvaluateContexts. EvaluateContexts picks an owner through a fixed priority chain, rebuilds the
 * lit-button set and device flags in state, drives lamps, bill acceptor and lights, then sends
 * STATE_UPDATE to the callbacks of every active context. Update polls cabinet buttons, keyboard
 * and joystick on each call, and reports button and operator key transitions to all key listeners
 * and to the owner's callbacks. The credits and wager delegates must be set through
 * initGameDetailsFunction before any evaluation that reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.utils;
using com.telbeno.common.button;

namespace com.telbeno.cabinet.context {

    public class HardwareControl {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(HardwareControl));

        /// <summary>
        /// Raised at the end of every EvaluateContexts run, still inside its lock, whether or not
        /// the owner changed.
        /// </summary>
        public event Action OnContextsOrStateChanged;

        /**
         * Label used for hardware control log
         */
        private object[] logArgs = new object[1];

        /**
         * Register game input of the game
         */
        private HashSet<Action<ControlEvent>> keyListeners = new HashSet<Action<ControlEvent>>();

        /**
         * Map of control contexts to the callbacks registered for them
         */
        private Dictionary<ControlContext, HashSet<Action<ControlEvent>>> callbacksMap = new Dictionary<ControlContext, HashSet<Action<ControlEvent>>>();

        /**
         * Functions returning the current credits and wager
         */
        private MoneyDelegate _creditsFunction;
        /// <summary>
        /// Both delegates are read by EvaluateAndReturnOwner to decide which buttons light. They
        /// stay null until initGameDetailsFunction is called, and invoking a null delegate in those
        /// branches would throw.
        /// </summary>
        private MoneyDelegate _wagerFunction;

        /**
         * Stack of control context of the execution
         */
        [NonSerialized] public HashSet<ControlContext> activeContexts = new HashSet<ControlContext>();

        /**
         * Stack of button action
         */
        [NonSerialized] public HashSet<ButtonAction> activeButtons = new HashSet<ButtonAction>();

        /// <summary>
        /// Result of the most recent EvaluateAndReturnOwner call, compared with each new result to
        /// detect an owner change.
        /// </summary>
        [NonSerialized] private ControlContext contextOwner;

        /// <summary>
        /// Assigned from state only when the owner changes, so the STATE UPDATE log compares
        /// against the state at the last owner switch, not the last evaluation.
        /// </summary>
        private ControlState previousState;
        /// <summary>
        /// Rewritten on every evaluation: EvaluateAndReturnOwner sets the device flags and lamp
        /// modes, then EvaluateContexts sets the three *Active flags from the lit buttons.
        /// </summary>
        [NonSerialized] public ControlState state;

        [NonSerialized] public bool cashoutPressed = false;
        [NonSerialized] public bool optionPressed = false;
        [NonSerialized] public bool selectPressed = false;
        /// <summary>
        /// The one play-area button Update is tracking as held, or null when none is. While it is
        /// set, other buttons are not detected, so only one of cashout, select or play is reported
        /// at a time.
        /// </summary>
        [NonSerialized] public ButtonAction? currentPressed;
        /// <summary>
        /// Operator key held state, tracked apart from currentPressed so the key and a button can
        /// be down together.
        /// </summary>
        [NonSerialized] public ButtonAction? currentKey;

        public HardwareControl() {
            // The default operator handler is stored under DEFAULT but hears STATE_UPDATE only
            // while DEFAULT is in activeContexts; Update never sends button or key events to a
            // DEFAULT owner.
            registerCallbackForCtx(ControlContext.DEFAULT, CabinetHelpers.defaultOperatorKeyHandler);
        }

        public void initGameDetailsFunction(MoneyDelegate creditsFunction, MoneyDelegate wagerFunction) {
            _creditsFunction = creditsFunction;
            _wagerFunction = wagerFunction;
        }

        /**
         * This method is used to activate a control context
         */
        public void contextEnter(ControlContext ctx, Action<ControlEvent> callback = null) {

            // Checked before the lock, so re-entering an already active context is not logged
            // again; the callback is still added and evaluation still reruns.
            if (notContainsAny(ctx)) {
                logArgs[0] = "CONTEXT ENTER " + ctx.ToString();
                logger.DEBUG(LogCategory.CONTEXT, logArgs);
            }

            // The lock is reentrant on the same thread, so EvaluateContexts and the contains
            // helpers can take it again from inside here.
            lock (this) {
                registerCallbackForCtx(ctx, callback);
                activeContexts.Add(ctx);
                EvaluateContexts();
            }
        }

        /// <summary>
        /// A null callback is ignored, so contextEnter without a callback only marks the context
        /// active.
        /// </summary>
        private void registerCallbackForCtx(ControlContext ctx, Action<ControlEvent> callback) {
            if (callback != null) {
                if (!callbacksMap.ContainsKey(ctx)) {
                    callbacksMap[ctx] = new HashSet<Action<ControlEvent>>();
                }
                callbacksMap[ctx].Add(callback);
            }
        }

        /**
         * This method is used to remove a control context from the stack execution
         */
        public void contextExit(ControlContext ctx) {

            // Logs only when the context is active, but its callbacks are cleared and evaluation
            // reruns either way.
            if (containsAny(ctx)) {
                logArgs[0] = "CONTEXT EXIT " + ctx.ToString();
                logger.DEBUG(LogCategory.CONTEXT, logArgs);
            }

            lock (this) {

                // Exiting drops every callback registered for the context, so a later contextEnter
                // must pass its callback again; this also applies to DEFAULT and the handler added
                // in the constructor.
                if (callbacksMap.ContainsKey(ctx)) {
                    if (callbacksMap[ctx].Count > 0) {
                        callbacksMap[ctx].Clear();
                    }
                }

                activeContexts.Remove(ctx);
                EvaluateContexts();
            }
        }

        /**
        * This method is used to register a key listener
        */
        public void registerKeyListener(Action<ControlEvent> keyListener) {
            // A set, so registering the same delegate twice keeps a single entry.
            keyListeners.Add(keyListener);
        }

        /**
        * This method is used to unregister a key listener
        */
        public void unregisterKeyListener(Action<ControlEvent> keyListener) {
            keyListeners.Remove(keyListener);
        }

        public void Reset() {
            lock (this) {
                // Clears the contexts but keeps callbacks, owner and state as they are; nothing is
                // re-evaluated until EvaluateContexts is next called.
                activeContexts.Clear();
            }
        }

        public bool isInGameContext() {
            // True when any gameplay-related context is active, whichever context owns the
            // hardware.
            return containsAny(ControlContext.PLAYING, ControlContext.GROWING_WIN, ControlContext.GROWING_WIN_SKIP_BUTTON, ControlContext.GAME_IDLE,
             ControlContext.GAME_INFO, ControlContext.BONUS_PLAY_BUTTON, ControlContext.BONUS_SELECT_PLAY_BUTTONS, ControlContext.BONUS_FLASH_PLAY_BUTTON,
             ControlContext.BONUS_FLASH_SELECT_PLAY_BUTTONS);
        }

        public ControlContext ContextOwner {
            get { return contextOwner; }
        }

        //UTILS TO SET CONTROL PARAMS DURING **EvaluateContexts** EXECUTION **

        private void buttons(params ButtonAction[] activelist) {
            // Adds without clearing; EvaluateAndReturnOwner clears activeButtons once at its
            // start, so a branch can add buttons in several calls.
            for (int i = 0; i < activelist.Length; i++) {
                activeButtons.Add(activelist[i]);
            }
        }

        private void lampMode(LampMode cashoutLampMode, LampMode selectLampMode, LampMode playLampMode) {
            this.state.cashoutLampMode = cashoutLampMode;
            this.state.selectLampMode = selectLampMode;
            this.state.playLampMode = playLampMode;
        }

        private void configure(bool billAcceptor, bool printer, bool lights, bool buttonBarBlocked,
            bool featureBlocked) {
            // Arguments map in order to bill acceptor, printer, lights, button bar blocked and
            // feature blocked; a later call in the same evaluation overwrites an earlier one.
            this.state.billAcceptorActive = billAcceptor;
            this.state.printerActive = printer;
            this.state.lightsActive = lights;
            this.state.buttonBarBlocked = buttonBarBlocked;
            this.state.featureBlocked = featureBlocked;
        }

        /**
         * This method needs to be called to force the context evaluation
         * */
        public void EvaluateContexts() {
            lock (this) {
                // Choosing the owner also rewrites activeButtons and state as a side effect, so it
                // must run before the lamp updates below.
                var currentContextOwner = EvaluateAndReturnOwner();
                if (currentContextOwner != contextOwner) {
                    logArgs[0] = "CONTEXT OWNER -> " + currentContextOwner.ToString();
                    logger.DEBUG(LogCategory.CONTEXT, logArgs);
                    // At this point state already carries the new owner's device flags and lamp
                    // modes, but not the *Active flags set below.
                    this.previousState = this.state;
                    this.contextOwner = currentContextOwner;
                }

                // Each flag is true exactly when EvaluateAndReturnOwner put that button in
                // activeButtons; its lamp is switched in the same call.
                state.cashoutActive = turnOnLightIfActivated(ButtonAction.CASHOUT, state.cashoutLampMode);
                state.selectActive = turnOnLightIfActivated(ButtonAction.SELECT, state.selectLampMode);
                state.playActive = turnOnLightIfActivated(ButtonAction.PLAY, state.playLampMode);

                // Device calls are skipped before hardware init, and their exceptions are
                // swallowed so a failing bill acceptor or light controller does not stop the
                // callbacks below.
                if (Cabinet.HAL.isHardwareInitialized) {
                    try {
                        Cabinet.HAL.billacceptor.enable(state.billAcceptorActive);
                    }
                    catch (Exception) { }

                    try {
                        Cabinet.HAL.lights.setEnabled(state.lightsActive);
                    }
                    catch (Exception) { }
                }

                // Arrays are taken of contexts and callbacks because a callback may enter or exit
                // a context. That reruns this method re-entrantly under the same lock, and would
                // otherwise modify a collection mid-enumeration.
                foreach (var ctx in activeContexts.ToArray()) {
                    if (callbacksMap.ContainsKey(ctx)) {
                        var callbacks = callbacksMap[ctx];
                        foreach (var callback in callbacks.ToArray()) {
                            try {
                                // The JSON log is written once for each callback invoked, whenever
                                // state differs from previousState.
                                if (!previousState.Equals(state)) {
                                    logger.DEBUG(LogCategory.CONTEXT, "STATE UPDATE " + JsonUtils.toJson(state));
                                }

                                // Every callback of every active context gets the update, not just
                                // the owner's; a throwing callback is logged and the rest still
                                // run.
                                callback(new ControlEvent(ControlEventType.STATE_UPDATE, ButtonAction.NONE,
                                    state));
                            }
                            catch (Exception exception) {
                                logger.EXCEPTION(LogCategory.CONTEXT, exception);
                            }
                        }
                    }
                }

                OnContextsOrStateChanged?.Invoke();
            }
        }

        private void notifyKeyListeners(ControlEvent controlEvent) {
            // The array lets a listener unregister itself during notification, and trycatchlog
            // isolates each listener's failure.
            foreach (var keyListener in keyListeners.ToArray()) {
                this.trycatchlog(delegate { keyListener(controlEvent); });
            }
        }

        private void trycatchlog(System.Action action) {
            try {
                action();
            }
            catch (Exception exception) {
                logger.EXCEPTION(LogCategory.CONTEXT, exception);
            }
        }

        private bool turnOnLightIfActivated(ButtonAction action, LampMode lampMode) {
            // Example: with activeButtons {PLAY, SELECT}, CASHOUT returns false and its lamp goes
            // off, while PLAY returns true and its lamp lights in the given mode. The touch bar is
            // mirrored only when one exists and reports itself enabled.
            var lightActive = activeButtons.Contains(action);
            try {
                Cabinet.HAL.buttons.buttonLamp(action, lightActive, lampMode);
            }
            catch (Exception) { }
            if (null != Cabinet.HAL.touchbar && Cabinet.HAL.touchbar.isEnabled()) {
                CabinetTouchBarController.Instance.buttonLight(action, lightActive);
            }

            return lightActive;
        }

        private bool isJoyStickButtonPressed(ButtonAction action) {
            // Input.GetKeyDown is true only on the frame the key goes down, so these checks report
            // fresh presses, not holds. CASHOUT has no mapping and always yields false.
            if (action == ButtonAction.PLAY) {
                return Input.GetKeyDown("joystick button 0");
            }
            if (action == ButtonAction.SELECT) {
                return Input.GetKeyDown("joystick button 1");
            }
            if (action == ButtonAction.OPERATOR) {
                return Input.GetKeyDown("joystick button 2");
            }

            return false;
        }

        private bool isKeyboardButtonPressed(ButtonAction action) {
            // Same per-frame press semantics; PLAY accepts either Enter key, and CASHOUT has no
            // key, so this returns false for it.
            if (action == ButtonAction.PLAY) {
                return Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return);
            }
            if (action == ButtonAction.SELECT) {
                return Input.GetKeyDown(KeyCode.Z);
            }
            if (action == ButtonAction.OPERATOR) {
                return Input.GetKeyDown(KeyCode.A);
            }

            return false;
        }

        internal void initHardware() {
            // Records buttons already held when called, so Update treats them as held: it sends no
            // down event for them, only the up or off event on release. Uses the same cashout,
            // select, play priority as Update.
            if (Cabinet.HAL.buttons.isPressed(ButtonAction.OPERATOR) ||
                isKeyboardButtonPressed(ButtonAction.OPERATOR)) {

                currentKey = ButtonAction.OPERATOR;
            }

            if (Cabinet.HAL.buttons.isPressed(ButtonAction.CASHOUT) ||
                isJoyStickButtonPressed(ButtonAction.CASHOUT)) {
                currentPressed = ButtonAction.CASHOUT;
            }
            else if (Cabinet.HAL.buttons.isPressed(ButtonAction.SELECT) ||
                isJoyStickButtonPressed(ButtonAction.SELECT) ||
                isKeyboardButtonPressed(ButtonAction.SELECT)) {
                currentPressed = ButtonAction.SELECT;
            }
            else if (Cabinet.HAL.buttons.isPressed(ButtonAction.PLAY) ||
                isJoyStickButtonPressed(ButtonAction.PLAY) ||
                isKeyboardButtonPressed(ButtonAction.PLAY)) {
                currentPressed = ButtonAction.PLAY;
            }

        }

        public void Update() {
            // Nothing is polled or reported until the hardware layer is initialized.
            if (Cabinet.HAL.isHardwareInitialized) {
                if (currentPressed == null) {
                    // When several are down in one call, CASHOUT wins over SELECT and SELECT over
                    // PLAY; only the first match is tracked.
                    if (Cabinet.HAL.buttons.isPressed(ButtonAction.CASHOUT) ||
                        isJoyStickButtonPressed(ButtonAction.CASHOUT)) {
                        currentPressed = ButtonAction.CASHOUT;
                    }
                    else if (Cabinet.HAL.buttons.isPressed(ButtonAction.SELECT) ||
                        isJoyStickButtonPressed(ButtonAction.SELECT) ||
                        isKeyboardButtonPressed(ButtonAction.SELECT)) {
                        currentPressed = ButtonAction.SELECT;
                    }
                    else if (Cabinet.HAL.buttons.isPressed(ButtonAction.PLAY) ||
                        isJoyStickButtonPressed(ButtonAction.PLAY) ||
                        isKeyboardButtonPressed(ButtonAction.PLAY)) {
                        currentPressed = ButtonAction.PLAY;
                    }

                    if (currentPressed != null) {
                        // Key listeners hear the press first, then the owner's callbacks under the
                        // lock; a DEFAULT owner gets nothing.
                        notifyKeyListeners(new ControlEvent(ControlEventType.BUTTON_DOWN, currentPressed.Value, state));
                        lock (this) {
                            if (contextOwner != ControlContext.DEFAULT) {
                                if (callbacksMap.ContainsKey(contextOwner)) {
                                    foreach (var callback in callbacksMap[contextOwner].ToArray()) {
                                        // The delegate reads currentPressed when it runs, which
                                        // happens synchronously inside trycatchlog, so it sees the
                                        // value just set.
                                        this.trycatchlog(delegate {
                                            logger.DEBUG(LogCategory.CONTEXT,
                                                "BUTTON " + currentPressed.Value + " DOWN");
                                            callback(new ControlEvent(ControlEventType.BUTTON_DOWN, currentPressed.Value, state));
                                        });
                                    }
                                }
                            }
                        }

                    }
                }
                else if (!Cabinet.HAL.buttons.isPressed(currentPressed.Value) &&
                         !isJoyStickButtonPressed(currentPressed.Value)) {
                    // Release is decided from the cabinet button state and the per-frame joystick
                    // check. Owner callbacks get BUTTON_UP before key listeners, then tracking is
                    // cleared so the next call can detect a new press.
                    lock (this) {
                        if (contextOwner != ControlContext.DEFAULT) {
                            if (callbacksMap.ContainsKey(contextOwner)) {
                                foreach (var callback in callbacksMap[contextOwner].ToArray()) {
                                    this.trycatchlog(delegate {
                                        logger.DEBUG(LogCategory.CONTEXT, "BUTTON " + currentPressed.Value + " UP");
                                        callback(new ControlEvent(ControlEventType.BUTTON_UP, currentPressed.Value, state));
                                    });
                                }
                            }
                        }
                    }

                    notifyKeyListeners(new ControlEvent(ControlEventType.BUTTON_UP, currentPressed.Value, state));
                    currentPressed = null;
                }

                // The operator key follows the same down and up pattern as the buttons but reports
                // KEY_ON and KEY_OFF, and turns off only when the cabinet operator button reads
                // up.
                if (currentKey == null) {
                    if (Cabinet.HAL.buttons.isPressed(ButtonAction.OPERATOR) ||
                         isKeyboardButtonPressed(ButtonAction.OPERATOR)) {
                        currentKey = ButtonAction.OPERATOR;
                    }

                    if (currentKey != null) {
                        notifyKeyListeners(new ControlEvent(ControlEventType.KEY_ON, currentKey.Value, state));
                        lock (this) {
                            if (contextOwner != ControlContext.DEFAULT) {
                                if (callbacksMap.ContainsKey(contextOwner)) {
                                    foreach (var callback in callbacksMap[contextOwner].ToArray()) {
                                        this.trycatchlog(delegate {
                                            logger.DEBUG(LogCategory.CONTEXT, "KEY " + currentKey.Value + " ON");
                                            callback(new ControlEvent(ControlEventType.KEY_ON, currentKey.Value, state));
                                        });
                                    }
                                }
                            }
                        }

                    }
                }
                else if (!Cabinet.HAL.buttons.isPressed(ButtonAction.OPERATOR) &&
                         currentKey != null) {
                    lock (this) {
                        if (contextOwner != ControlContext.DEFAULT) {
                            if (callbacksMap.ContainsKey(contextOwner)) {
                                foreach (var callback in callbacksMap[contextOwner].ToArray()) {
                                    this.trycatchlog(delegate {
                                        logger.DEBUG(LogCategory.CONTEXT, "KEY " + currentKey.Value + " OFF");
                                        callback(new ControlEvent(ControlEventType.KEY_OFF, currentKey.Value, state));
                                    });
                                }
                            }
                        }
                    }

                    notifyKeyListeners(new ControlEvent(ControlEventType.KEY_OFF, currentKey.Value, state));
                    currentKey = null;
                }
            }
        }


        /// <summary>
        /// With no arguments this returns true. All three helpers take the lock, which is allowed
        /// while EvaluateContexts already holds it.
        /// </summary>
        public bool containsAll(params ControlContext[] values) {
            lock (this) {
                foreach (var value in values) {
                    if (!this.activeContexts.Contains(value)) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// With no arguments this returns false.
        /// </summary>
        public bool containsAny(params ControlContext[] values) {
            lock (this) {
                foreach (var value in values) {
                    if (this.activeContexts.Contains(value)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The negation of containsAny; with no arguments this returns true.
        /// </summary>
        public bool notContainsAny(params ControlContext[] values) {
            lock (this) {
                foreach (var value in values) {
                    if (this.activeContexts.Contains(value)) {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool isCabinetEnabled() {
            // Example: {CABINET_ENABLED, LOBBY_IDLE} gives true; adding REQUESTED_LOBBY gives
            // false, which blocks the button bar in the idle branches.
            return containsAny(ControlContext.CABINET_ENABLED) &&
                   notContainsAny(ControlContext.JACKPOT_LOCKED) &&
                   notContainsAny(ControlContext.REQUESTED_LOBBY);
        }

        /**
         * This method evaluates the control context and choose an owner.
         */
        private ControlContext EvaluateAndReturnOwner() {
            // Starts from a locked-down baseline: no lit buttons, every device off, button bar and
            // features blocked, all lamps static. Each branch changes only what it needs.
            this.activeButtons.Clear();
            this.configure(false, false, false, true, true);
            this.lampMode(LampMode.STATIC, LampMode.STATIC, LampMode.STATIC);

            // The chain is ordered by priority and the first matching context wins whatever else
            // is active; for example, OPERATOR together with GAME_IDLE returns OPERATOR.
            if (containsAny(ControlContext.CABINET_INVALID_STATE)) {
                this.configure(false, false, false, true, true);
                return ControlContext.CABINET_INVALID_STATE;
            }
            else if (containsAny(ControlContext.GAME_LOADING)) {
                this.configure(false, false, true, true, true);
                return ControlContext.GAME_LOADING;
            }
            else if (containsAny(ControlContext.OPERATOR)) {
                // Operator mode enables the printer and unblocks the button bar; buttons light
                // only in the diagnostics or touch submodes.
                this.configure(false, true, false, false, true);

                if (containsAny(ControlContext.OPERATOR_DIAGNNOSTICS)) {
                    this.buttons(ButtonAction.CASHOUT, ButtonAction.SELECT, ButtonAction.PLAY);
                    return ControlContext.OPERATOR_DIAGNNOSTICS;
                }
                else if (containsAny(ControlContext.OPERATOR_TOUCH)) {
                    this.buttons(ButtonAction.CASHOUT, ButtonAction.SELECT, ButtonAction.PLAY);
                    return ControlContext.OPERATOR_TOUCH;
                }
                else {
                    return ControlContext.OPERATOR;
                }
            }
            else if (containsAny(ControlContext.TILT)) {
                // During a tilt the bill acceptor stays enabled only while CASHIN is also active,
                // and the printer stays enabled unless the cabinet status reports printer errors.
                var aceptorCashIn = containsAny(ControlContext.CASHIN);
                var printer = !Cabinet.status.tilts.hasPrinterErrors;
                this.configure(aceptorCashIn, printer, true, true, true);

                if (containsAny(ControlContext.CASHOUT)) {
                    this.buttons(ButtonAction.CASHOUT, ButtonAction.SELECT, ButtonAction.PLAY);
                    return ControlContext.CASHOUT;
                }
                else if (containsAny(ControlContext.TILT_CONFIRMATION)) {
                    // Buttons light here only with a positive credit balance.
                    if (_creditsFunction() > 0) {
                        this.buttons(ButtonAction.CASHOUT, ButtonAction.SELECT, ButtonAction.PLAY);
                    }

                    return ControlContext.TILT_CONFIRMATION;
                }
                else {
                    return ControlContext.TILT;
                }
            }
            else if (containsAny(ControlContext.DROP)) {
                this.configure(false, false, false, true, true);
                return ControlContext.DROP;
            }
            else if (containsAny(ControlContext.JACKPOT)) {
                this.configure(false, true, true, true, true);
                this.buttons(ButtonAction.CASHOUT, ButtonAction.SELECT, ButtonAction.PLAY);
                return ControlContext.JACKPOT;
            }
            else if (containsAny(ControlContext.PIX_IN)) {
                this.configure(false, false, true, true, true);
                return ControlContext.PIX_IN;
            }
            else if (containsAny(ControlContext.PIX_QRCODE)) {
                this.configure(false, false, true, true, true);
                return ControlContext.PIX_QRCODE;
            }
            else if (containsAny(ControlContext.PIX_CONFIRM_BET)) {
                this.configure(false, false, true, true, true);
                return ControlContext.PIX_CONFIRM_BET;
            }
            else if (containsAny(ControlContext.CASHOUT_OFFLINE)) {
                this.buttons(ButtonAction.CASHOUT, ButtonAction.SELECT, ButtonAction.PLAY);
                this.configure(false, false, true, true, true);
                return ControlContext.CASHOUT_OFFLINE;
            }
            else if (containsAny(ControlContext.DOWNLOADING)) {
                this.configure(false, true, true, true, true);

                if (containsAny(ControlContext.PROCESSING_CASHOUT)) {
                    this.configure(false, true, true, true, true);
                    return ControlContext.PROCESSING_CASHOUT;
                }
                else if (containsAny(ControlContext.CASHOUT)) {
                    this.configure(false, true, true, true, true);
                    this.buttons(ButtonAction.CASHOUT, ButtonAction.SELECT, ButtonAction.PLAY);

                    return ControlContext.CASHOUT;
                }
                else {
                    // While downloading, only cashout can light, and only when credits are above
                    // zero.
                    if (_creditsFunction() > 0) {
                        this.buttons(ButtonAction.CASHOUT);
                    }

                    return ControlContext.DOWNLOADING;
                }
            }
            else if (containsAny(ControlContext.LOBBY_IDLE)) {
                // The button bar is unblocked only while the cabinet is enabled; the sub-branches
                // below block it again.
                this.configure(true, true, true, !isCabinetEnabled(), true);
                if (containsAny(ControlContext.PROCESSING_CASHOUT)) {
                    this.configure(true, true, true, true, true);
                    return ControlContext.PROCESSING_CASHOUT;
                }
                else if (containsAny(ControlContext.CASHIN)) {
                    this.configure(true, true, true, true, true);
                    return ControlContext.CASHIN;
                }
                else if (containsAny(ControlContext.CASHOUT)) {
                    this.buttons(ButtonAction.CASHOUT, ButtonAction.SELECT, ButtonAction.PLAY);
                    this.configure(false, true, true, true, true);
                    return ControlContext.CASHOUT;
                }
                else {
                    this.buttons(ButtonAction.SELECT, ButtonAction.PLAY);
                    
                    // SELECT and PLAY light whatever the credits; cashout lights only with credits
                    // and no jackpot lock in the model.
                    if (_creditsFunction() > 0 && !Cabinet.model.jackpotLocked) {
                        this.buttons(ButtonAction.CASHOUT);
                    }
                }

                return ControlContext.LOBBY_IDLE;
            }
            else if (containsAny(ControlContext.GROWING_WIN)) {
                this.configure(false, false, true, true, true);
                if (containsAny(ControlContext.GROWING_WIN_SKIP_BUTTON)) {
                    this.configure(false, false, true, true, true);
                    this.buttons(ButtonAction.PLAY, ButtonAction.SELECT);
                    return ControlContext.GROWING_WIN_SKIP_BUTTON;
                }
                else {
                    return ControlContext.GROWING_WIN;
                }
            }
            else if (containsAny(ControlContext.PLAYING)) {
                this.configure(false, false, true, true, true);
                // BONUSES
                if (containsAny(ControlContext.BONUS_SELECT_PLAY_BUTTONS)) {
                    // The bonus branches are the only ones that unblock features, and the first
                    // matching bonus context wins.
                    this.configure(false, false, true, false, false);
                    this.buttons(ButtonAction.PLAY, ButtonAction.SELECT);
                    return ControlContext.BONUS_SELECT_PLAY_BUTTONS;
                }
                else if (containsAny(ControlContext.BONUS_PLAY_BUTTON)) {
                    this.configure(false, false, true, false, false);
                    this.buttons(ButtonAction.PLAY);
                    return ControlContext.BONUS_PLAY_BUTTON;
                }
                else if (containsAny(ControlContext.BONUS_FLASH_SELECT_PLAY_BUTTONS)) {
                    this.configure(false, false, true, false, false);
                    // Arguments are cashout, select and play, so here select and play flash while
                    // cashout stays static.
                    this.lampMode(LampMode.STATIC, LampMode.FLASH, LampMode.FLASH);
                    this.buttons(ButtonAction.PLAY, ButtonAction.SELECT);
                    return ControlContext.BONUS_FLASH_SELECT_PLAY_BUTTONS;
                }
                else if (containsAny(ControlContext.BONUS_FLASH_PLAY_BUTTON)) {
                    this.configure(false, false, true, false, false);
                    this.lampMode(LampMode.STATIC, LampMode.STATIC, LampMode.FLASH);
                    this.buttons(ButtonAction.PLAY);
                    return ControlContext.BONUS_FLASH_PLAY_BUTTON;
                }
                else {
                    return ControlContext.PLAYING;
                }
            }
            else if (containsAny(ControlContext.GAME_IDLE)) {
                // Bill acceptor on and printer off; the button bar is blocked unless the cabinet
                // is enabled.
                this.configure(true, false, true, !isCabinetEnabled(), true);

                if (containsAny(ControlContext.PROCESSING_CASHOUT)) {
                    this.configure(true, true, true, true, true);
                    return ControlContext.PROCESSING_CASHOUT;
                }
                else if (containsAny(ControlContext.JACKPOT_LOCKED)) {
                    this.configure(false, true, true, true, true);
                    return ControlContext.JACKPOT_LOCKED;
                }
                else if (containsAny(ControlContext.CASHIN)) {
                    this.configure(true, true, true, true, true);
                    return ControlContext.CASHIN;
                }
                else if (containsAny(ControlContext.CASHOUT)) {
                    this.configure(false, true, true, true, true);
                    this.buttons(ButtonAction.CASHOUT, ButtonAction.SELECT, ButtonAction.PLAY);
                    return ControlContext.CASHOUT;
                }
                else if (containsAny(ControlContext.PLAYING)) {
                    this.configure(false, false, true, true, true);
                    return ControlContext.PLAYING;
                }
                else if (containsAny(ControlContext.REQUESTED_LOBBY)) {
                    this.configure(false, false, true, true, true);
                    return ControlContext.REQUESTED_LOBBY;
                }
                else if (containsAny(ControlContext.GAME_INFO)) {
                    this.configure(false, true, true, true, true);
                    return ControlContext.GAME_INFO;
                }
                else {
                    _creditsFunction();

                    // Example: credits 100, wager 50 and no jackpot lock lights CASHOUT, SELECT
                    // and PLAY; credits 20 with wager 50 lights only CASHOUT; credits 0 lights
                    // none.
                    if (_creditsFunction() > 0
                    && !Cabinet.model.jackpotLocked)
                    {
                        this.buttons(ButtonAction.CASHOUT);
                    }

                    if (_creditsFunction() >= _wagerFunction()
                    && _creditsFunction() > 0) {
                        this.buttons(ButtonAction.SELECT, ButtonAction.PLAY);
                    }
                }

                return ControlContext.GAME_IDLE;
            }
            else if (containsAny(ControlContext.ENROLLMENT)) {
                return ControlContext.ENROLLMENT;
            }
            else if (containsAny(ControlContext.ACTIVATION)) {
                return ControlContext.ACTIVATION;
            }

            // When no listed context is active, DEFAULT owns and the baseline stays, so Update
            // sends no button or key events to callbacks.
            return ControlContext.DEFAULT;
        }
    }
}
