/*
 * Operator diagnostics view that mirrors cabinet hardware state: buttons, doors, batteries, bill
 * acceptor, printer, network, clock and test lights. Awake maps the inspector arrays into name- or
 * type-keyed dictionaries, reads initial door, battery and bill acceptor state, and registers for
 * IO events, which then update single labels as they arrive. While enabled, the panel holds the
 * diagnostics control context and a coroutine refreshes clock, network and printer once a second.
 * Light buttons toggle red, green and blue channels written as a solid frame to the light
 * hardware, or switch on a random animation driven from Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.io;
using TMPro;
using UnityEngine;

public class DiagnosticsPanel : OperatorPanel
{
    [System.Serializable]
    public struct Button_LabelOnOff
    {
        public string name;
        public LabelOnOff label;
    }

    [System.Serializable]
    public struct Door_LabelOnOff
    {
        public com.telbeno.common.model.DoorType type;
        public LabelOnOff label;
    }

    [System.Serializable]
    public struct Light_ButtonOnOff
    {
        public string name;
        public ButtonLabelOnOff label;
    }

    public Button_LabelOnOff[] buttons;
    public Door_LabelOnOff[] doors;
    public Light_ButtonOnOff[] lights;
    
    [SerializeField]
    private LabelOnOff[] batteries;

    [SerializeField]
    private TextMeshProUGUI clock;

    [SerializeField]
    private LabelOnOff network;
    
    [SerializeField]
    private TextMeshProUGUI billAcceptor;

    [SerializeField] private TextMeshProUGUI printer;

    /// <summary>
    /// Lookups filled in Awake; Add throws on a duplicate name or door type in the inspector
    /// arrays, and later lookups throw for keys that were never assigned.
    /// </summary>
    private Dictionary<String, LabelOnOff> _buttons = new Dictionary<string, LabelOnOff>();
    Dictionary<com.telbeno.common.model.DoorType, LabelOnOff> _doors = new Dictionary<com.telbeno.common.model.DoorType, LabelOnOff>();
    private Dictionary<String, ButtonLabelOnOff> _lights = new Dictionary<string, ButtonLabelOnOff>();

    private bool keepUpdating = false;

    private bool lightAnimationEnabled = false;

    /// <summary>
    /// Time of the last random color change in the light animation; Update compares against it to
    /// space changes more than two seconds apart.
    /// </summary>
    private DateTime start = DateTime.Now;

    private void Awake()
    {
        Cabinet.ioEvents.registerCallback(OnIOEvent);

        foreach (Button_LabelOnOff b in buttons)
        {
            _buttons.Add(b.name, b.label);
        }

        foreach (Door_LabelOnOff d in doors)
        {
            _doors.Add(d.type, d.label);
        }

        // Door state is read only after _doors is filled, because updateDoors indexes it.
        updateDoors();
        UpdateBatteries();
        initBillValidatorStatus();
        
        foreach (Light_ButtonOnOff l in lights)
        {
            _lights.Add(l.name, l.label);
            // The foreach variable is captured per iteration, so each listener passes its own
            // light entry; that struct copy still refers to the same label.
            l.label.button.onClick.AddListener(() => OnLightClick(l));
        }

    }

    private void OnDestroy()
    {
        Cabinet.ioEvents.unregisterCallback(OnIOEvent);
    }

    private void OnEnable()
    {
        // No callback is passed for control events; the context is exited again in OnDisable.
        GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.OPERATOR_DIAGNNOSTICS, null);

        keepUpdating = true;
        StartCoroutine(UpdateRoutine());
    }

    void OnDisable()
    {
        GameTerminal.Instance.hardwareControl.contextExit(ControlContext.OPERATOR_DIAGNNOSTICS);

        // Clearing the flag ends UpdateRoutine's loop at its next check.
        keepUpdating = false;
    }

    IEnumerator UpdateRoutine()
    {
        while (keepUpdating)
        {
            UpdateClockText();
            UpdateNetwork();
            UpdatePrinterText();
            yield return YieldInstructionUtility.RequestWaitForSeconds(1);
        }
    }

    private void OnIOEvent(IOEvent ioEvent)
    {
        switch (ioEvent.EventType)
        {
            case IOEventType.Button_Pressed:
                // Event data is cast to the type each event kind carries; a mismatched payload
                // throws InvalidCastException.
                var pressedButton = (com.telbeno.common.button.ButtonInfo)ioEvent.Data;
                UpdateButton(pressedButton.name, true);
                break;
            case IOEventType.Button_Released:
                var releasedButton = (com.telbeno.common.button.ButtonInfo)ioEvent.Data;
                UpdateButton(releasedButton.name, false);
                break;
            case IOEventType.Door_Closed:
                var doorType = (com.telbeno.common.model.DoorType)ioEvent.Data;
                UpdateDoor(doorType, false);
                break;
            case IOEventType.Door_Opened:
                doorType = (com.telbeno.common.model.DoorType)ioEvent.Data;
                UpdateDoor(doorType, true);
                break;
            case IOEventType.BillAcceptor_Status:
                var bvStatus = (BillAcceptorStatus)ioEvent.Data;
                UpdateBillAcceptorText(bvStatus);
                break;
            case IOEventType.BatteryStatusChange:
                var batteryStatusEvent = (com.telbeno.common.model.BatteryStatusChangeEvent)ioEvent.Data;
                UpdateBatteryText(batteryStatusEvent.batteryNumber, batteryStatusEvent.status);
                break;
            default:
                break;
        }
    }

    void UpdateButton(String name, bool pressed)
    {
        // Throws KeyNotFoundException for a button name not listed in the buttons array.
        _buttons[name].isON = pressed;
    }

    private void updateDoors()
    {
        TiltStatus tilts = Cabinet.status.tilts;

        // All four door types must be present in the doors array, or these lookups throw.
        _doors[com.telbeno.common.model.DoorType.BELLY].isON = tilts.openDoorBelly;
        _doors[com.telbeno.common.model.DoorType.CASHBOX].isON = tilts.openDoorCashbox;
        _doors[com.telbeno.common.model.DoorType.LOGIC].isON = tilts.openDoorLogic;
        _doors[com.telbeno.common.model.DoorType.MAIN].isON = tilts.openDoorMain;
    }

    void UpdateDoor(com.telbeno.common.model.DoorType type, bool open)
    {
        _doors[type].isON = open;
    }

    public void OnLightClick(Light_ButtonOnOff light)
    {
        // The label is flipped first so the handlers below read the new state.
        light.label.isON = !light.label.isON;
        // The animate button switches the animation; any other light button rewrites the frame,
        // which needs red, green and blue entries in the lights array.
        if (light.name == "animate")
        {
            ToggleLightAnimation();
        } 
        else
        {
            UpdateLights();
        }
    }

    private void ToggleLightAnimation()
    {
        Debug.Log("Toggle Light Animation");
        if (_lights["animate"].isON)
        {
            lightAnimationEnabled = true;
        }
        else
        {
            lightAnimationEnabled = false;
        }
    }

    void UpdateLights()
    {
        int r = _lights["red"].isON ? 255 : 0;
        int g = _lights["green"].isON ? 255 : 0;
        int b = _lights["blue"].isON ? 255 : 0;

        // Builds four buffers of 128 RGB pixels (384 bytes each), every pixel set to the same
        // color; with red and blue on, each pixel is 255, 0, 255.
        byte[][] data = new byte[4][];
        int length = 128 * 3;
        for (int i = 0; i < 4; i++)
        {
            data[i] = new byte[length];
            for (int pixelNum = 0; pixelNum < length; pixelNum += 3)
            {
                data[i][pixelNum] = (byte)r;
                data[i][pixelNum+1] = (byte)g;
                data[i][pixelNum+2] = (byte)b;
            }
        }
        Cabinet.HAL.lights.writeFrame(ref data);
    }

    void UpdateBatteries()
    {
        for (int i = 0; i < batteries.Length; i++)
        {
            // Battery indexes start at zero here, while battery status events number batteries
            // from one, as UpdateBatteryText shows.
            batteries[i].isON = Cabinet.HAL.battery.getBatteryStatus(i) == com.telbeno.common.battery.BatteryStatus.CORRECT;
        }
    }

    void UpdateBatteryText(int batteryNumber, com.telbeno.common.model.BatteryStatus batteryStatus)
    {
        // batteryNumber is one-based: battery 1 updates batteries[0], and a number outside
        // 1..Length throws IndexOutOfRangeException.
        batteries[batteryNumber - 1].isON = batteryStatus == com.telbeno.common.model.BatteryStatus.CORRECT;
    }

    void UpdateClockText()
    {
        DateTime time = Cabinet.HAL.clock.getCurrentDatetime();
        clock.text = time.ToString("MM/dd/yyyy - HH:mm:ss");
    }

    void UpdateNetwork()
    {
        network.isON = Cabinet.status.online;
    }

    void UpdateBillAcceptorText(BillAcceptorStatus bvStatus)
    {
        billAcceptor.text = LogHelper.billacceptorScreenMessage(bvStatus);
    }

    void initBillValidatorStatus()
    {
        BillAcceptorStatus bvStatus = Cabinet.HAL.billacceptor.status();
        UpdateBillAcceptorText(bvStatus);
    }

    void UpdatePrinterText()
    {
        TicketPrinterStatus printerStatus = Cabinet.HAL.ticketprinter.status();
        printer.text = PrinterHelper.printerStatusScreenMessage(printerStatus);
    }

    private void Update()
    {
        // While animation is on, colors are re-randomized at most once every two seconds, each
        // channel on with probability one half, but the frame is rewritten every frame.
        if (lightAnimationEnabled)
        {
            if ((DateTime.Now - start).TotalSeconds > 2)
            {
                _lights["red"].isON = UnityEngine.Random.value < 0.5;
                _lights["green"].isON = UnityEngine.Random.value < 0.5;
                _lights["blue"].isON = UnityEngine.Random.value < 0.5;
                start = DateTime.Now;
            }
            UpdateLights();
        }
    }
}
