/*
 * Defines one request or response message as a set of optional information elements, each a nested
 * CIE subclass held in a public field, with the repeated block lists held in CIEArray. InitRequest
 * or InitResponse marks the message-type element as present and sets the message's direction. The
 * SetSuccess, SetFailed and SetNoData helpers fill the Result element, and ResultOk and
 * ResultDescription read it back. Callers set the request kind, request number, start ticks,
 * customer, totals, purchase and fact data directly through the fields.
 */
using Cynotor.Ng.Messaging;
namespace GMS
{
	public class CGMSMessage : CMessage
	{
		public CGMSMessage.CMessageType MessageType;
		public CGMSMessage.CRequestType RequestType;
		public CGMSMessage.CRequestNr RequestNr;
		public CGMSMessage.CStartTicks StartTicks;
		public CGMSMessage.CResult Result;
		public CGMSMessage.CSelderoCustomer SelderoCustomer;
		public CGMSMessage.CSummaryV2 SummaryV2;
		public CIEArray<CGMSMessage.CBlockV2> BlocksV2;
		public CGMSMessage.CSummary Summary;
		public CIEArray<CGMSMessage.CBlock> Blocks;
		public CGMSMessage.CPurchase Purchase;
		public CGMSMessage.CFactDDI FactDDI;
		public CGMSMessage.CFactInfo FactInfo;
		public CGMSMessage.CFact Fact;
		/// <summary>
		/// Touches only the MessageType element, so every other element keeps whatever state it
		/// already had.
		/// </summary>
		public void InitRequest()
		{
			this.MessageType.Present = true;
			this.MessageType.eType = CGMSMessage.CMessageType.EMessageType.GMSRequest;
		}
		public void InitResponse()
		{
			this.MessageType.Present = true;
			this.MessageType.eType = CGMSMessage.CMessageType.EMessageType.GMSResponse;
		}
		/// <summary>
		/// Resets sInfo to an empty string, so a reused message carries no earlier text.
		/// </summary>
		public void SetSuccess()
		{
			this.Result.Present = true;
			this.Result.eResult = CGMSMessage.CResult.EResult.resSuccess;
			this.Result.sInfo = "";
		}
		public void SetSuccess(CStringField sInfo)
		{
			this.Result.Present = true;
			this.Result.eResult = CGMSMessage.CResult.EResult.resSuccess;
			this.Result.sInfo = sInfo;
		}
		/// <summary>
		/// Unlike the other overloads, this appends the default string form of each argument to
		/// whatever sInfo already holds, with no separator. For example, SetSuccess() followed by
		/// SetSuccess("rows ", 3) leaves "rows 3".
		/// </summary>
		public void SetSuccess(params object[] szInfo)
		{
			this.Result.Present = true;
			this.Result.eResult = CGMSMessage.CResult.EResult.resSuccess;
			object[] array = szInfo;
			for (int i = 0; i < array.Length; i++)
			{
				object oInfo = array[i];
				// string.Format with "{0}" turns a null argument into an empty string, so null
				// entries add nothing.
				this.Result.sInfo += string.Format("{0}", oInfo);
			}
		}
		public void SetFailed()
		{
			this.Result.Present = true;
			this.Result.eResult = CGMSMessage.CResult.EResult.resFailed;
			this.Result.sInfo = "";
		}
		public void SetFailed(CStringField sInfo)
		{
			this.Result.Present = true;
			this.Result.eResult = CGMSMessage.CResult.EResult.resFailed;
			this.Result.sInfo = sInfo;
		}
		/// <summary>
		/// Appends in the same way as the params SetSuccess overload, so text from an earlier call
		/// stays unless sInfo was reset first.
		/// </summary>
		public void SetFailed(params object[] szInfo)
		{
			this.Result.Present = true;
			this.Result.eResult = CGMSMessage.CResult.EResult.resFailed;
			object[] array = szInfo;
			for (int i = 0; i < array.Length; i++)
			{
				object oInfo = array[i];
				this.Result.sInfo += string.Format("{0}", oInfo);
			}
		}
		/// <summary>
		/// resNoData is a separate outcome from success, so ResultOk returns false after this call.
		/// </summary>
		public void SetNoData()
		{
			this.Result.Present = true;
			this.Result.eResult = CGMSMessage.CResult.EResult.resNoData;
			this.Result.sInfo = "";
		}
		/// <summary>
		/// Returns true only for an explicit success; a missing Result, resFailed, resNoData or
		/// resUnknown all give false.
		/// </summary>
		public bool ResultOk()
		{
			return this.Result.Present && this.Result.eResult == CGMSMessage.CResult.EResult.resSuccess;
		}
		/// <summary>
		/// Returns an empty string when no Result element is present, without reading sInfo.
		/// </summary>
		public CStringField ResultDescription()
		{
			if (this.Result.Present)
			{
				return this.Result.sInfo;
			}
			return "";
		}
		/// <summary>
		/// Holds the message's direction, which InitRequest or InitResponse sets.
		/// </summary>
		public class CMessageType : CIE
		{
			public enum EMessageType
			{
				GMSRequest,
				GMSResponse
			}
			public CEnumField<CGMSMessage.CMessageType.EMessageType> eType;
		}
		public class CRequestType : CIE
		{
			/// <summary>
			/// The explicit values fix each request code regardless of member order. They are not
			/// contiguous, and eGetUserTotals has the lowest value although it is listed last.
			/// </summary>
			public enum ERequestType
			{
				eAddFact = 1026,
				eSetPurchase = 1028,
				eGetBlockTotals = 1030,
				eGetUserTotals = 1020
			}
			public CEnumField<CGMSMessage.CRequestType.ERequestType> eType;
		}
		public class CRequestNr : CIE
		{
			public CIntField iRequestNr;
		}
		public class CStartTicks : CIE
		{
			public CInt64Field iStartTicks;
		}
		public class CResult : CIE
		{
			/// <summary>
			/// resUnknown is the zero value of the enum, so a zero result is neither success nor
			/// failure.
			/// </summary>
			public enum EResult
			{
				resUnknown,
				resSuccess,
				resFailed,
				resNoData
			}
			public CEnumField<CGMSMessage.CResult.EResult> eResult;
			public CStringField sInfo;
		}
		public class CSelderoCustomer : CIE
		{
			public CIntField iProductNr;
			public CIntField iCustomerNr;
		}
		/// <summary>
		/// Totals for the V2 summary hold only risk-OK, storno and fraud counts, while CTotals also
		/// carries OK and failed counts.
		/// </summary>
		public class CTotalsV2 : CIE
		{
			public CUIntField uiRiskOK;
			public CUIntField uiStorno;
			public CUIntField uiFraud;
		}
		public class CSummaryV2 : CIE
		{
			public CGMSMessage.CTotalsV2 Totals;
			public CUIntField uiNrOfBlocks;
		}
		/// <summary>
		/// Per-block counts for the V2 layout, which add a country code to CBlock's type and ID but
		/// drop its OK and failed counts.
		/// </summary>
		public class CBlockV2 : CIE
		{
			public CIntField iType;
			public CUIntField uiID;
			public CUIntField uiRiskOK;
			public CUIntField uiStorno;
			public CUIntField uiFraud;
			public CIntField iCountryCode;
		}
		public class CTotals : CIE
		{
			public CUIntField uiOK;
			public CUIntField uiRiskOK;
			public CUIntField uiFailed;
			public CUIntField uiStorno;
			public CUIntField uiFraud;
		}
		/// <summary>
		/// The older summary, paired with the Blocks array the way SummaryV2 is paired with
		/// BlocksV2. uiNrOfBlocks is a separate count, and nothing here checks it against the array
		/// length.
		/// </summary>
		public class CSummary : CIE
		{
			public CUIntField uiNrOfBlocks;
			public CGMSMessage.CTotals Totals;
		}
		public class CBlock : CIE
		{
			public CIntField iType;
			public CUIntField uiID;
			public CUIntField uiOK;
			public CUIntField uiRiskOK;
			public CUIntField uiFailed;
			public CUIntField uiStorno;
			public CUIntField uiFraud;
		}
		/// <summary>
		/// Describes a status change of an order. eOldStatus and eNewStatus share EPurchaseStatus,
		/// whose zero value is eNone.
		/// </summary>
		public class CPurchase : CIE
		{
			public enum EPurchaseStatus
			{
				eNone,
				eOk,
				eFailed,
				eStorno,
				eFraud,
				eRefund
			}
			public CStringField sOrderCode;
			public CDateField dtLastUsed;
			public CEnumField<CGMSMessage.CPurchase.EPurchaseStatus> eNewStatus;
			public CEnumField<CGMSMessage.CPurchase.EPurchaseStatus> eOldStatus;
		}
		public class CFactDDI : CIE
		{
			public CStringField sDDI;
			public CDateField dtLastUsed;
		}
		public class CFactInfo : CIE
		{
			/// <summary>
			/// Gives the kind of value held in sInfo. CFact wraps this with a last-used date, while
			/// CFactDDI carries its DDI string directly.
			/// </summary>
			public enum EFactType
			{
				eIP,
				eCLI,
				eEmail,
				eMobile,
				eCC,
				eDDI,
				eCCBIN
			}
			public CEnumField<CGMSMessage.CFactInfo.EFactType> eType;
			public CStringField sInfo;
		}
		public class CFact : CIE
		{
			public CGMSMessage.CFactInfo cFactInfo;
			public CDateField dtLastUsed;
		}
	}
}
