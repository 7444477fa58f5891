/*
 * Drives an NV-series note acceptor over the SSP protocol through an NVValidator. tryConnection
 * walks the configured acceptors until one opens its port and passes EnableEncryption, which
 * negotiates keys, picks the protocol version, checks the unit type and applies inhibits and
 * barcode settings; internalReset runs that setup again after a device reset. Each internalDoPoll
 * call either keeps a held note in escrow or sends one poll, decodes the reply's event bytes into
 * a BillAcceptorStatus and dispatches IOEventManager events. _holdingBill and its deadline link
 * the escrow methods to polling: holding suspends normal polls until the note is accepted,
 * returned or timed out. initialize must run first, because it creates the validator that every
 * other method uses.
 */
using System;
using com.telbeno.cabinet.utils;
using com.telbeno.common.io;
using com.telbeno.common.log;
using UnityEngine;

namespace com.telbeno.hardware.billacceptor {
	/// <summary>
	/// Driver for Crane NV series billacceptors. These acceptors come with
	/// a hardware encryption stack for communication (SSP).
	/// </summary>
	public class NVBillAcceptor : CommonBillacceptor {
		#region Private members

		/// <summary>
		/// Created in initialize and set to null in detach; the other methods dereference it
		/// without a check, so they rely on initialize having run and detach not yet.
		/// </summary>
		private NVValidator _validator;
		/// <summary>
		/// While true, internalDoPoll sends hold commands instead of polls. Accept, return, reset,
		/// and the rejecting, rejected, stacking and stacked events clear it, and so does the hold
		/// deadline passing.
		/// </summary>
		private bool _holdingBill;
		/// <summary>
		/// Set by internalSetEnabled or by a poll reply that carries no events, and cleared by
		/// EVT_DISABLED or internalReset. When a poll yields no status, it decides between ENABLED
		/// and DISABLED.
		/// </summary>
		private bool _enabled;

		// Misc constants
		private const int HOLD_TIMEOUT = 3;
		/// <summary>
		/// Hold times in seconds: HOLD_TIMEOUT for a banknote, ESCROW_TIMEOUT when currentBarcode
		/// holds a value other than long.MinValue.
		/// </summary>
		private const int ESCROW_TIMEOUT = 10;
		/// <summary>
		/// Counts successful polls only so the debug log reports every 50th one.
		/// </summary>
		private int pollCount;

		// Poll event codes
		private const byte EVT_READ = 182;
		private const byte EVT_SLAVE_RESET = 241;
		private const byte EVT_STACKED = 239;
		private const byte EVT_CREDIT = 238;
		private const byte EVT_REJECTING = 237;
		private const byte EVT_REJECTED = 236;
		private const byte EVT_STACKING = 204;
		private const byte EVT_STACKED_SUCCESS = 235;
		private const byte EVT_NOTE_HELD_IN_BEZEL = 233;
		private const byte EVT_NOTE_JAM_IN_TRANSPORT = 234;
		private const byte EVT_DISABLED = 232;
		private const byte EVT_FRAUD_ATTEMPT = 230;
		private const byte EVT_CASHBOX_FULL = 231;
		private const byte EVT_NOTE_CLEARED_FRONT = 225;
		private const byte EVT_NOTE_CLEARED_BACK = 226;
		private const byte EVT_CASHBOX_REMOVED = 227;
		private const byte EVT_CASHBOX_REPLACED = 228;
		private const byte EVT_NOTE_PATH_OPEN = 224;
		private const byte EVT_ALL_CHANNELS_INHIBITED = 181;
		private const byte EVT_BARCODE_READ = 229;
		private const byte EVT_BARCODE_STACKED = 209;

		// Response code of a rejected command
		private const byte RESPONSE_FAIL = 248;

		// Unit type of the supported note acceptors
		private const char NV_SERIES_NOTE_ACCEPTOR = '\0';
		#endregion
		/// <summary>
		/// Deadline written by internalHoldBill and compared with DateTime.Now on each poll while a
		/// note is held.
		/// </summary>
		private DateTime _holdingBillBillTimeout = DateTime.Now;
		#region InternalImplementation

		/// <summary>
		/// The validator is created and the hold cleared before base.initialize runs.
		/// </summary>
		public override void initialize( IOEventManager eventManager, object config ) {
			_validator = new NVValidator();
			_holdingBill = false;
			base.initialize (eventManager, config);
		}

		/// <summary>
		/// Closes the port only when tryConnection has recorded a connected acceptor. Clearing
		/// _connectedConfig makes a second call do nothing. Failures are logged and not rethrown.
		/// </summary>
		protected override void hardwareDisconnect() {
			logger.DEBUG(LogCategory.HARDWARE, "Disconnecting...");

			try {
				if ( _validator != null && _connectedConfig != null ) {
					_validator.SSPComms.CloseComPort();
					_connectedConfig = null;
				}
			} catch ( Exception ex ) {
				logger.EXCEPTION(LogCategory.HARDWARE, ex, "Failed to disconnect billacceptor");
			}
		}

		/// <summary>
		/// Clearing the hold and then sending a plain poll lets the device stack the note. If that
		/// poll fails, an escrow error is dispatched and internalReturnBill also dispatches
		/// BILL_RETURNED before the method returns false.
		/// </summary>
		protected override bool internalAcceptEscrow() {

			if ( _config.debug ) {
				logger.DEBUG(LogCategory.HARDWARE, "Accept escrow called");
			}
			
			_holdingBill = false;

			if ( !_validator.DoPoll() ) {
				_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_ESCROW_ERROR );
				internalReturnBill();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Example: with a barcode read, the deadline is now plus 10 s; for a banknote it is now
		/// plus 3 s. Always returns true.
		/// </summary>
		protected override bool internalHoldBill() {
			if ( _config.debug ) {
				logger.DEBUG(LogCategory.HARDWARE, "Hold bill called");
			}
			
			_holdingBill = true;
			// if there is any barcode value, lets allow more time to validate it
			_holdingBillBillTimeout = DateTime.Now.AddSeconds( (currentBarcode != long.MinValue) ? ESCROW_TIMEOUT : HOLD_TIMEOUT);
			return true;
		}

		protected override bool internalIsEnabled () {
			return _enabled;
		}

		/// <summary>
		/// On poll failure this calls ReturnNote directly, so unlike internalAcceptEscrow it
		/// dispatches no BILL_RETURNED event.
		/// </summary>
		protected override bool internalAcceptBarcodeEscrow () {
			if ( _config.debug ) {
				logger.DEBUG(LogCategory.HARDWARE, "Accept barcode escrow called");
			}

			_holdingBill = false;

			if ( !_validator.DoPoll() ) {
				_holdingBill = false;
				_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_ESCROW_ERROR );
				_validator.ReturnNote();
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Returns false only when the hold command or the poll fails. A successful poll leaves
		/// currentStatus updated and the matching events dispatched.
		/// </summary>
		protected override bool internalDoPoll() {
			if ( _holdingBill ) {
				// Check if the bill hold has timed out.
				if ( DateTime.Now > _holdingBillBillTimeout ) {
					_holdingBill = false;
					logger.DEBUG( LogCategory.HARDWARE, "Bill hold timeout" );
					// BILL_HELD_TO_ESCROW_TIMEOUT is dispatched only if the return command
					// succeeded. The call returns true either way and skips polling this round.
					if ( _validator.ReturnNote() ) {
						_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BILL_HELD_TO_ESCROW_TIMEOUT );
					}
					return true;
				} else {
					// Before the deadline only a hold command is sent, so no events are decoded
					// while a note waits in escrow.
					return _validator.HoldBill();
				}
			}

			if (!_validator.DoPoll()) {
				if (_config.debug)
					logger.DEBUG(LogCategory.HARDWARE, "poll failed");

				return false;
			}

			pollCount++;
			if (_config.debug && pollCount % 50 == 0)
				logger.DEBUG(LogCategory.HARDWARE, "poll running");
				
			// Byte 0 of the reply is the command status, the same byte FindMaxProtocolVersion
			// compares with RESPONSE_FAIL, so events start at index 1.
			var buffer = _validator.CommandStructure.ResponseData;
			var bufferLength = _validator.CommandStructure.ResponseDataLength;
			int value = 0;
			
			// A reply holding only the status byte carries no events and counts as the unit being
			// enabled.
			if ( bufferLength <= 1 ) {
				_enabled = true;
			}
			
			// Reset on every poll; it stays NONE unless some event in this reply sets it.
			pollStatus = BillAcceptorStatus.NONE;
			// Events that carry a channel byte advance i an extra step. Example: the reply
			// [status, 239, 2, 235] yields ESCROW for channel 2, the channel byte is skipped, and
			// 235 then dispatches STACKED.
			for ( var i = 1; i < bufferLength; i++ ) {
				// No exceptions, so just output status if debug enabled
				string hex = buffer[i].ToString("X2");
				if ( _config.debug ) {
					logger.DEBUG( LogCategory.HARDWARE, "POLL EVENT CODE: " + hex );
				}
				
				switch ( buffer[i] ) {
					// COMMAND STATUS RESPONSES
					case EVT_READ:
						pollStatus = BillAcceptorStatus.ACCEPTING;
						break;
					case EVT_SLAVE_RESET:
						logger.DEBUG( LogCategory.HARDWARE, "Received Slave RESET Event" );
						pollStatus = BillAcceptorStatus.INITIALIZING;
						break;
					case EVT_STACKED:
						// Is this a bill we held pack?
						if ( buffer[i + 1] > 0 ) {
							pollStatus = BillAcceptorStatus.ESCROW;
							int channel = buffer[i + 1];
							value = _validator.GetChannelValue( channel );

							logger.INFO( LogCategory.HARDWARE, "Note in escrow, amount: " + value.FormatToCurrency() + " " + _validator.GetChannelCurrency(channel));

							internalHoldBill();
							currentBillValue = value;
							_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_ESCROWED, currentBillValue );
						} else {
							pollStatus = BillAcceptorStatus.ACCEPTING;
						}
						i++;
						break;
					case EVT_CREDIT:
						// Credit is only logged. The stacked event comes from EVT_STACKED_SUCCESS,
						// using the value saved at escrow.
						var creditChannel = buffer[i + 1];
						value = _validator.GetChannelValue( creditChannel );
						
						logger.INFO( LogCategory.HARDWARE, "Credit " + value.FormatToCurrency() + " " + _validator.GetChannelCurrency(creditChannel));

						i++;
						break;
					case EVT_REJECTING:
						logger.INFO( LogCategory.HARDWARE, "Rejecting note..." );
						pollStatus = BillAcceptorStatus.REJECTING;
						_holdingBill = false;
						break;
					case EVT_REJECTED:
						logger.INFO( LogCategory.HARDWARE, "Note rejected" );
						_holdingBill = false;
						// The rejection reason is queried once the device reports the note
						// rejected.
						_validator.QueryRejection();
						pollStatus = BillAcceptorStatus.REJECTING;
						_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BILL_REJECTED, null );
						break;
					case EVT_STACKING:
						_holdingBill = false;
						break;
					case EVT_STACKED_SUCCESS:
						_holdingBill = false;
						// currentBillValue is the value saved when the note entered escrow.
						_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_STACKED, currentBillValue );
						logger.INFO( LogCategory.HARDWARE, "Note stacked" );
						break;
					case EVT_NOTE_HELD_IN_BEZEL:
					case EVT_NOTE_JAM_IN_TRANSPORT:
						logger.INFO( LogCategory.HARDWARE, "Jam" );
						pollStatus = BillAcceptorStatus.ERROR_JAM;
						break;
					case EVT_DISABLED:
						_enabled = false;
						break;
					case EVT_FRAUD_ATTEMPT:
						var fraudChannel = buffer[i + 1];

						logger.INFO( LogCategory.HARDWARE, "Fraud attempt, note type: " + _validator.GetChannelValue(fraudChannel) );

						pollStatus = BillAcceptorStatus.ERROR_GENERIC;
						i++;
						break;

					case EVT_CASHBOX_FULL:
						logger.INFO( LogCategory.HARDWARE, "Stacker full" );
						pollStatus = BillAcceptorStatus.ERROR_STACKER_FULL;
						break;
					case EVT_NOTE_CLEARED_FRONT:
						var clearedFrontChannel = buffer[i + 1];
						logger.INFO( LogCategory.HARDWARE, _validator.GetChannelValue(clearedFrontChannel) + " note cleared from front at reset." );
						i++;
						break;
					case EVT_NOTE_CLEARED_BACK:
						// Determine if this is a bill or money.
						var clearedBackChannel = buffer[i +1];
						// Channel 0 here denotes a barcode voucher rather than a banknote.
						if ( clearedBackChannel != 0 ) {
							//Bill
							var val = _validator.GetChannelValue(clearedBackChannel);
							logger.INFO( LogCategory.HARDWARE, val  + " note cleared to stacker at reset." );
							_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BILL_CLEARED, val );
						} else {
							//Barcode Voucher
							logger.INFO( LogCategory.HARDWARE,  "Previous barcode voucher cleared to stacker at reset" );
							_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BARCODE_VOUCHER_CLEARED, null );
							pollStatus = BillAcceptorStatus.ACCEPTING;
						}
						i++;
						break;
					case EVT_CASHBOX_REMOVED:
						// Logs only on the transition, so repeated removed events each poll do not
						// flood the log.
						if ( currentStatus != BillAcceptorStatus.ERROR_STACKER_OPEN )
							logger.INFO( LogCategory.HARDWARE, "Cashbox removed..." );
						pollStatus = BillAcceptorStatus.ERROR_STACKER_OPEN;
						break;
					case EVT_CASHBOX_REPLACED:
						logger.INFO( LogCategory.HARDWARE, "Cashbox replaced" );
						pollStatus = BillAcceptorStatus.ENABLED;
						// Reinitialises through the base class after the cashbox returns.
						reset();
						break;
					case EVT_NOTE_PATH_OPEN:
						logger.INFO( LogCategory.HARDWARE, "Note path open" );
						pollStatus = BillAcceptorStatus.ERROR_GENERIC;
						break;
					case EVT_ALL_CHANNELS_INHIBITED:
						logger.INFO( LogCategory.HARDWARE, "All channels inhibited, unit disabled" );
						pollStatus = BillAcceptorStatus.ERROR_GENERIC;
						break;
					case EVT_BARCODE_READ:
						// Holding first keeps the voucher in escrow while its barcode is read and
						// validated.
						internalHoldBill(); // Prevents bill from being stacked.
						pollStatus = BillAcceptorStatus.ACCEPTING;
						_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BILL_INSERTED, null );
						// Blocks the polling thread for 50 ms before the barcode data is
						// requested.
						System.Threading.Thread.Sleep( 50 ); //Give time for the device to give us the barcode.
						pollStatus = BillAcceptorStatus.ESCROW;
						currentBarcode = _validator.GetBarcodeData();
						_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BARCODE_VOUCHER_DETECTED, currentBarcode );
						logger.INFO(LogCategory.HARDWARE, "Barcode voucher inserted, validating");
						break;
					case EVT_BARCODE_STACKED:
						_holdingBill = false;
						logger.INFO( LogCategory.HARDWARE, string.Format( "Barcode voucher stacked with number: {0}", currentBarcode ) );
						_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BARCODE_VOUCHER_STACKED, currentBarcode );
						break;
					default:
						logger.INFO( LogCategory.HARDWARE,
								"Unrecognised poll response detected " + _validator.CommandStructure.ResponseData[i]);
						break;
				}
				
				// Acts only when this event set a status different from currentStatus. ACCEPTING
				// and REJECTING also dispatch their own events, and every change dispatches
				// STATUS_CHANGED.
				if ( pollStatus != BillAcceptorStatus.NONE && pollStatus != currentStatus ) {
					currentStatus = pollStatus;
					_debugStatusCallback?.Invoke($"{pollStatus} - {hex}");
					switch ( currentStatus ) {
						case BillAcceptorStatus.ACCEPTING: {
							_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BILL_INSERTED, null );
							break;
						}
						case BillAcceptorStatus.REJECTING: {
							_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BILL_REJECTING, null );
							break;
						}
					}

					_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BILLACCEPTOR_STATUS_CHANGED, pollStatus );
					logger.DEBUG( LogCategory.HARDWARE, "Billacceptor status " + Enum.GetName( typeof( BillAcceptorStatus ), pollStatus ) );

					// inRejectingState and rejectingStartTime are not set here, and this check
					// runs only on a status change.
					if (inRejectingState)
					{
						// this should never happen if reject has been called as the state should have changed to REJECTED from some other event (i.e STACK ERROR etc...)
						// however if it somehow did get stuck, lets time it out after 5 seconds so we can move forward and try to recover from it...
						if ((DateTime.Now - rejectingStartTime).TotalMilliseconds > 5*1000) {
							inRejectingState = false;
							logger.ERROR(LogCategory.HARDWARE, "It is in rejecting state for more than 5 seconds, will enter recovery mode");
							goToRecoveryMode(BillAcceptorStatus.ERROR_JAM);
						}
					}
				}
			}
			
			// With no event this poll, the status comes from _enabled, and no STATUS_CHANGED event
			// is dispatched for it.
			if ( pollStatus == BillAcceptorStatus.NONE ) {
				currentStatus = _enabled ? BillAcceptorStatus.ENABLED : BillAcceptorStatus.DISABLED;
			}

			return true;
		}

		/// <summary>
		/// Returns true only if both the device reset and the full encryption setup succeed.
		/// Because _enabled is cleared first, EnableEncryption leaves the unit disabled.
		/// </summary>
		protected override bool internalReset() {
			_holdingBill = false;
			_enabled = false;
			if ( _validator.Reset() ) {
				if ( EnableEncryption() ) {
					return true;
				} else {
					logger.DEBUG( LogCategory.HARDWARE, "Tried to enable encryption but failed" );
					return false;
				}
			} else {
				return false;
			}
		}

		/// <summary>
		/// BILL_RETURNED is dispatched before the command, so it fires even when ReturnNote fails.
		/// </summary>
		protected override bool internalReturnBill() {
			_holdingBill = false;
			_eventManager.dispatch( IOEventType.BAR_ACCEPTOR_BILL_RETURNED );
			return _validator.ReturnNote();
		}

		/// <summary>
		/// The flag is stored before the command is sent, whatever the command's outcome.
		/// </summary>
		protected override void internalSetEnabled( bool enabled ) {
			_enabled = enabled;
			if ( enabled ) {
				_validator.EnableValidator();
			} else {
				_validator.DisableValidator();
			}
		}

		/// <summary>
		/// For each acceptor in order, the port settings are applied, any open port is closed and
		/// encryption is marked off, so key negotiation starts in plain mode. The first acceptor
		/// that opens and passes EnableEncryption is recorded. Each failure waits 1 s, and an empty
		/// list or all failures return false.
		/// </summary>
		protected override bool tryConnection() {
			//Attempt connection
			foreach (var acceptor in _config.acceptors) {
				logger.DEBUG( LogCategory.HARDWARE, "Trying to connect to " + acceptor.name + " using SSP" );
				_validator.CommandStructure.ComPort = acceptor.port;
				_validator.CommandStructure.BaudRate = 9600;
				_validator.CommandStructure.RetryLevel = 3; //Retry the command 3 times before returning a command failed.
				_validator.CommandStructure.SSPAddress = (byte)acceptor.address;
				_validator.CommandStructure.Timeout = 3000; // SSP Command timeout must be 3000
				_validator.SSPComms.CloseComPort();
				_validator.CommandStructure.EncryptionStatus = false; //Reset the encryption status
				if ( _validator.OpenComPort() ) {
					logger.DEBUG( LogCategory.HARDWARE, "Connected to port." );
					if ( EnableEncryption() ) {
						logger.DEBUG(LogCategory.HARDWARE, "Found " + acceptor.name + " Version: " + getVersion() + " - Boot: " + getBootVersion());
						_connectedConfig = acceptor;
						return true;
					}
				} else {
					logger.DEBUG( LogCategory.HARDWARE, "Failed to connect to port." );
				}
				
				System.Threading.Thread.Sleep(1000);
			}

			return false;
		}

		/// <summary>
		/// Enables the encryption for the protocol.
		/// </summary>
		/// <returns><c>true</c>, if encryption was setup, <c>false</c> otherwise.</returns>
		private bool EnableEncryption() {
			logger.DEBUG(LogCategory.HARDWARE, "Enabling encryption");
			
			// Once keys are negotiated, setting EncryptionStatus makes all later commands
			// encrypted.
			if ( _validator.NegotiateKeys() ) {
				_validator.CommandStructure.EncryptionStatus = true;
					
				// Lets determine the maximum supported protocol version of this accepter
				byte ver = FindMaxProtocolVersion();
				// Only versions above 6 are used. Example: if version 9 is refused, 8 is returned
				// and set.
				if ( ver > 6 ) {
					_validator.SetProtocolVersion( ver );
				} else {
					logger.ERROR( LogCategory.HARDWARE, "This program does not support units under protocol version 6, update firmware.", "ERROR" );
					return false;
				}
				_validator.ValidatorSetupRequest();
				_validator.GetSerialNumber();
				_validator.GetFirmwareString();
				_validator.GetDatasetString();
				//Prepare for use.
				if ( !IsUnitTypeSupported( _validator.UnitType ) ) {
					logger.ERROR( LogCategory.HARDWARE, "Unsupported unit type, this SDK supports the BV series and the NV series (excluding the NV11)" );
					return false;
				}
				_validator.SetInhibits();

				// Pushes the current _enabled flag to the device, so a fresh setup keeps the last
				// enable state.
				internalSetEnabled( internalIsEnabled() );
				logger.DEBUG( LogCategory.HARDWARE, "BillAcceptor state after reset is " + ((internalIsEnabled()) ? "ENABLED" : "DISABLED") );
				//Set Barcode support
				barcodeSupported = tryToEnableBarcodeSupport();

				_validator.GetBarcodeInhibit();
				if ( barcodeSupported ) {
					_validator.SetBarcodeInhibit();
				}

				return true;
			}
			return false;
		}

		// Determine the max supported protocol version
		private byte FindMaxProtocolVersion() {
			// Tries versions upward from 6 and returns one less than the first version the device
			// refuses. Example: 6, 7 and 8 accepted and 9 refused returns 8; if 6 is refused it
			// returns 5; if nothing up to 20 is refused the loop ends and it returns 6.
			var ver = (byte)6;
			do {
				_validator.SetProtocolVersion( ver );
				if ( _validator.CommandStructure.ResponseData[0] == RESPONSE_FAIL ) {
					return ver -= 1;
				}
				ver++;
			} while ( ver <= 20 );
			return 6;
		}

		/// <summary>
		/// Only NV_SERIES_NOTE_ACCEPTOR is accepted; any other unit type is refused.
		/// </summary>
		private bool IsUnitTypeSupported( char type ) {
			switch ( type ) {
				case NV_SERIES_NOTE_ACCEPTOR:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Reports the dataset string that EnableEncryption reads during setup.
		/// </summary>
		public override string getBootVersion() {
			return _validator.DatasetString;
		}

		public override string getVersion() {
			return _validator.FirmwareString;
		}

		/// <summary>
		/// The base is always detached with false whatever the argument. Dropping the validator
		/// means initialize must run again before reuse.
		/// </summary>
		public override void detach( bool waitForDispose = false ) {
			base.detach( false );
			_validator = null;
		}
		#endregion
		#region IBillAcceptor Methods
		/// <summary>
		/// Reflects the result of the most recent EnableEncryption.
		/// </summary>
		public bool IsBarcodeSupported {
			get { return barcodeSupported; }
		}
		#endregion
		#region NVBillAcceptor Specific

		/// <summary>
		/// Returns true only when reading and then writing the barcode reader configuration both
		/// succeed.
		/// </summary>
		private bool tryToEnableBarcodeSupport()
		{
			if ( _validator.GetBarcodeReaderConfiguration() )
			{
				if ( _validator.SetBarcodeReaderConfiguration() )
				{
					logger.ERROR(LogCategory.HARDWARE, "Barcode enabled. Will continue.");
					return true;
				}
				logger.ERROR(LogCategory.HARDWARE, "Barcode disabled. Will continue.");
			}
			return false;
		}

	#endregion
	}
}
