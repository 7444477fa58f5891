/*
 * Runs the start-up checks. On entering DIAGNOSTIC it starts a checksum check, whose two callbacks
 * become GAME_CHECKSUM_SUCCESS or GAME_CHECKSUM_FAILED game events that this class handles itself.
 * A failed checksum is recorded and handed to ComplianceChecks, and nothing further runs; a
 * passing checksum goes on to InitializeHardware. That method brings up the HAL and clock,
 * replaces a failed lights, pattern lights or touchbar device with a dummy, and stops with
 * GAME_START_HAL_ERROR if any other device failed. It then opens secure storage, meters and
 * network services and dispatches GAME_START_HAL_SUCCEEDED. Security exceptions from storage or
 * the disk serial check mark secure storage as corrupted; other exceptions report a HAL error.
 */
using System.Collections.Generic;
using com.telbeno.cabinet.compliance;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.log;
using com.telbeno.common.clock;
using com.telbeno.common.hal;
using com.telbeno.common.light;
using com.telbeno.common.log;
using com.telbeno.cabinet.network;
using com.telbeno.common.network;
using com.telbeno.common.storage;
using com.telbeno.common.utils;
using com.telbeno.common.fsm;
using UnityEngine;
using com.telbeno.common.touchbar;
using com.telbeno.cabinet.fsm;
using System;
using com.telbeno.common.meters;

namespace com.telbeno.cabinet.fsm
{
	using common.io;
	using UnityEngine.Networking;

	internal class CabinetDiagnosticBehaviour : FSMStateBehaviour<CabinetState, CabinetStateEvent>
	{
		private static readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetDiagnosticBehaviour));

		public override CabinetState runInState { get { return CabinetState.DIAGNOSTIC; } }


		private DateTime today { get; set; }

		private string printerlog { get; set; }
		
		public override void OnStateEnter()
		{
			// The callback is registered before the check starts, so the result events dispatched
			// by the check's callbacks reach OnGameEvent.
			Cabinet.gameEvents.registerCallback(OnGameEvent);
			ComplianceChecks.performeChecksumCheck(
				( checksumresult) => { Cabinet.gameEvents.dispatch(GameEventType.GAME_CHECKSUM_SUCCESS, checksumresult); },
				(checksumresult) => { Cabinet.gameEvents.dispatch(GameEventType.GAME_CHECKSUM_FAILED, checksumresult); }
			);
		}
		
		private void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.EventType)
			{
				case GameEventType.GAME_CHECKSUM_SUCCESS:
					logger.DEBUG(LogCategory.SYSTEM, "RESET");
					HashUtils.ChecksumResult result = (HashUtils.ChecksumResult)gameEvent.Data;
					// currentChecksum is set on both branches, pass or fail, to the checksum
					// computed from the files.
					Cabinet.model.currentChecksum = result.fileGlobalChecksum;
					Cabinet.persister.save("Version", Application.version);
					Cabinet.persister.save("Last Checksum Success", Application.version);
					LogHelper.saveHistoricalLog("CHECKSUM OK - Application Directory Consistent");
					InitializeHardware();
					break;
				case GameEventType.GAME_CHECKSUM_FAILED:
					HashUtils.ChecksumResult failedResult = (HashUtils.ChecksumResult)gameEvent.Data;
					Cabinet.model.currentChecksum = failedResult.fileGlobalChecksum;
					// Within this class, InitializeHardware is called only from the success case,
					// so hardware is not brought up after a failed checksum.
					ComplianceChecks.goToInvalidChecksumState(failedResult.expectedGlobalChecksum, failedResult.fileGlobalChecksum);
					Cabinet.persister.save("Last Checksum Fail", Application.version);
					LogHelper.saveHistoricalLog("CHECKSUM FAILED - Application Directory Inconsistent");


					break;
			}
		}

		private void InitializeHardware()
		{
			// Declared outside the try, so the general catch can send the error event with
			// whatever list HAL.initialize returned, or null if the failure came earlier.
			List<string> errors = null;
			try
			{
				// A null or empty profile stops start-up with a fatal error before the HAL is
				// initialized.
				if (string.IsNullOrEmpty(Cabinet.model.profile.Value))
				{
					Cabinet.gameEvents.dispatch(GameEventType.GAME_START_FATAL_ERROR, "NO PROFILE SET UP");
					return;
				}

				// initialize returns the names of failed devices, and the checks below look for
				// the names lights, patternlights and touchbar.
				errors = Cabinet.HAL.initialize(Cabinet.ioEvents, Cabinet.model.profile.Value, Cabinet.model.halOverride.Value);
				GlobalClock.configure(Cabinet.ioEvents, Cabinet.HAL.clock, Cabinet.model.checkRTCClockSkewTimeInMillis.Value);
				logger.DEBUG(LogCategory.SYSTEM, "INITIALIZED");

				DeviceLogUtils.configureDeviceLog("printer", Cabinet.HAL.ticketprinter, Cabinet.HAL.clock);
				DeviceLogUtils.configureDeviceLog("billacceptor", Cabinet.HAL.billacceptor, Cabinet.HAL.clock);
				
				LogHelper.initializeHistoricalLog();

				if (Cabinet.model.debugStatsEnabled.Value)
				{
					StatsLog.initialize(Cabinet.HAL.clock, Cabinet.model.debugStatsIntervalMilisseconds.Value);
				}

				Cabinet.HAL.reset();

				// Each optional device that failed is removed from the list and replaced by a
				// dummy, so it does not count in the blocking check below. Example: errors
				// [lights, printer] becomes [printer], and start-up stops with
				// GAME_START_HAL_ERROR.
				if (errors != null && errors.Contains("lights"))
				{
					errors.Remove("lights");
					Cabinet.HAL.lights = new DummyErrorLight();
				}

				// Pattern lights also get a dummy when the HAL left the field null, even if no
				// error named them.
				if ((errors != null && errors.Contains("patternlights")) ||
					Cabinet.HAL.patternlights == null
				)
				{
					errors.Remove("patternlights");
					Cabinet.HAL.patternlights = new DummyPatternLight();
				}

				if (errors != null && errors.Contains("touchbar"))
				{
					errors.Remove("touchbar");
					Cabinet.HAL.touchbar = new DummyErrorTouchBar();
				}


				// Any remaining failed device stops start-up before storage is opened. The device
				// error list is passed to the game.
				if (errors.Count > 0)
				{
					logger.ERROR(LogCategory.SYSTEM, "HAL FAILED: some devices could not be initialized");
					Cabinet.gameEvents.dispatch(GameEventType.GAME_START_HAL_ERROR, errors);
					return;
				}
				


				// Storage is opened only after the device check passes; a store already flagged as
				// corrupted throws a SecurityException that the catch below handles.
				Cabinet.HAL.storage.open();
				if (Cabinet.HAL.storage.isCorrupted())
				{
					throw new SecurityException("STORAGE ALREADY CORRUPTED");
				}

				Cabinet.ramManager.initialize(Cabinet.HAL.storage, new CommonMeter());

				// Meters are cleared only on the first start-up, and the flag is then stored as
				// true so later start-ups keep their values.
				if (!Cabinet.model.metersInitialized.Value)
				{
					Cabinet.ramManager.clearMeters();

					Cabinet.model.metersInitialized.Value = true;
				}

				CabinetUtils.updateRegistryApplicationData();

				Cursor.visible = Cabinet.model.mouseVisible.Value;

				Cabinet.network.configure();
				Cabinet.networkPoll.configure();
				Cabinet.networkCallbacks.configure();

				// Iniciar serviço de envio de logs para o servidor
				EventLogSender.instance.start();
				GameTiltStatusSender.instance.start();
				MetersSender.instance.start();
				BillAcceptorFlow.instance.start();
				PrinterAutoReset.instance.start();
				SystemInfoLogger.instance.start();

				LogHelper.saveAuditLogEvent(EventLog.LogType.SECURITY, EventLog.LogCode.APP_START, "APP STARTED - VERSION " + Application.version);
				LogHelper.saveHistoricalLog("GAMETERMINAL STARTED");

				
				Cabinet.hardwareControl.initHardware();
				

				Cabinet.gameEvents.dispatch(GameEventType.GAME_START_HAL_SUCCEEDED, null);

				// isHardwareInitialized becomes true only after the success event has been
				// dispatched.
				Cabinet.HAL.isHardwareInitialized = true;

				if(Cabinet.HAL.touchbar != null && Cabinet.HAL.touchbar.isEnabled()){
					CabinetTouchBarController.Instance.configure(Cabinet.ioEvents);
				}


				// The disk serial check is skipped in the Unity editor. A mismatch throws inside
				// the try and is handled by the HARDWARE case.
				if(!Application.isEditor){
					verifyHarddiskHardwareSerial();
				}

			}
			catch (SecurityException e)
			{
				switch (e.type)
				{
					case SecurityExceptionType.STORAGE:
						logger.EXCEPTION(LogCategory.SYSTEM, e, "SECURE STORAGE FAILED: ");
						ComplianceChecks.markSecureStorageAsCorrupted("STORAGE INITIALIZATION", "Persistent Memory Not Compliant");
						break;
					case SecurityExceptionType.HARDWARE:
						logger.EXCEPTION(LogCategory.SYSTEM, e, "HARDWARE CHECK FAILED: ");
						ComplianceChecks.markSecureStorageAsCorrupted("HARDWARE CHECK", e.screenMessage);
						break;
				}
			}
			catch (Exception e)
			{
				logger.EXCEPTION(LogCategory.SYSTEM, e, "HAL FAILED");
				Cabinet.gameEvents.dispatch(GameEventType.GAME_START_HAL_ERROR, errors);
			}
		}

		private void verifyHarddiskHardwareSerial(){
			string harddiskManufacturerSerial = SystemUtil.getHardDiskSerial();
			logger.DEBUG( LogCategory.SYSTEM, "CURRENT HD SERIAL => " + harddiskManufacturerSerial );

			// Only an enrolled cabinet is checked. Both serials must be non-empty and equal, so an
			// empty current or stored serial counts as a mismatch.
			if(Cabinet.model.enrolled.Value){
				string harddiskManufacturerSerialInRegistry = Cabinet.model.harddiskManufacturerSerial.Value;

				if(!string.IsNullOrEmpty(harddiskManufacturerSerial) && !string.IsNullOrEmpty(harddiskManufacturerSerialInRegistry) && harddiskManufacturerSerial.Equals(harddiskManufacturerSerialInRegistry) ){
					logger.DEBUG( LogCategory.SYSTEM, "REGISTRY SERIAL AND HARDWARE SERIAL MATCH" );
				}
				else{
					logger.ERROR( LogCategory.SYSTEM, "REGISTRY SERIAL AND HARDWARE SERIAL DONT MATCH!!!!" );
					throw new SecurityException("REGISTRY SERIAL AND HARDWARE SERIAL DONT MATCH!!!!")
					{
						type = SecurityExceptionType.HARDWARE,
						screenMessage = "HARDDISK NOT COMPLIANT"
					};
				}
			}
		}
		
		/// <summary>
		/// Releases the device logs set up by configureDeviceLog in InitializeHardware.
		/// </summary>
		public void OnDestroy()
		{
			DeviceLogUtils.dispose();
		}
	}
}
