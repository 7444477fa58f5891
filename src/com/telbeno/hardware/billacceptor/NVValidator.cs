/*
 * Drives a bill validator through ITLlib's SSP classes. Every method builds its command in the one
 * shared CommandStructure, sends it through SendCommand and reads the reply from the same
 * structure's ResponseData. Most methods put a command byte and optional parameters in
 * CommandData, set CommandDataLength, and treat a first reply byte of 0xF0 as success. Each send
 * overwrites ResponseData, so a method must read its reply before it issues another command.
 * OpenComPort needs ComPort and SSPAddress set on CommandStructure first, and a failed send closes
 * the port. ValidatorSetupRequest fills the channel table that GetChannelValue and
 * GetChannelCurrency search, and NegotiateKeys installs the negotiated keys in
 * CommandStructure.Key.
 */
using System;
using com.telbeno.common.log;
using com.telbeno.common.utils;
using ITLlib;
using log=com.telbeno.common.log.LoggerFactory;
using System.Text;
using System.Collections.Generic;

namespace com.telbeno.hardware.billacceptor
{
	public class NVValidator
	{
		public SSPComms SSPComms;
		/// <summary>
		/// The single command and reply buffer that every method reuses: CommandData and
		/// CommandDataLength are set before each send, and each reply overwrites ResponseData,
		/// whose byte 0 holds the status code.
		/// </summary>
		public SSP_COMMAND CommandStructure;
		/// <summary>
		/// NegotiateKeys fills this: InitiateSSPHostKeys supplies generator, modulus and host inter
		/// key, the device reply supplies the slave inter key, and CreateSSPHostEncryptionKey
		/// supplies KeyHost.
		/// </summary>
		public SSP_KEYS keys;
		public SSP_FULL_KEY sspKey;
		public SSP_COMMAND_INFO info;

		public string UnitTypeString;
		public string ProtocolVersion = "";
        public string FirmwareString = "";
        public string DatasetString = "";
		public string FirmwareVersion;
		public string SerialNumber;
		public char UnitType;
		
		/// <summary>
		/// ValidatorSetupRequest builds this table and sorts it by value, so a channel's position
		/// in the list does not match its channel number and lookups must search by Channel.
		/// </summary>
		private List<ChannelData> m_UnitDataList;
		/// <summary>
		/// Stays zero until ValidatorSetupRequest succeeds, so until then both channel getters
		/// return their not-found values.
		/// </summary>
		private int m_NumberOfChannels;
		/// <summary>
		/// Scale applied to each channel's raw value; starts at 1 and is replaced by the 24-bit
		/// multiplier from the setup reply.
		/// </summary>
		private int m_ValueMultiplier;
		
		/// <summary>
		/// GetBarcodeReaderConfiguration copies these four fields from reply bytes 1 to 4.
		/// </summary>
		public byte m_BarcodeStatus;
		public byte m_BarcodeReaders;
		private byte m_BarcodeFormat;
		private byte m_BarcodeCharsNumber;

        private static ILog logger = log.getLogger(typeof(NVValidator));

		public NVValidator()
		{
			SSPComms = new SSPComms();
			CommandStructure = new SSP_COMMAND();
			keys = new SSP_KEYS();
			sspKey = new SSP_FULL_KEY();
			info = new SSP_COMMAND_INFO();
			m_NumberOfChannels = 0;
			m_ValueMultiplier = 1;
			// Until ValidatorSetupRequest runs, (char)255 matches none of the unit type codes that
			// method recognises.
			UnitType = (char)255;
			m_UnitDataList = new List<ChannelData>();
		}

		#region NV10 USA EXCLUSIVE FUNCTIONS
		/// <summary>
		/// Sends command byte 10 and logs only on an 0xF0 reply; CheckGenericResponses logs other
		/// replies, and the caller gets no result.
		/// </summary>
		public void EnableValidator()
		{
			CommandStructure.CommandData[0] = 10;
			CommandStructure.CommandDataLength = 1;
			if(!SendCommand()) return;
			if(CheckGenericResponses())
				logger.INFO(LogCategory.HW, "Unit enabled");
		}

		public void DisableValidator()
		{
			CommandStructure.CommandData[0] = 9;
			CommandStructure.CommandDataLength = 1;
			if(!SendCommand()) return;
			if(CheckGenericResponses())
				logger.INFO(LogCategory.HW, "Unit disabled");
		}
		
		/// <summary>
		/// Returns true whenever the send goes through, even when the reply is not 0xF0, and
		/// non-0xF0 replies are not logged here.
		/// </summary>
		public bool ReturnNote()
		{
			CommandStructure.CommandData[0] = 8;
			CommandStructure.CommandDataLength = 1;
			if(!SendCommand()) return false;
			
			if(CommandStructure.ResponseData[0] == 0xF0)
			{
				logger.INFO(LogCategory.HW, "Returning note or barcode voucher");
			}

			return true;
		}
		
		/// <summary>
		/// The result reflects only whether the send went through; a non-0xF0 reply is logged as an
		/// error but still returns true.
		/// </summary>
		public bool Reset()
		{
			CommandStructure.CommandData[0] = 1;
			CommandStructure.CommandDataLength = 1;
			if(!SendCommand()) return false;
			if(CheckGenericResponses())
				logger.INFO(LogCategory.HW, "Resetting unit");
			return true;
		}
		
		/// <summary>
		/// Command 17 is the same byte (0x11) that NegotiateKeys sends first; as with Reset, true
		/// means only that the send went through.
		/// </summary>
		public bool SendSync()
		{
			CommandStructure.CommandData[0] = 17;
			CommandStructure.CommandDataLength = 1;
			if(!SendCommand()) return false;
			if(CheckGenericResponses())
				logger.INFO(LogCategory.HW, "Successfully sent sync");
			return true;
		}

		/// <summary>
		/// The reply is not checked, so the caller gets no result and a non-0xF0 reply is not
		/// logged.
		/// </summary>
		public void SetProtocolVersion(byte pVersion)
		{
			CommandStructure.CommandData[0] = 6;
			CommandStructure.CommandData[1] = pVersion;
			CommandStructure.CommandDataLength = 2;
			SendCommand();
		}

		/// <summary>
		/// After an 0xF0 reply, reads the reason code from reply byte 1 and logs its text; for
		/// example, byte 1 = 6 logs "Channel inhibited".
		/// </summary>
		public void QueryRejection()
		{
			CommandStructure.CommandData[0] = 23;
			CommandStructure.CommandDataLength = 1;
			if(!SendCommand()) return;
			if(CheckGenericResponses())
			{
				string tempString = string.Empty;
				switch(CommandStructure.ResponseData[1])
				{
				case 0:	 tempString = "Note accepted";						break;
				case 1:	 tempString = "Note length incorrect";				break;
				case 2:	 tempString = "Invalid note";						break;
				case 3:	 tempString = "Invalid note";						break;
				case 4:	 tempString = "Invalid note";						break;
				case 5:	 tempString = "Invalid note";						break;
				case 6:	 tempString = "Channel inhibited";					break;
				case 7:	 tempString = "Second note inserted during read";	break;
				case 8:	 tempString = "Host rejected note";					break;
				case 9:	 tempString = "Invalid note";						break;
				case 10: tempString = "Invalid note read";					break;
				case 11: tempString = "Note too long";						break;
				case 12: tempString = "Validator disabled";					break;
				case 13: tempString = "Mechanism slow/stalled";				break;
				case 14: tempString = "Strim attempt";						break;
				case 15: tempString = "Fraud channel reject";				break;
				case 16: tempString = "No notes inserted";					break;
				case 17: tempString = "Invalid note read";					break;
				case 18: tempString = "Twisted note detected";				break;
				case 19: tempString = "Escrow time-out";					break;
				case 20: tempString = "Bar code scan fail";					break;
				case 21: tempString = "Invalid note read";					break;
				case 22: tempString = "Invalid note read";					break;
				case 23: tempString = "Invalid note read";					break;
				case 24: tempString = "Invalid note read";					break;
				case 25: tempString = "Incorrect note width";				break;
				case 26: tempString = "Note too short";						break;
				}
				// Codes above 26 match no case, so an empty string is logged.
				logger.INFO(LogCategory.HW, tempString);
			}
		}
		#endregion
		// NEGOTIATE ENCRYPTION KEY, THIS MUST BE DONE IMMEDIATELY AFTER EVERY RESET COMMAND IS SENT!
		public bool NegotiateKeys()
		{
			// Cleared first so the sync and the three key exchange commands are sent without
			// encryption.
			CommandStructure.EncryptionStatus = false;
			logger.INFO(LogCategory.HW, "Syncing... ");
			CommandStructure.CommandData[0] = 0x11;
			CommandStructure.CommandDataLength = 1;
			if(!SendCommand())
			{
				CheckGenericResponses();
				return false;
			}
			logger.INFO(LogCategory.HW, "Success");
			
			// Fills the generator, modulus and host inter key in keys; the three commands below
			// send them in that order.
			SSPComms.InitiateSSPHostKeys(keys, CommandStructure);

			// Set generator
			CommandStructure.CommandData[0] = 0x4A;
			// Each 64-bit value goes into CommandData bytes 1 to 8 in BitConverter's byte order,
			// which gives the length of 9: one command byte plus eight.
			CommandStructure.CommandDataLength = 9;
			logger.INFO(LogCategory.HW, "Setting generator... ");
			BitConverter.GetBytes(keys.Generator).CopyTo(CommandStructure.CommandData, 1);			
			// Returning at the first failed send leaves CommandStructure.Key as it was before the
			// call, because the key is only assigned at the end.
			if(!SendCommand()) return false;
			logger.INFO(LogCategory.HW, "Success");

			// Set modulus
			CommandStructure.CommandData[0] = 0x4B;
			CommandStructure.CommandDataLength = 9;
			logger.INFO(LogCategory.HW, "Sending modulus... ");
			BitConverter.GetBytes(keys.Modulus).CopyTo(CommandStructure.CommandData, 1);			
			if(!SendCommand()) return false;
			logger.INFO(LogCategory.HW, "Success");

			// Send host interkey
			CommandStructure.CommandData[0] = 0x4C;
			CommandStructure.CommandDataLength = 9;
			logger.INFO(LogCategory.HW, "Exchanging keys... ");
			BitConverter.GetBytes(keys.HostInter).CopyTo(CommandStructure.CommandData, 1);			
			if(!SendCommand()) return false;
			logger.INFO(LogCategory.HW, "Success");
			//Create slave interkey
			keys.SlaveInterKey = BitConverter.ToUInt64(CommandStructure.ResponseData, 1);
			
			//Create full key using slave interkey
			SSPComms.CreateSSPHostEncryptionKey(keys);

			// The slave inter key was read from bytes 1 to 8 of the host inter key reply; the
			// fixed part is this constant and the variable part is the host key that
			// CreateSSPHostEncryptionKey derives from both inter keys.
			CommandStructure.Key.FixedKey = 81985526925837671;
			CommandStructure.Key.VariableKey = keys.KeyHost;

			logger.INFO(LogCategory.HW, "Keys successfully negotiated");
			return true;
		}

		/// <summary>
		/// Parses the setup reply with a running index; with 4 channels: unit type at byte 1,
		/// firmware characters at 2 to 5, channel count at 12, multiplier at 21 to 23, protocol at
		/// 24, currencies at 25 to 36 and 4-byte values at 37 to 52.
		/// </summary>
		public void ValidatorSetupRequest()
		{
			var sb = new StringBuilder(1000);

			CommandStructure.CommandData[0] = 0x5;
			CommandStructure.CommandDataLength = 1;
			// If the send fails, every field and the channel table keep their previous contents.
			if(!SendCommand()) return;

			int index = 1;
			UnitType = (char)CommandStructure.ResponseData[index++];
			switch(UnitType)
			{
				case (char)0x00: UnitTypeString = "Validator"; break;
				case (char)0x03: UnitTypeString = "SMART Hopper"; break;
				case (char)0x06: UnitTypeString = "SMART Payout"; break;
				case (char)0x07: UnitTypeString = "NV11"; break;
				case (char)0x0D: UnitTypeString = "TEBS"; break;
				default: UnitTypeString = "Unknown Type"; break;
			}
			sb.Append("Unit Type: ");
			sb.Append(UnitTypeString);
			sb.AppendLine();

			var tempStringBuilder = new StringBuilder();
			// Four ASCII bytes become "NN.NN"; for example, '0','1','2','3' gives "01.23".
			tempStringBuilder.Append((char)CommandStructure.ResponseData[index++]); 
			tempStringBuilder.Append((char)CommandStructure.ResponseData[index++]); 
			tempStringBuilder.Append('.');
			tempStringBuilder.Append((char)CommandStructure.ResponseData[index++]);
			tempStringBuilder.Append((char)CommandStructure.ResponseData[index++]);
			FirmwareVersion = tempStringBuilder.ToString();
			sb.Append("Firmware: ");
			sb.Append(FirmwareVersion);
			sb.AppendLine();

			index += 3;
			index+=3; //skip auth

			sb.AppendLine();
			sb.Append("Number of Channels: ");
			m_NumberOfChannels = CommandStructure.ResponseData[index++];
			sb.Append(m_NumberOfChannels);
			sb.AppendLine();
			
			index += m_NumberOfChannels; //skip channel values
			index += m_NumberOfChannels; //skip channel security

			sb.Append("Real Value Multiplier: ");
			// Three bytes, most significant first: 0x00, 0x00, 0x64 gives 100, and 0x01, 0x00,
			// 0x00 gives 65536.
			m_ValueMultiplier = CommandStructure.ResponseData[index+2];
			m_ValueMultiplier += ((CommandStructure.ResponseData[index+1]) << 8);
			m_ValueMultiplier += ((CommandStructure.ResponseData[index]) << 16);
			sb.Append(m_ValueMultiplier);
			sb.AppendLine();
			index+=3; //skip real value multiplier

			sb.Append("Protocol Version: ");
			// The protocol version is the byte's decimal text, so 8 gives "8", which is then
			// passed through StringUtil.nativeStringCleanup.
			ProtocolVersion = StringUtil.nativeStringCleanup(CommandStructure.ResponseData[index++].ToString());
			sb.Append(ProtocolVersion);
			sb.AppendLine();

			// Cleared so that a repeated setup request rebuilds the table instead of appending
			// duplicates.
			m_UnitDataList.Clear();
			for(byte i = 0; i < m_NumberOfChannels; ++i)
			{
				ChannelData c = new ChannelData();
				// Channels are numbered from 1 in reply order, before the sort.
				c.Channel = (byte)(i+1);
				// The raw value is a 4-byte integer in BitConverter order, placed after all 3n
				// currency bytes, times the multiplier; raw 5 with multiplier 100 stores 500.
				c.Value = BitConverter.ToInt32(CommandStructure.ResponseData, index + (m_NumberOfChannels*3) + (i*4)) * m_ValueMultiplier;
				c.Currency[0] = (char)CommandStructure.ResponseData[index + i*3];
				c.Currency[1] = (char)CommandStructure.ResponseData[index+1 + i*3];
				c.Currency[2] = (char)CommandStructure.ResponseData[index+2 + i*3];
				c.Level = 0;
				c.Recycling = false;
				m_UnitDataList.Add(c);

				sb.Append("Channel ");
				sb.Append(c.Channel);
				sb.Append(": ");
				// Divides the multiplier back out, so the log shows the raw value.
				sb.Append(c.Value/m_ValueMultiplier);
				sb.Append(" ");
				sb.Append(c.Currency);
				sb.AppendLine();
			}

			// Sorts ascending by scaled value; each entry keeps its channel number.
			m_UnitDataList.Sort((ChannelData d1, ChannelData d2) => d1.Value.CompareTo(d2.Value));

			logger.INFO(LogCategory.HW, sb.ToString());
		}

		public void SetInhibits()
		{
			CommandStructure.CommandData[0] = 2;
			// Both parameter bytes are 255, so every bit is set.
			CommandStructure.CommandData[1] = 255;
			CommandStructure.CommandData[2] = 255;
			CommandStructure.CommandDataLength = 3;
			if(!SendCommand()) return;
			if(CheckGenericResponses())
				logger.INFO(LogCategory.HW, "Inhibits set");
		}

		/// <summary>
		/// Unlike the parameterless overload, this sends a device byte as a parameter and only logs
		/// the number, leaving SerialNumber unchanged.
		/// </summary>
		public void GetSerialNumber(byte Device)
		{
			CommandStructure.CommandData[0] = 12; //GET_SERIAL_NUMBER
			CommandStructure.CommandData[1] = Device;
			CommandStructure.CommandDataLength = 2;
			if(!SendCommand()) return;
			if(CheckGenericResponses())
			{
				// Reversing bytes 1 to 4 in place makes BitConverter on a little-endian host read
				// byte 1 as most significant: 00 01 E2 40 gives 123456.
				Array.Reverse(CommandStructure.ResponseData, 1, 4);
				logger.INFO(LogCategory.HW, "Serial Number Device " + (Device) + ": ");
				logger.INFO(LogCategory.HW, BitConverter.ToUInt32(CommandStructure.ResponseData, 1).ToString());
				logger.INFO(LogCategory.HW, "");
			}
		}

		public void GetSerialNumber()
		{
			CommandStructure.CommandData[0] = 12; //GET_SERIAL_NUMBER
			CommandStructure.CommandDataLength = 1;
			if(!SendCommand()) return;
			if(CheckGenericResponses())
			{
				Array.Reverse(CommandStructure.ResponseData, 1, 4);
				SerialNumber = BitConverter.ToUInt32(CommandStructure.ResponseData, 1).ToString();
				logger.INFO(LogCategory.HW, "Serial Number: " + SerialNumber);
			}
		}

		public void GetFirmwareString()
		{
			CommandStructure.CommandData[0] = 0x20; //FIRMWARE_VERSION
			CommandStructure.CommandDataLength = 1;
			if (!SendCommand()) return;
			if (CheckGenericResponses())
			{
				// Takes every reply byte after the status byte: ResponseDataLength minus 1 bytes,
				// starting at offset 1.
				FirmwareString = StringUtil.nativeBytesToString(CommandStructure.ResponseData, 1, CommandStructure.ResponseDataLength - 1);
				logger.INFO(LogCategory.HW, "Firmware String: " + FirmwareString);
			}
		}

		public void GetDatasetString()
		{
			CommandStructure.CommandData[0] = 0x21; //DATASET_VERSION
			CommandStructure.CommandDataLength = 1;
			if (!SendCommand()) return;
			if (CheckGenericResponses())
			{
				// Uses the same slicing as GetFirmwareString.
				DatasetString = StringUtil.nativeBytesToString(CommandStructure.ResponseData, 1, CommandStructure.ResponseDataLength - 1);
				logger.INFO(LogCategory.HW, "Dataset String: " + DatasetString);
			}
		}

		/// <summary>
		/// Returns only the transport result; the reply is not checked.
		/// </summary>
		public bool HoldBill()
		{
			CommandStructure.CommandData[0] = 24;
			CommandStructure.CommandDataLength = 1;
			return SendCommand();
		}

		/// <summary>
		/// The reply stays in ResponseData for the caller to parse, and only the transport result
		/// is returned.
		/// </summary>
		public bool DoPoll()
		{
			CommandStructure.CommandData[0] = 7;
			CommandStructure.CommandDataLength = 1;
			return SendCommand();
		}

		/// <summary>
		/// Uses the ComPort and SSPAddress already set on CommandStructure, so set them before
		/// calling.
		/// </summary>
		public bool OpenComPort()
		{
			logger.INFO(LogCategory.HW, string.Format("Opening com port {0} address {1}", CommandStructure.ComPort, CommandStructure.SSPAddress));
			if(!SSPComms.OpenSSPComPort(CommandStructure))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// On a failed send this closes the port, so OpenComPort has to be called again before
		/// further sends; callers return on false without reading ResponseData.
		/// </summary>
		public bool SendCommand()
		{
			byte[] tempArray = new byte[255];
			
			CommandStructure.CommandData.CopyTo(tempArray,0);
			int tempCount = CommandStructure.CommandDataLength;
			
			if(!SSPComms.SSPSendCommand(CommandStructure, info))
			{
				SSPComms.CloseComPort();
				logger.ERROR(LogCategory.HW , "Sending command failed. Port status: " + CommandStructure.ResponseStatus.ToString());
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Returns true only for status 0xF0; every other status returns false, known error codes
		/// are logged as errors and unknown codes are not logged.
		/// </summary>
		private bool CheckGenericResponses()
		{
			// OK we have a response, print what it was
			if(CommandStructure.ResponseData[0] == 0xF0)
			{
				return true;
			}

			string tempString = string.Empty;
			bool flag = true;

			switch(CommandStructure.ResponseData[0])
			{
				case 0xF5: 
					// 0xF5 with detail byte 3 is reported as busy; any other detail byte is shown
					// in hex, so 0x07 ends the message with "0x07".
					if (CommandStructure.ResponseData[1] == 0x03)
						tempString = "Validator has responded with \"Busy\", command cannot be processed at this time";
					else
						tempString = "Command response is CANNOT PROCESS COMMAND, error code - 0x" + BitConverter.ToString(CommandStructure.ResponseData, 1, 1);
					break;
				case 0xF8: 
					tempString = "Command response is FAIL";
					break;
				case 0xFA: 
					tempString = "Command response is KEY NOT SET, Validator requires encryption on this command or there isa problem with the encryption on this request";
					break;
				case 0xF4: 
					tempString = "Command response is PARAM OUT OF RANGE";
					break;
				case 0xF6: 
					tempString = "Command response is SOFTWARE ERROR";
					break;
				case 0xF2: 
					tempString = "Command response is UNKNOWN";
					break;
				case 0xF3: 
					tempString = "Command response is WRONG PARAMETERS";
					break;
				default: 
					flag = false;
					break;
			}

			if (flag)
				logger.ERROR(LogCategory.HW, tempString);

			return false;
		}

		/// <summary>
		/// Searches by Channel rather than by position because the list is sorted by value; returns
		/// -1 outside 1..m_NumberOfChannels, which covers every input before setup, and returns the
		/// already multiplied value.
		/// </summary>
		public int GetChannelValue(int channelNum)
		{
			if (channelNum >= 1 && channelNum <= m_NumberOfChannels)
			{
				foreach (var channel in m_UnitDataList)
				{
					if (channel.Channel == channelNum)
					{
						return channel.Value;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Same lookup as GetChannelValue; returns the three currency characters, or an empty
		/// string when the channel is not found.
		/// </summary>
		public string GetChannelCurrency(int channelNum)
		{
			if (channelNum >= 1 && channelNum <= m_NumberOfChannels)
			{
				foreach (var channel in m_UnitDataList)
				{
					if (channel.Channel == channelNum)
					{
						return new string(channel.Currency);
					}
				}
			}

			return "";
		}

		/// <summary>
		/// Returns long.MinValue for every outcome without a barcode, including a failed send.
		/// </summary>
		public long GetBarcodeData()
		{
			CommandStructure.CommandData[0] = 0x27;
			CommandStructure.CommandDataLength = 1;
			if (!SendCommand())
			{
				logger.INFO(LogCategory.HW, "GetBarcodeData has failed sending command to the device");
				
				return long.MinValue;
			}

			var responseData = CommandStructure.ResponseData;

			if (responseData[0] == 0xF0) // SUCCESS
			{
				// An unlisted status byte keeps the NO_VALID_DATA text, and only TICKET_IN_ESCROW
				// lets the barcode be read.
				BarcodeDataStatus status = (BarcodeDataStatus) responseData[1];
				
				string statusText = BarcodeDataStatus.NO_VALID_DATA.ToString();
				
				bool isStatusValid = false;
				
				switch(status)
				{
					case BarcodeDataStatus.NO_VALID_DATA:
						statusText = BarcodeDataStatus.NO_VALID_DATA.ToString();
						break;
					case BarcodeDataStatus.TICKET_IN_ESCROW:
						statusText = BarcodeDataStatus.TICKET_IN_ESCROW.ToString();
						isStatusValid = true;
						break;
					case BarcodeDataStatus.TICKET_STACKED:
						statusText = BarcodeDataStatus.TICKET_STACKED.ToString();
						break;
					case BarcodeDataStatus.TICKET_REJECTED:
						statusText = BarcodeDataStatus.TICKET_REJECTED.ToString();
						break;
				}
				
				logger.INFO(LogCategory.HW, "Returning barcode data status: " + statusText);

				if (isStatusValid) // Status ticket in escrow
				{
					// Byte 2 holds the barcode length, and the ASCII characters start at byte 3.
					byte dataLen = responseData[2];

					if (dataLen > 0)
					{
						var barcode = System.Text.Encoding.ASCII.GetString(responseData, 3, dataLen);
						if (!string.IsNullOrEmpty(barcode))
						{
							// The barcode string is already copied out, so HoldBill overwriting
							// ResponseData does not change it; HoldBill's result is ignored.
							this.HoldBill();
							
							logger.INFO(LogCategory.HW, "Returning barcode number: " + barcode);
						
							// Parsed as a decimal Int64, so "000000000000012345" gives 12345; any
							// 18-digit barcode, the length SetBarcodeReaderConfiguration requests,
							// fits because Int64 holds 19 digits.
							return System.Convert.ToInt64(barcode);
						}
						else
						{
							logger.INFO(LogCategory.HW, "Returning an empty barcode number");
						}
					}
					else
					{
						logger.INFO(LogCategory.HW, "Returning an empty datalenght field in event response data");
					}					
				}
				else
				{
					logger.INFO(LogCategory.HW, "Returning from an invalid status without a barcode");
				}
			}

			logger.INFO(LogCategory.HW, "GetBarcodeData doesn't find barcode data to return");
			return long.MinValue;
		}

		public bool GetBarcodeReaderConfiguration()
		{
			CommandStructure.CommandData[0] = 0x23;
			CommandStructure.CommandDataLength = 1;
			if (!SendCommand())
			{
				logger.INFO(LogCategory.HW, "Failure to send GET_BAR_CODE_READER_CONFIGURATION command");
			}
			else
			{
				var responseData = CommandStructure.ResponseData;

				// Checks the length and status directly instead of through CheckGenericResponses,
				// so error codes are not logged as errors here.
				if (CommandStructure.ResponseDataLength > 0 && responseData[0] == 0xF0) // SUCCESS
				{
					// The status and reader bytes index this list: 0 NONE, 1 TOP, 2 BOTTOM, 3
					// BOTH.
					var readersEnabled = new List<string>(new [] { "NONE", "TOP", "BOTTOM", "BOTH" });
					m_BarcodeStatus = responseData[1];
					m_BarcodeReaders = responseData[2];
					m_BarcodeFormat = responseData[3];
					m_BarcodeCharsNumber = responseData[4];

					logger.INFO(LogCategory.HW, string.Format("Barcode hardware status: {0} ({1})", readersEnabled[m_BarcodeStatus], m_BarcodeStatus));
					logger.INFO(LogCategory.HW, string.Format("Barcode readers enabled: {0} ({1})", readersEnabled[m_BarcodeReaders], m_BarcodeReaders));
					logger.INFO(LogCategory.HW, string.Format("Barcode format: {0}", m_BarcodeFormat));
					logger.INFO(LogCategory.HW, string.Format("Number of characters: {0}", m_BarcodeCharsNumber));
					logger.INFO(LogCategory.HW, "GET_BAR_CODE_READER_CONFIGURATION command was successful");

					return true;
				}
				else
				{
					logger.INFO(LogCategory.HW, "GET_BAR_CODE_READER_CONFIGURATION command was unsuccessful");
				}
			}
			return false;
		}

		public bool SetBarcodeReaderConfiguration()
		{
			CommandStructure.CommandData[0] = 0x24;
			// The parameters are 3, the value GetBarcodeReaderConfiguration's list names BOTH,
			// then format 1 and 18 characters.
			CommandStructure.CommandData[1] = 0x003;
			CommandStructure.CommandData[2] = 0x001; //1D BARCODE
			CommandStructure.CommandData[3] = 18; //CHARACTERS NUMBER
			CommandStructure.CommandDataLength = 4;
			if (!SendCommand())
			{
				logger.INFO(LogCategory.HW, "Failure to send SET_BAR_CODE_READER_CONFIGURATION command");
			}
			else
			{
				var responseData = CommandStructure.ResponseData;

				if (responseData[0] == (char)0xF0)
				{
					logger.INFO(LogCategory.HW, "SET_BAR_CODE_READER_CONFIGURATION command was successful");

					// Re-reads the configuration to refresh the barcode fields and log them; true
					// is returned even if that read fails.
					this.GetBarcodeReaderConfiguration();
					
					return true;
				}
			}

			return false;
		}

		public bool GetBarcodeInhibit()
		{
			CommandStructure.CommandData[0] = 0x25;
			CommandStructure.CommandDataLength = 1;
			if (SendCommand())
			{
				if (this.CheckGenericResponses())
				{
					// Logs reply byte 1 as two hex digits, so 252 shows as FC.
					logger.INFO(LogCategory.HW, "Barcode Inhibit Status = " + ((int)CommandStructure.ResponseData[1]).ToString("X2"));
					logger.INFO(LogCategory.HW, "GET_BARCODE_INHIBIT command was successful");

					return true;
				}
				else
				{
					// Logs the status byte in hex, so a 0xF8 reply shows as F8.
					logger.INFO(LogCategory.HW, "GET_BARCODE_INHIBIT returned error: " + ((int)CommandStructure.ResponseData[0]).ToString("X2"));
				}
			}

			logger.INFO(LogCategory.HW, "GET_BARCODE_INHIBIT wasn't successful");

			return false;
		}

		public bool SetBarcodeInhibit()
		{
			CommandStructure.CommandData[0] = 0x26;
			CommandStructure.CommandData[1] = 0xFC; //ENABLE BARCODES
			CommandStructure.CommandDataLength = 2;
			if (SendCommand())
			{
				if (this.CheckGenericResponses())
				{
					logger.INFO(LogCategory.HW, "SET_BARCODE_INHIBIT command was successful");

					return true;
				}
				else
				{
					logger.INFO(LogCategory.HW, "SET_BARCODE_INHIBIT returned error: " + ((int)CommandStructure.ResponseData[0]).ToString("X2"));
				}
			}

			logger.INFO(LogCategory.HW, "SET_BARCODE_INHIBIT wasn't successful");

			return false;
		}
	}
}
