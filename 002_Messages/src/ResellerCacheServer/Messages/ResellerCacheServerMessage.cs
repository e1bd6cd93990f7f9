/*
 * Declares the reseller cache server's message as a class whose public fields are information
 * elements, each a nested CIE subclass grouping typed fields. A MessageType IE selects one of four
 * operations, and the Result IE holds a success flag, text and an EError code. The list IEs use
 * CIEArray, so one message can hold many reseller or non-local reseller records. Instance exposes
 * one shared object, and EErrorToString gives fixed text for each error code.
 */
using Cynotor.Ng.Messaging;

namespace ResellerCacheServer.Messages
{
	public class ResellerCacheServerMessage : CMessage
	{
		/// <summary>
		/// Built once on first use of the class; Instance returns this same object every time, so
		/// its public fields are shared by all callers.
		/// </summary>
		private static readonly ResellerCacheServerMessage _Instance = new ResellerCacheServerMessage();
		public static ResellerCacheServerMessage Instance
		{
			get { return _Instance; }
		}

		#region Prefabricated Error strings
		/// <summary>
		/// eNoError maps to an empty string; a value outside the three members, such as (EError)5,
		/// reaches the default case and yields "Not Set".
		/// </summary>
		public static string EErrorToString(EError eResult)
		{
			switch (eResult)
			{
				case EError.eNoError: return "";
				case EError.eSystemError: return "System Error";
				case EError.eMissingMandatoryIE: return "Missing mandatory IE";
				default: return "Not Set";
			}

		}
		#endregion

		public MessageType ieMessageType;
		public Result ieResult;
		public CustomerInfo ieCustomerInfo;
		public AdditionalCustomerInfo ieAdditionalCustomerInfo;
		public ResellerDetails ieResellerDetails;
		public CIEArray<ResellerInfo> ieResellerList;
		public CIEArray<NonLocalReseller> ieNonLocalResellerList;
		public SetResellerType ieSetResellerType;
		public SetResellerNote ieSetResellerNote;
		public SetResellerDescription ieSetResellerDescription;
		public SetResellerCountry ieSetResellerCountry;

		public class MessageType : CIE
		{
			public enum EMessageType
			{
				/// <summary>
				/// Values are implicit from 0, so eGetResellerInfo is 0 and eSetResellerType is 3;
				/// inserting a member shifts every later value.
				/// </summary>
				eGetResellerInfo,
				eGetResellerList,
				eSetResellerDetails,
				eSetResellerType
			}

			public CEnumField<EMessageType> eMessageType;
		}

		public class Result : CIE
		{
			public CBoolField Success;
			public CStringField Description;
			public CEnumField<EError> Error;
		}

		public class CustomerInfo : CIE
		{
			public CIntField ProductNr;
			public CIntField CustomerNr;
			public CStringField UserName;
		}

		public class AdditionalCustomerInfo : CIE
		{
			public CIntField CountryCode;
		}

		public class ResellerDetails : CIE
		{
			public CIntField ResellerType;
			public CStringField UserName;
			public CIntField CountryCode;
			public CStringField City;
			public CDateTimeField ActiveSince;
			public CStringField Note;
			public CStringField Description;
			public CInt64Field TransferLimit;
			public CInt64Field TransferMinAmount;
			public CIntField Rating;
			public CIntField ResellerCountry;
		}

		public class ResellerInfo : CIE
		{
			public CStringField UserName;
			public CIntField ProductNr;
			public CIntField CustomerNr;
			public CStringField City;
			public CStringField Description;
			public CStringField Note;
			public CIntField Rating;
		}

		public class NonLocalReseller : CIE
		{
			public CIntField CountryCode;
			public CIntField Count;
		}

		public class SetResellerType : CIE
		{
			public CIntField ResellerType;
		}

		public class SetResellerNote : CIE
		{
			public CStringField Note;
		}

		public class SetResellerDescription : CIE
		{
			public CStringField Description;
		}

		public class SetResellerCountry : CIE
		{
			public CIntField Country;
		}

		public enum EError
		{
			/// <summary>
			/// eNoError is 0, so a default EError means no error.
			/// </summary>
			eNoError,
			eSystemError,
			eMissingMandatoryIE
		}
	}
}
