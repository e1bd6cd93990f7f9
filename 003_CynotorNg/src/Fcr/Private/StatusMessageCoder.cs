/*
 * Serializes and parses a binary status protocol made of a one-byte message type followed by
 * information elements (IEs), each written as an ID byte, a two-byte big-endian length and a body.
 * StatusMessageCoder holds one object per supported IE, and each has a Present flag that decides
 * whether it is written or was read. Encode writes the flagged sections in a fixed order through
 * StatusMessageBaseEncoder, which appends big-endian integers and byte-per-char strings to a
 * growing byte list. Decode reads the type byte, then dispatches on each IE ID until the decoder
 * reaches its end, skipping IDs it does not handle. Clear resets every section and drops both the
 * encoder and decoder.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Ng.Fcr.Private
{
	class StatusMessageCoder
	{
	#region IE IDs
		/// <summary>
		/// IE identifiers as written in the first byte of each element; the Encode methods cast
		/// them to a single byte, so every value here must stay below 256.
		/// </summary>
		internal enum EIE : int
		{
			IE_LOGON_V3					= 5,	// -> TLogonMessageV3
			IE_STATUS_V3				= 6,	// -> TStatusMessageV3
			IE_STATUS_V4				= 7,	// -> TStatusMessageV4
			IE_MAINTENANCE_GENERAL_V1	= 8,	// -> TMaintenanceGeneralV1
			IE_MAINTENANCE_INFO_V1		= 9,	// -> TMaintenanceInfoV1
			IE_PROCESS_GENERAL_V1		= 16,	// -> TProcessGeneralV1
			IE_PROCESS_WATCHDOG_V1		= 17,	// -> TProcessWatchdogV1
			IE_PROCESS_TERMINATE_V1		= 18,	// -> TProcessTerminateV1
			IE_INFO_GENERAL_V1			= 19,	// -> TInfoGeneralV1
			IE_INFO_PROCESSES_V1		= 20,	// -> TInfoProcessesV1
			IE_STATUS_V5				= 21,	// -> TStatusMessageV5
			IE_MAINTENANCE_SUBJECT_V1	= 22,	// -> TMaintenanceSubjectV1
			IE_MAINTENANCE_EXTENDED_V1	= 23,	// -> TMaintenanceExtendedV1
			IE_CORRELATE_GENERAL_V1		= 24,	// -> TCorrelateGeneralV1
			IE_CORRELATE_CCRLIST_V1		= 25,	// -> TCorrelateCCRListV1
			IE_CORRELATE_FCRLIST_V1		= 26,	// -> TCorrelateFCRListV1
			IE_CORRELATE_CCRINFO_V1		= 27,	// -> TCorrelateCCRInfoV1
			IE_SR_ACTION_V1				= 28,	// -> TSRActionGeneralV1
			IE_APPLICATION_NAME_V1		= 29	// -> TApplicationNameV1
		}
	#endregion IE IDs

		/// <summary>
		/// First byte of every encoded message, read and written by CMessageType as a single byte;
		/// the trailing comments name the IEs that follow each type.
		/// </summary>
		internal enum EMessageType : byte
		{
			eUnknownMessage = 0,
			eLogonMessage,		// -> TLogonMessageV3
			eStatusMessage,		// -> TStatusMessageV5
			eClearMessage,		// -> TStatusMessageV5
			eMaintenanceMessage,	// ->TMaintenanceGeneralV1, TMaintenanceSubjectV1, TMaintenanceInfoV1, TMaintenanceExtendedV1
			eProcessMessage,	// -> TLogonMessageV3, TProcessGeneralV1, TProcessWatchdogV1
			eInformationMessage,// -> TLogonMessageV3, TInfoProcessesV1
			eCorrelateMessage,	// -> TCorrelateGeneralV1, but not followed by IE!
			eSrAction,			// -> TSRActionGeneralV1
			eSendCache,					// Requests the FCR to send all processes in the cache
			eSendCacheResponse,			// Requests the FCR to send all processes to CYNOTOR.
		}

		internal enum EAction : int
		{
			eMaintenanceRequest = 0,
			eMaintenanceReply,
			eMaintenanceApply,
			eMaintenanceConfirm,
			eMaintenanceInfo,
			eMaintenanceChange,
			eMaintenanceChanged,
		}

		/// <summary>
		/// Sent inside the logon IE as one byte, so eUnknownCountry (-1) goes out as 0xFF and is
		/// read back as (ECountry)255 rather than -1.
		/// </summary>
		internal enum ECountry : int
		{
			eUnknownCountry	= -1,
			eGermany		= 1,
			eNetherlands	= 2,
			eUk				= 3,
		}

		/// <summary>
		/// The logon IE writes the site as one byte, while the process-general IE writes it as a
		/// four-byte int, so the same value has two wire widths depending on the IE.
		/// </summary>
		internal enum ESite : int
		{
			eUnknownSite	= -1,
			eDusseldorf		= 1,
			eKoln			= 3,
			eFrankfurt		= 4,	//FraV8
			eFrankfurtBer0	= 5,	//FraBer0
			eStuttgart		= 6,
			eNurnberg		= 7,
			eLeipzig		= 8,
			eBerlin			= 9,
			eHamburg		= 10,
			eHannover		= 11,
			eBremen			= 12,
			eBielefeld		= 13,
			eMunchen		= 14,
			eMannheim		= 15,
			eRotterdam		= 16,
			eVenray			= 17,
			eFrankfurtBerVic= 18,	//BerVic
			eFrankfurtBer1	= 19,	//FraBer1
			eFrankfurtBer2	= 20,	//FraBer2
			eFrankfurtBer3	= 21,	//FraBer3
			eFrankfurtBer4	= 22,	//FraBer4
			eLondon			= 23,

			eFrankfurtBerVic3=24,	//FraBerVic3
			eFrankfurtBerVic8=25	//FraBerVic8
		}

		internal enum EMode : int
		{
			eMaintenanceOff = 0,
			eMaintenanceOn,
		}

#region Class definitions
		//
		// Message type (choice for following IE)
		//
		internal class CMessageType
		{
			/// <summary>
			/// Present is the opt-in switch shared by all section classes: Encode returns without
			/// writing when it is false, and Decode sets it only after every field has been read.
			/// </summary>
			public bool			Present { get; set; }
			public EMessageType	eMessageType { get; set; }

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)eMessageType);
			}

			/// <summary>
			/// Reads exactly one byte; any decoder exception is swallowed and reported as false
			/// with Present left unchanged, which is what the top-level Decode checks.
			/// </summary>
			public bool Decode(StatusMessageBaseDecoder decoder)
			{
				try
				{
					eMessageType = (EMessageType)decoder.DecodeByte();
					Present = true;

					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		//
		// TLogonMessageV3
		//
		internal class CLogonMessageV3
		{
			public bool					Present { get; set; }
			public string				ComputerName { get; set; }	
			public int					ItfMajorVersion { get; set; }
			public int					ItfMinorVersion { get; set; }
			public int					MessageMajorVersion { get; set; }
			public int					MessageMinorVersion { get; set; }
			public StatusInterfaceData.EProcess		eProcess { get; set; }
			public ECountry				eCountry { get; set; }	// EOC
			public ESite				eSite { get; set; }		// EOC
			public int					Instance { get; set; }

			/// <summary>
			/// Body size in bytes: a 40-byte name, four 4-byte versions, a 4-byte process, one byte
			/// each for country and site and a 4-byte instance, 40+16+4+1+1+4 = 66.
			/// </summary>
			private const ushort usIElen = 66;

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				// Element layout is ID byte, then two-byte length, then body; the length excludes
				// the ID and itself.
				encoder.Encode((byte)EIE.IE_LOGON_V3);
				encoder.Encode((ushort)usIElen);
				encoder.Encode(ComputerName, 40);
				encoder.Encode(ItfMajorVersion);
				encoder.Encode(ItfMinorVersion);
				encoder.Encode(MessageMajorVersion);
				encoder.Encode(MessageMinorVersion);
				encoder.Encode((uint)eProcess);
				encoder.Encode((byte)eCountry);
				encoder.Encode((byte)eSite);
				encoder.Encode(Instance);
			}

			/// <summary>
			/// Expects the ID byte to have been consumed already by the dispatcher, so decoding
			/// starts at the length, which must be exactly 66 or the method returns false.
			/// </summary>
			public bool Decode(StatusMessageBaseDecoder decoder)
			{
				try
				{
					if (decoder.DecodeUShort() != usIElen)
						throw new Exception("Unexpected IE size");

					ComputerName			= decoder.DecodeString(40);
					ItfMajorVersion			= decoder.DecodeInt();
					ItfMinorVersion			= decoder.DecodeInt();
					MessageMajorVersion		= decoder.DecodeInt();
					MessageMinorVersion		= decoder.DecodeInt();
					eProcess				= (StatusInterfaceData.EProcess)decoder.DecodeUInt();
					eCountry				= (ECountry)decoder.DecodeByte();
					eSite					= (ESite)decoder.DecodeByte();
					Instance				= decoder.DecodeInt();

					Present = true;
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		//
		// TStatusMessageV5
		//
		internal class CStatusMessageV5
		{
			/// <summary>
			/// Status IE whose length depends on its fields, so Encode writes a placeholder length
			/// and patches it at the end; Message must be set before encoding because its error
			/// values and fields are read unconditionally.
			/// </summary>
			public bool					Present { get; set; }
			public StatusInterfaceData.EProcess		eProcess { get; set; }
			public int					Instance { get; set; }
			public int					Repeats { get; set; }
			public string				ComputerName { get; set; }
			public string				ConcerningComputerName { get; set; }
			public StatusInterfaceData.EProcess		eConcerningProcess { get; set; }
			public int					ConcerningInstance { get; set; }
			public UInt64				SendTime { get; set; }
			public StatusMessage		Message { get; set; }

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				ushort usSize;

				encoder.Encode((byte)EIE.IE_STATUS_V5);
				
				// Remembers where the two length bytes go so EncodeAtPos can overwrite them once
				// the body size is known.
				int iPos = encoder.Pos;
				encoder.Encode((ushort)0); //length will be set later - now there is a blank and index is lost
				encoder.Encode((uint)eProcess);
				encoder.Encode(Instance);
				encoder.Encode(Repeats);
				encoder.Encode(ComputerName, 40);
				encoder.Encode(ConcerningComputerName, 40);
				encoder.Encode((uint)eConcerningProcess);
				encoder.Encode(ConcerningInstance);
				encoder.Encode(SendTime);
				encoder.Encode((int)Message.Error);
				encoder.Encode((byte)Message.ErrorType);
				// Fields
	
				foreach (StatusMessage.Field oField in Message.Fields)
				{
					// Each field starts with a 0x02 marker, then a four-byte size covering
					// everything after the size itself.
					encoder.Encode((byte)0x02);

					Type fieldType = oField.GetType();

					if (fieldType == typeof (StatusMessage.IntField))
					{
						StatusMessage.IntField field = oField as StatusMessage.IntField;

						// Size 14 is ftype 1 + fname 4 + fiskey 1 + fsize 4 + fdata 4.
						encoder.Encode((uint)14);//size field + bool
						encoder.Encode((byte)0x03); // ftype
						encoder.Encode((uint)field.Name); // fname
						encoder.Encode((Boolean)field.Key); // fiskey
						encoder.Encode((uint)0x04);  // fsize
						encoder.Encode(field.IntValue); // fdata
					}
					else if (fieldType == typeof (StatusMessage.EnumField))
					{
						StatusMessage.EnumField field = oField as StatusMessage.EnumField;

						encoder.Encode((uint)14);// size field + bool
						encoder.Encode((byte)0x04); // ftype
						encoder.Encode(Convert.ToUInt32(field.Name)); // fname
						encoder.Encode((Boolean)field.Key); // fiskey
						encoder.Encode((uint)0x04);  // fsize
						// The stored enum value is made relative to its field: the field name
						// times uiValueEnumMultiplier is subtracted, so with a multiplier of M,
						// name 3 and value 3M+2 the data written is 2.
						encoder.Encode(Convert.ToUInt32(field.Value) - (Convert.ToUInt32(field.Name) * StatusInterfaceData.uiValueEnumMultiplier)); // fdata
					}
					else if (fieldType == typeof (StatusMessage.StringField))
					{
						StatusMessage.StringField field = oField as StatusMessage.StringField;

						// One extra byte is counted for a terminator; the fixed-length string
						// encoder pads the slot past the text with zero bytes.
						int size = field.StringValue.Length + 1;

						// Ten is ftype 1 + fname 4 + fisKey 1 + fsize 4; for "abc" size is 4 and
						// the field size is 14.
						encoder.Encode((uint)(10+size)); // size field + bool
						encoder.Encode((byte)0x05);  // ftype
						encoder.Encode((uint)field.Name); // fname
						encoder.Encode((Boolean)field.Key);  // fisKey
						encoder.Encode(size); // fSize
						encoder.Encode(field.StringValue, size);  // fData
					}
				}

				//Add size
				usSize = (ushort)(encoder.Pos - iPos - 2);
				// Length counts everything after the two length bytes: with no fields it is 108
				// header bytes plus 4 for Error and 1 for ErrorType, so 113.
				encoder.EncodeAtPos(usSize, iPos);
			}

			public bool Decode(StatusMessageBaseDecoder decoder)
			{
				try
				{
					ushort usSize = decoder.DecodeUShort();
					// 108 bytes is the fixed part before Error: 4+4+4+40+40+4+4+8; anything
					// shorter cannot hold the header.
					if (usSize < 108)
						throw new Exception("IE To short");

					// Remaining length after the fixed header; it includes the five bytes of Error
					// and ErrorType, which is why iPos is taken before they are read.
					ushort usFieldLength = Convert.ToUInt16(usSize - 108);

					eProcess = (StatusInterfaceData.EProcess)decoder.DecodeUInt();
					Instance = decoder.DecodeInt();
					Repeats = decoder.DecodeInt();
					ComputerName = decoder.DecodeString(40);
					ConcerningComputerName = decoder.DecodeString(40);
					eConcerningProcess = (StatusInterfaceData.EProcess)decoder.DecodeUInt();
					ConcerningInstance = decoder.DecodeInt();
					SendTime = decoder.DecodeUInt64();

					// Field bytes are counted from here, so the loop stops once Error, ErrorType
					// and all fields together use up usFieldLength.
					int iPos = decoder.Pos;
					StatusInterfaceData.EError eError = (StatusInterfaceData.EError)decoder.DecodeUInt();
					StatusInterfaceData.EErrorType eErrorType = (StatusInterfaceData.EErrorType)decoder.DecodeByte();

					Message = new StatusMessage(eErrorType, eError);

					//Decode fields
					while (decoder.Pos - iPos < usFieldLength)
					{
						if (decoder.DecodeByte() != 0x02)
							throw new Exception("Invalid field format");

						// The per-field size is read and discarded; the type byte and fsize below
						// decide how much data is consumed.
						decoder.DecodeUInt();
						byte ucType = decoder.DecodeByte();
						StatusInterfaceData.EField eField = (StatusInterfaceData.EField)decoder.DecodeUInt();
						bool bIsKey = decoder.DecodeBool();
						uint uiLen = decoder.DecodeUInt();

						// Type codes the decoder accepts: 0x03 int, 0x07 enum and 0x05 string; any
						// other type aborts the whole IE with an exception.
						switch (ucType)
						{
							case 0x03: //int
								if (bIsKey)
									Message.AddKeyField(eField, decoder.DecodeInt());
								else
									Message.AddField(eField, decoder.DecodeInt());
								break;

							case 0x07: //eNum
								if (bIsKey)
									Message.AddKeyField(eField, (StatusInterfaceData.EValue)decoder.DecodeInt());
								else
									Message.AddField(eField, (StatusInterfaceData.EValue)decoder.DecodeInt());
								break;

							case 0x05: //String
								if (bIsKey)
									Message.AddKeyField(eField, decoder.DecodeString(uiLen));
								else
									Message.AddField(eField, decoder.DecodeString(uiLen));
								break;

							default:
								throw new Exception(string.Format("{0} field type not supported in c#", ucType));
						}
					}
					Present = true;
					return true;
				}
				catch (Exception e)
				{
					// Unlike the other Decode methods, failures here are logged with the exception
					// message before returning false.
					cynotor.ng.logtrace.Log("Exception thrown {0}", e.Message);
					return false;
				}
			}

			public override string ToString()
			{
				// Without a decoded Message the error fields print as empty strings and only the
				// identifying values are shown.
				if (Message != null)
					return Message.ToString();
				return string.Format("ErrorType={0}, Error={1}, Instance={2}, ConcerningHostname={3}, ConcerningProcess={4}, ConcerningInstance={5}", "", "", Instance, ConcerningComputerName, eConcerningProcess, ConcerningInstance);
			}
		}

		//
		// TMaintenanceGeneralV1
		//
		internal class TMaintenanceGeneralV1
		{
			public bool		Present { get; set; }
			public Action	eAction { get; set; }
			public int		ID { get; set; }

			/// <summary>
			/// Body is the one-byte action plus the four-byte ID.
			/// </summary>
			private const ushort usIElen = 5;

			internal enum Action : byte
			{
				eMaintenanceRequest = 0,
				eMaintenanceReply = 1,
				eMaintenanceApply = 2,
				eMaintenanceConfirm = 3,
				eMaintenanceInfo = 4,
				eMaintenanceChange = 5,
				eMaintenanceChanged = 6
			}

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)EIE.IE_MAINTENANCE_GENERAL_V1);
				encoder.Encode((ushort)usIElen);
				encoder.Encode((byte)eAction);
				encoder.Encode(ID);
			}
		}

		//
		// TMaintenanceSubjectV1
		//
		internal class TMaintenanceSubjectV1
		{
			public bool		Present { get; set; }
			public int		Site { get; set; }
			public string	Hostname { get; set; }
			public int		Process { get; set; }
			public int		Instance { get; set; }

			/// <summary>
			/// Body is Site 4 + Hostname 40 + Process 4 + Instance 4 + a trailing zero int 4 = 56.
			/// </summary>
			private const ushort usIElen = 56;

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)EIE.IE_MAINTENANCE_SUBJECT_V1);
				encoder.Encode((ushort)usIElen);
				encoder.Encode(Site);
				encoder.Encode(Hostname, 40);
				encoder.Encode(Process);
				encoder.Encode(Instance);
				// Four zero bytes written after Instance and counted in usIElen.
				encoder.Encode(0);
			}
		}

		//
		// TMaintenanceInfoV1
		//
		internal class TMaintenanceInfoV1
		{
			public bool		Present { get; set; }
			public EMode	eMode { get; set; }	// used on MaintenanceApply and MaintenanceChanged - NOT USED ON FCR !!
			public string	User { get; set; }
			public string	Description { get; set; }
			public string	StartTime { get; set; }
			public string	EndTime { get; set; }
			public string	FromMachine { get; set; }

			internal enum EMode : byte
			{
				eMaintenanceOff = 0,
				eMaintenanceOn = 1,
			}

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)EIE.IE_MAINTENANCE_INFO_V1);

				// Description is the only variable-length part, written with a four-byte length
				// prefix by Encode(string).
				ushort usDescriptionLen = (ushort)Description.Length;
				// The 94 fixed bytes are mode 1 + User 15 + StartTime 19 + EndTime 19 +
				// FromMachine 40; the 4 is the Description length prefix. A 10-character
				// description gives 108.
				ushort usIElen = (ushort)(94 + usDescriptionLen + 4);

				encoder.Encode((ushort)usIElen);
				encoder.Encode((byte)eMode);
				encoder.Encode(User, 15);
				encoder.Encode(Description);
				encoder.Encode(StartTime, 19);
				encoder.Encode(EndTime, 19);
				encoder.Encode(FromMachine, 40);
			}
		}

		//
		// TExtendedMaintenanceInfoV1
		//
		internal class TMaintenanceExtendedV1
		{
			public bool		Present { get; set; }
			public string	ExtraInfo { get; set; }

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)EIE.IE_MAINTENANCE_EXTENDED_V1);

				// Length is the string plus its four-byte length prefix, e.g. 7 characters give
				// 11.
				ushort usIElen = (ushort)(ExtraInfo.Length+4);

				encoder.Encode((ushort)usIElen);
				encoder.Encode(ExtraInfo);
			}
		}

		//
		// Compound Message Class
		//
		internal class CMaintenanceMessage
		{
			/// <summary>
			/// Groups the maintenance IEs; Present on the compound gates the whole group, and each
			/// part also needs its own Present flag to be written.
			/// </summary>
			public bool						Present { get; set; }

			public TMaintenanceGeneralV1	tGeneralV1;
			public TMaintenanceSubjectV1	tSubjectV1;
			public TMaintenanceInfoV1		tInfoV1;
			public TMaintenanceExtendedV1	tExtendedV1;

			public CMaintenanceMessage()
			{
				tGeneralV1 = new TMaintenanceGeneralV1();
				tSubjectV1 = new TMaintenanceSubjectV1();
				tInfoV1 = new TMaintenanceInfoV1();
				tExtendedV1 = new TMaintenanceExtendedV1();
			}

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				// Parts go out in a fixed order: general, subject, info, extended.
				if (tGeneralV1.Present)
					tGeneralV1.Encode(encoder);
				if (tSubjectV1.Present)
					tSubjectV1.Encode(encoder);
				if (tInfoV1.Present)
					tInfoV1.Encode(encoder);
				if (tExtendedV1.Present)
					tExtendedV1.Encode(encoder);
			}
		}

		//
		// CSRActionGeneralV1
		//
		internal class CSRActionGeneralV1
		{
			public bool				Present { get; set; }
			public FcrControl.SRAction		eAction { get; set; }

			/// <summary>
			/// Body is the single action byte.
			/// </summary>
			private const ushort usIElen = 1;

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)EIE.IE_SR_ACTION_V1);
				encoder.Encode((ushort)usIElen);
				encoder.Encode((byte)eAction);
			}
		}

		//
		// CorrelateMessage
		//
		internal class TCorrelateGeneralV1
		{
			public bool				Present { get; set; }
			public FcrControl.CorrelateAction eAction { get; set; }

			private const ushort usIElen = 1;

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)EIE.IE_CORRELATE_GENERAL_V1);
				encoder.Encode((ushort)usIElen);
				encoder.Encode((byte)eAction);
			}
		}

		internal class TCorrelateCCRListV1
		{
			public bool Present { get; set; }

			public void Add(int iCCr)
			{
				list.Add(iCCr);
			}

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				// Count prefix 4 bytes plus 4 per entry, so three entries give 16.
				ushort usIElen = (ushort) (list.Count*4+4);

				encoder.Encode((byte)EIE.IE_CORRELATE_CCRLIST_V1);
				encoder.Encode((ushort)usIElen);
				encoder.Encode((uint)list.Count);
				foreach (int iCCr in list)
				{
					encoder.Encode((uint)iCCr);
				}
			}

			/// <summary>
			/// Entries accumulate through Add and are never removed; each is written as an unsigned
			/// four-byte value.
			/// </summary>
			private List<int> list = new List<int>();
		}

		internal class TCorrelateFCRListV1
		{
			public bool Present { get; set; }

			public void Add(int iFCr)
			{
				list.Add(iFCr);
			}

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				ushort usIElen = (ushort)(list.Count*4+4);
				
				encoder.Encode((byte)EIE.IE_CORRELATE_FCRLIST_V1);
				encoder.Encode((ushort)usIElen);
				encoder.Encode((uint)list.Count);
				foreach (int iFCr in list)
				{
					encoder.Encode((uint)iFCr);
				}
			}

			private List<int> list = new List<int>();
		}

		internal class TCorrelateCCRInfoV1
		{
			public bool Present { get; set; }
			public int NewPriority { get; set; }
			public string HelpdeskID { get; set; }
			public string AffectedSystem { get; set; }  //Hostname Process Instance
			public string Description { get; set; }
			public string User { get; set; } //15
			public string Remark { get; set; }
			public string Reason { get; set; }
			
			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				// The 24 is NewPriority 4 + HelpdeskID 20; each free-text string adds its
				// four-byte length prefix, and User takes a fixed 15.
				ushort usSize = (ushort)(24 +(AffectedSystem.Length+4)
									+(Description.Length+4)
									+15
									+(Remark.Length+4)
									+(Reason.Length+4));

				encoder.Encode((byte)EIE.IE_CORRELATE_CCRINFO_V1);
				encoder.Encode(usSize);
				encoder.Encode((uint)NewPriority);
				encoder.Encode(HelpdeskID,20);
				encoder.Encode(AffectedSystem);
				encoder.Encode(Description);
				encoder.Encode(User,15);
				encoder.Encode(Remark);
				encoder.Encode(Reason);
			}
		}

		/// <summary>
		/// Correlate parts are written in the order general, CCR list, FCR list, CCR info, each
		/// only when its own Present is set.
		/// </summary>
		internal class CCorrelateMessage
		{
			public TCorrelateGeneralV1 tGeneralV1;
			public TCorrelateCCRListV1 tCCRListV1;
			public TCorrelateFCRListV1 tFCRListV1;
			public TCorrelateCCRInfoV1 tCCRInfoV1;
			public bool Present { get; set; }

			public CCorrelateMessage()
			{
				tGeneralV1 = new TCorrelateGeneralV1();
				tCCRListV1 = new TCorrelateCCRListV1();
				tFCRListV1 = new TCorrelateFCRListV1();
				tCCRInfoV1 = new TCorrelateCCRInfoV1();
			}

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				if (tGeneralV1.Present)
					tGeneralV1.Encode(encoder);
				if (tCCRListV1.Present)
					tCCRListV1.Encode(encoder);
				if (tFCRListV1.Present)
					tFCRListV1.Encode(encoder);
				if (tCCRInfoV1.Present)
					tCCRInfoV1.Encode(encoder);
			}
		}

		//
		// ProcessGeneral
		//
		internal class CProcessGeneralV1
		{
			public bool			Present { get; set; }
			public EAction		eAction { get; set; }
			public ESite		Site { get; set; }
			public string		Hostname { get; set; }
			public StatusInterfaceData.EProcess	eProcess { get; set; }
			public int			Instance { get; set; }

			internal enum EAction : int
			{
				eProcessTerminate = 1,
			}
			
			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)EIE.IE_PROCESS_GENERAL_V1);
				// Body is action 1 + site 4 + hostname 40 + process 4 + instance 4 = 53.
				encoder.Encode((ushort)53);
				encoder.Encode((byte)eAction);
				encoder.Encode((int)Site);
				encoder.Encode(Hostname, 40);
				encoder.Encode((uint)eProcess);
				encoder.Encode(Instance);
			}

			public bool Decode(StatusMessageBaseDecoder decoder)
			{
				try
				{
					// The length must equal 53 exactly; otherwise the method returns false and
					// leaves Present unset.
					if (decoder.DecodeUShort() != 53)
						throw new Exception("Invalid IE length, expected 53");

					eAction = (EAction)decoder.DecodeByte();
					Site = (ESite)decoder.DecodeInt();
					Hostname = decoder.DecodeString(40);
					eProcess = (StatusInterfaceData.EProcess)decoder.DecodeUInt();
					Instance = decoder.DecodeInt();

					Present = true;
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		//
		// ProcessTerminate
		//
		internal class CProcessTerminateV1
		{
			public bool		Present { get; set; }
			public int		Timeout { get; set; }

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)EIE.IE_PROCESS_TERMINATE_V1);
				encoder.Encode((ushort)4);
				encoder.Encode(Timeout);
			}

			public bool Decode(StatusMessageBaseDecoder decoder)
			{
				try
				{
					// The length must be exactly 4, the size of Timeout.
					if (decoder.DecodeUShort() != 4)
						throw new Exception("Invalid IE length, expected 53");
					
					Timeout = decoder.DecodeInt();

					Present = true;
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		//
		// CApplicationName
		//
		internal class CApplicationName
		{
			public bool		Present { get; set; }
			public string	ApplicationName { get; set; }

			public void Encode(StatusMessageBaseEncoder encoder)
			{
				if (!Present)
					return;

				encoder.Encode((byte)EIE.IE_APPLICATION_NAME_V1);
				// The body is a fixed 80-byte slot; shorter names are zero-padded, longer ones
				// truncated.
				encoder.Encode((ushort)80);
				encoder.Encode(ApplicationName, 80);
			}

			public bool Decode(StatusMessageBaseDecoder decoder)
			{
				try
				{
					if (decoder.DecodeUShort() != 80)
						throw new Exception("Invalid IE length, expected 80");
					
					ApplicationName = decoder.DecodeString(80);

					Present = true;
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

#endregion

#region Attributes
		/// <summary>
		/// One slot per supported section; Decode fills them in place and Encode writes those whose
		/// Present flag is set.
		/// </summary>
		public CMessageType				MessageType { get; set; }
		public CLogonMessageV3			LogonMessage { get; set; }
		public CStatusMessageV5			StatusMes { get; set; }
		public CProcessGeneralV1		ProcessGeneral { get; set; }
		public CProcessTerminateV1		ProcessTerminate { get; set; }
		public CApplicationName			ApplicationName { get; set; }
		public CMaintenanceMessage		MaintenanceMessage { get; set; }
		public CCorrelateMessage		CorrelateMessage { get; set; }
		public CSRActionGeneralV1		SrActionGeneral { get; set; }

		/// <summary>
		/// Both are created fresh by each Encode or Decode call and set to null by Clear.
		/// </summary>
		private StatusMessageBaseEncoder _encoder;
		private StatusMessageBaseDecoder _decoder;
#endregion

#region External Interface

		/// <summary>
		/// Starts from the same empty state that Clear produces, with every section not present.
		/// </summary>
		public StatusMessageCoder()
		{
			Clear();
		}

		/// <summary>
		/// New section objects start with Present false, so nothing from a previous message is
		/// encoded or reported as decoded.
		/// </summary>
		public void Clear()
		{
			MessageType			= new CMessageType();
			LogonMessage		= new CLogonMessageV3();
			StatusMes			= new CStatusMessageV5();
			ProcessGeneral		= new CProcessGeneralV1();
			ProcessTerminate	= new CProcessTerminateV1();
			ApplicationName		= new CApplicationName();
			MaintenanceMessage  = new CMaintenanceMessage();
			CorrelateMessage	= new CCorrelateMessage();
			SrActionGeneral		= new CSRActionGeneralV1();

			_encoder = null;
			_decoder = null;
		}

		/// <summary>
		/// Reads the type byte, then IEs until the decoder reports Eof; it returns true even if an
		/// individual IE failed, and that IE then simply keeps Present false.
		/// </summary>
		public bool Decode(byte[] buf, int offset, int iLen)
		{
			_decoder = new StatusMessageBaseDecoder(buf, offset, iLen);

			try
			{
				MessageType.Decode(_decoder);

				if (!MessageType.Present)
					return false;

				// A one-byte buffer carries only the message type, so there is nothing more to
				// read.
				if (iLen == 1)
					return true;

				do
				{
					// Each IE Decode reads from the length onward, because the ID is consumed
					// here.
					EIE eID = (EIE)_decoder.DecodeByte();

					switch (eID)
					{
						case EIE.IE_LOGON_V3:
							LogonMessage.Decode(_decoder);
							break;

						case EIE.IE_STATUS_V5:
							StatusMes.Decode(_decoder);
						break;

						case EIE.IE_PROCESS_GENERAL_V1:
							ProcessGeneral.Decode(_decoder);
							break;

						case EIE.IE_PROCESS_TERMINATE_V1:
							ProcessTerminate.Decode(_decoder);
							break;

						case EIE.IE_APPLICATION_NAME_V1 :
							ApplicationName.Decode(_decoder);
							break;

						default:
						{
							// IDs with no decoder here are stepped over using their length, so
							// later IEs can still be read.
							ushort usSize = _decoder.DecodeUShort();
							_decoder.Skip(usSize);
							break;
						}
					}
				}
				while (!_decoder.Eof);

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Builds a new byte list on every call; sections are written in the order listed here,
		/// whatever order they were set in.
		/// </summary>
		public void Encode()
		{
			_encoder = new StatusMessageBaseEncoder();

			if (MessageType.Present)
				MessageType.Encode(_encoder);
			if (LogonMessage.Present)
				LogonMessage.Encode(_encoder);
			if (StatusMes.Present)
				StatusMes.Encode(_encoder);
			if (ProcessGeneral.Present)
				ProcessGeneral.Encode(_encoder);
			if (ProcessTerminate.Present)
				ProcessTerminate.Encode(_encoder);
			if (ApplicationName.Present)
				ApplicationName.Encode(_encoder);
			if (MaintenanceMessage.Present)
				MaintenanceMessage.Encode(_encoder);
			if (CorrelateMessage.Present)
				CorrelateMessage.Encode(_encoder);
			if (SrActionGeneral.Present)
				SrActionGeneral.Encode(_encoder);
		}

		/// <summary>
		/// Valid only after Encode, because Clear and the constructor leave the encoder null and
		/// reading this would throw NullReferenceException.
		/// </summary>
		public byte[] EncodedBuffer
		{
			get { return _encoder.EncodedBuffer; }
		}

		public int EncodedBufferSize
		{
			get { return _encoder.EncodedBufferSize; }
		}

#endregion External Interface		
	}

	
#region Status Message Encoder/Decoder
	/// <summary>
	/// Appends values to a growing byte list in big-endian order; Pos is the current length and is
	/// used to backpatch lengths.
	/// </summary>
	class StatusMessageBaseEncoder
	{
		private List<byte> _encodeBuf;

		public StatusMessageBaseEncoder()
		{
			_encodeBuf = new List<Byte>();
		}

		public byte[] EncodedBuffer
		{
			// ToArray returns a new array each time, so later encoding does not change a buffer
			// already taken.
			get { return _encodeBuf.ToArray(); }
		}

		public int EncodedBufferSize
		{
			get { return _encodeBuf.Count; }
		}

		public void Clear()
		{
			_encodeBuf.Clear();
		}

		/// <summary>
		/// The next write offset equals the byte count, since writes only ever append.
		/// </summary>
		public int Pos
		{
			get { return _encodeBuf.Count; }
		}

		public void Encode(bool Value)
		{
			// Booleans take one byte, 1 for true and 0 for false.
			_encodeBuf.Add(Value == true ? (byte)1 : (byte)0);
		}

		public void Encode(char Value)
		{
			// Only the low byte of the char is kept, so characters above 0xFF lose their high
			// byte.
			_encodeBuf.Add((byte)Value);
		}

		public void Encode(Byte Value)
		{
			_encodeBuf.Add(Value);
		}

		public void Encode(short Value)
		{
			Encode((ushort) Value);
		}

		public void Encode(UInt16 Value)
		{
			// Most significant byte first: 0x1234 is written as 0x12, 0x34.
			_encodeBuf.Add((byte)((Value >> 8) & 0xFF));
			_encodeBuf.Add((byte)(Value & 0xFF));
		}

		public void EncodeAtPos(UInt16 Value, int iPos)
		{
			// Overwrites two bytes already written rather than appending; if the bounds check
			// fails, nothing is written.
			if ((iPos+2) < _encodeBuf.Count)
			{
				_encodeBuf[iPos + 0] = (byte)((Value >> 8) & 0xFF);
				_encodeBuf[iPos + 1] = (byte)(Value & 0xFF);
			}
		}

		public void Encode(int Value)
		{
			Encode((uint) Value);
		}

		public void Encode(UInt32 Value)
		{
			// Four bytes, most significant first: 0x01020304 gives 01 02 03 04.
			_encodeBuf.Add((byte)((Value >> 24) & 0xFF));
			_encodeBuf.Add((byte)((Value >> 16) & 0xFF));
			_encodeBuf.Add((byte)((Value >> 8) & 0xFF));
			_encodeBuf.Add((byte)(Value & 0xFF));
		}

		public void EncodeAtPos(UInt32 Value, int iPos)
		{
			if ((iPos+4) < _encodeBuf.Count)
			{
				_encodeBuf[iPos + 0] = (byte)((Value >> 24) & 0xFF);
				_encodeBuf[iPos + 1] = (byte)((Value >> 16) & 0xFF);
				_encodeBuf[iPos + 2] = (byte)((Value >> 8) & 0xFF);
				_encodeBuf[iPos + 3] = (byte)(Value & 0xFF);
			}
		}

		public void Encode(long Value)
		{
			Encode((ulong) Value);
		}

		public void Encode(UInt64 Value)
		{ 
			// Eight bytes, most significant first, as used for SendTime.
			_encodeBuf.Add((byte)((Value >> 56) & 0xFF));
			_encodeBuf.Add((byte)((Value >> 48) & 0xFF));
			_encodeBuf.Add((byte)((Value >> 40) & 0xFF));
			_encodeBuf.Add((byte)((Value >> 32) & 0xFF));
			_encodeBuf.Add((byte)((Value >> 24) & 0xFF));
			_encodeBuf.Add((byte)((Value >> 16) & 0xFF));
			_encodeBuf.Add((byte)((Value >> 8) & 0xFF));
			_encodeBuf.Add((byte)(Value & 0xFF));
		}

		public void Encode(string Value, int iFixedLength)
		{
			// Writes at most iFixedLength characters via Truncate, then pads with zeros by
			// Value.Length, so "abc" in a 40-byte slot gives 3 bytes and 37 zeros.
			string sSub = Value.Truncate(iFixedLength);

			foreach (char c in sSub)
				_encodeBuf.Add((byte)c);

			for (int i = 0; i < (iFixedLength - Value.Length); ++i)
				_encodeBuf.Add(0);
		}

		public void Encode(string Value)
		{
			// Variable-length form: a four-byte character count, then one byte per character with
			// no terminator.
			Encode((uint) Value.Length);

			foreach (char c in Value)
				_encodeBuf.Add((byte)c);
		}
	}
#endregion Status Message Encoder/Decoder
}
