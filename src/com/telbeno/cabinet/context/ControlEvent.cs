/*
 * Holds a control event: its type, an optional button action and a snapshot of control state.
 * ControlState is a serializable value type that records, for each of the cashout, select and play
 * controls, whether it is active and its lamp mode, plus flags for the button bar, bill acceptor,
 * printer, lights and feature blocking.
 */
using com.telbeno.common.button;
using com.telbeno.common.model;
using System;

namespace com.telbeno.cabinet.context
{

public class ControlEvent
{

	public ControlEventType type;
	public ButtonAction? action;
	public ControlState state;

	public ControlEvent(ControlEventType type, ButtonAction action, ControlState state)
	{
		this.type = type;
		this.action = action;
		this.state = state;
	}
}

[Serializable]
public struct ControlState
{
	public bool cashoutActive;
	public LampMode cashoutLampMode;
	public bool selectActive;
	public LampMode selectLampMode;
	public bool playActive;
	public LampMode playLampMode;

	public bool buttonBarBlocked;
	public bool billAcceptorActive;
	public bool printerActive;
	public bool lightsActive;
	public bool featureBlocked;

	/// <summary>
	/// Two states are equal only when the run-time types match and all eleven fields match. Null or
	/// any other type gives false.
	/// </summary>
	public override bool Equals(System.Object obj)
    {
        //Check for null and compare run-time types.
        if ((obj == null) || ! this.GetType().Equals(obj.GetType())) return false;
        else {
			// The run-time type check above makes this unboxing cast succeed.
			ControlState s = (ControlState)obj;
			return cashoutActive == s.cashoutActive
				&& cashoutLampMode == s.cashoutLampMode
				&& selectActive == s.selectActive
				&& selectLampMode == s.selectLampMode
				&& playActive == s.playActive
				&& playLampMode == s.playLampMode
				&& buttonBarBlocked == s.buttonBarBlocked
				&& billAcceptorActive == s.billAcceptorActive
				&& printerActive == s.printerActive
				&& lightsActive == s.lightsActive
				&& featureBlocked == s.featureBlocked;
        }
    }
}

}
