/*
 * Declares message shapes built on the Cynotor.Ng.Messaging base types: a rule-processor message,
 * a service-proxy envelope, an IBAN calculation request and response, and an SMS routing message.
 * Each message derives from CMessage and holds named information elements. These elements are
 * nested CIE subclasses whose members are typed field objects or CIEArray lists of further
 * elements. Only RuleProcessorNgMessage and SmsRoutingMessage add behaviour. The AddAttribute
 * overloads pick a typed attribute array from the argument's static type, build one element marked
 * Present and append it. prefixMncMcc renders the MCC/MNC element as text.
 */
using System;
using System.Collections.Generic;

using Cynotor.Ng.Messaging;

namespace Messages
{
	/// <summary>
	/// Holds the data of one rule exchange: a message kind, user and client identification, typed
	/// attribute lists keyed by a 64-bit id, rule-set selection, the rule outcome with the rules
	/// hit, and attributes reported as missing. Callers fill the attribute arrays through the
	/// AddAttribute overloads at the end of the class or by adding elements directly.
	/// </summary>
	public class RuleProcessorNgMessage : Cynotor.Ng.Messaging.CMessage
	{
		/// <summary>
		/// The EMessageType enum is declared inside the element class, so outside code names it
		/// RuleProcessorNgMessage.CMessageType.EMessageType.
		/// </summary>
		public RuleProcessorNgMessage.CMessageType MessageType;
		public class CMessageType : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CEnumField<EMessageType> eType;
			/// <summary>
			/// Each member's number is written out, so reordering or inserting members does not
			/// change the value of an existing member.
			/// </summary>
			public enum EMessageType { RuleServerRequest=0, RuleServerResponse=1, RuleServerLogOnlyRequest=2, RetrievalConfigurationTest=3 }
		}
		public RuleProcessorNgMessage.CUserDetailsLcUsername UserDetailsLcUserName;
		public class CUserDetailsLcUsername : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CStringField lcUsername;
		}
		public RuleProcessorNgMessage.CUserDetailsSelderoDetails UserDetailsSelderoDetails;
		public class CUserDetailsSelderoDetails : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CIntField selderoProductNr;
			public Cynotor.Ng.Messaging.CIntField selderoCustomerNr;
		}
		/// <summary>
		/// Every scalar attribute element follows one pattern: an iAttribId key, one value field,
		/// and an ieAttributeName element holding a string name. AddAttribute fills only the key
		/// and value and marks the element Present, leaving the name element as construction left
		/// it.
		/// </summary>
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeDouble> AttributesDouble;
		public class CAttributeDouble : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			/// <summary>
			/// dValue is a CDecimalField although the double overload of AddAttribute feeds it, so
			/// that overload depends on an implicit conversion from double into this field type.
			/// </summary>
			public Cynotor.Ng.Messaging.CDecimalField dValue;
			/// <summary>
			/// Every attribute class declares its own nested CAttributeName. The name types are
			/// therefore distinct in C# even though each holds one sAttributeName, and one cannot
			/// be assigned to another class's ieAttributeName.
			/// </summary>
			public RuleProcessorNgMessage.CAttributeDouble.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeString> AttributesString;
		public class CAttributeString : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CStringField sValue;
			public RuleProcessorNgMessage.CAttributeString.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeBool> AttributesBool;
		public class CAttributeBool : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CBoolField bValue;
			public RuleProcessorNgMessage.CAttributeBool.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		/// <summary>
		/// AttributesInt receives scalar 64-bit integers. A scalar int, short, uint or ushort
		/// passed to AddAttribute also lands here, because C# ranks the implicit conversion to long
		/// above the one to double.
		/// </summary>
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeInt64> AttributesInt;
		public class CAttributeInt64 : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CInt64Field i64Value;
			public RuleProcessorNgMessage.CAttributeInt64.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeDateTime> AttributesDateTime;
		public class CAttributeDateTime : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CDateTimeField dtValue;
			public RuleProcessorNgMessage.CAttributeDateTime.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		/// <summary>
		/// List attribute elements replace the single value with a CFieldArray of value fields. An
		/// empty input sequence still yields an element, with an empty list.
		/// </summary>
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeListInt64> AttributesListInt64;
		public class CAttributeListInt64 : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			/// <summary>
			/// Receives the items of all five integer sequence overloads, each widened to long
			/// before it is added.
			/// </summary>
			public Cynotor.Ng.Messaging.CFieldArray<Cynotor.Ng.Messaging.CInt64Field> listInt64Value;
			public RuleProcessorNgMessage.CAttributeListInt64.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeListString> AttributesListString;
		public class CAttributeListString : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CFieldArray<Cynotor.Ng.Messaging.CStringField> listStringValue;
			public RuleProcessorNgMessage.CAttributeListString.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeListDouble> AttributesListDouble;
		public class CAttributeListDouble : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			/// <summary>
			/// Also receives the items of IEnumerable&lt;decimal&gt;, so double and decimal
			/// sequences end up in the same array and cannot be told apart by element type.
			/// </summary>
			public Cynotor.Ng.Messaging.CFieldArray<Cynotor.Ng.Messaging.CDecimalField> listDoubleValue;
			public RuleProcessorNgMessage.CAttributeListDouble.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeListDateTime> AttributesListDateTime;
		public class CAttributeListDateTime : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CFieldArray<Cynotor.Ng.Messaging.CDateTimeField> listDateTimeValue;
			public RuleProcessorNgMessage.CAttributeListDateTime.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		/// <summary>
		/// Summary counters are unsigned ints. The V2 variant below keeps uiNrOfBlocks, uiRiskOK,
		/// uiStorno and uiFraud but has no uiOK or uiFailed.
		/// </summary>
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CGMSSummary> AttributesGMSSummary;
		public class CGMSSummary : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CUIntField uiNrOfBlocks;
			public Cynotor.Ng.Messaging.CUIntField uiOK;
			public Cynotor.Ng.Messaging.CUIntField uiRiskOK;
			public Cynotor.Ng.Messaging.CUIntField uiFailed;
			public Cynotor.Ng.Messaging.CUIntField uiStorno;
			public Cynotor.Ng.Messaging.CUIntField uiFraud;
			public RuleProcessorNgMessage.CGMSSummary.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CGMSSummaryV2> AttributesGMSSummaryV2;
		public class CGMSSummaryV2 : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CUIntField uiNrOfBlocks;
			public Cynotor.Ng.Messaging.CUIntField uiRiskOK;
			public Cynotor.Ng.Messaging.CUIntField uiStorno;
			public Cynotor.Ng.Messaging.CUIntField uiFraud;
			public RuleProcessorNgMessage.CGMSSummaryV2.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		/// <summary>
		/// CGMSBlock is not a message member itself. It appears only as the element type of
		/// listGMSBlockValue inside CAttributeListGMSBlock.
		/// </summary>
		public class CGMSBlock : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CIntField iType;
			public Cynotor.Ng.Messaging.CUIntField uiID;
			public Cynotor.Ng.Messaging.CUIntField uiOK;
			public Cynotor.Ng.Messaging.CUIntField uiRiskOK;
			public Cynotor.Ng.Messaging.CUIntField uiFailed;
			public Cynotor.Ng.Messaging.CUIntField uiStorno;
			public Cynotor.Ng.Messaging.CUIntField uiFraud;
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeListGMSBlock> AttributesGMSBlock;
		public class CAttributeListGMSBlock : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			/// <summary>
			/// Unlike the other list attributes, the values here are whole elements in a CIEArray
			/// rather than single fields in a CFieldArray, since each block carries several
			/// counters.
			/// </summary>
			public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CGMSBlock> listGMSBlockValue;
			public RuleProcessorNgMessage.CAttributeListGMSBlock.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		/// <summary>
		/// Compared with CGMSBlock, this drops uiOK and uiFailed and adds iCountrycode. Like
		/// CGMSBlock, it is used only as the element type of a list attribute, here
		/// listGMSBlockV2Value.
		/// </summary>
		public class CGMSBlockV2 : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CIntField iType;
			public Cynotor.Ng.Messaging.CUIntField uiID;
			public Cynotor.Ng.Messaging.CUIntField uiRiskOK;
			public Cynotor.Ng.Messaging.CUIntField uiStorno;
			public Cynotor.Ng.Messaging.CUIntField uiFraud;
			public Cynotor.Ng.Messaging.CIntField iCountrycode;
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CAttributeListGMSBlockV2> AttributesGMSBlockV2;
		public class CAttributeListGMSBlockV2 : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CGMSBlockV2> listGMSBlockV2Value;
			public RuleProcessorNgMessage.CAttributeListGMSBlockV2.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		/// <summary>
		/// CRuleData and CRuleResult each carry an i64ClientReference of the same type, so the same
		/// number can be set on a request and on its result.
		/// </summary>
		public RuleProcessorNgMessage.CRuleData RuleData;
		public class CRuleData : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CStringField sRuleSetName;
			public Cynotor.Ng.Messaging.CStringField sTraceKey;
			public Cynotor.Ng.Messaging.CInt64Field i64ClientReference;
			public Cynotor.Ng.Messaging.CBoolField bEnforceVersion;
			public Cynotor.Ng.Messaging.CIntField iEnforcedVersion;
		}
		public RuleProcessorNgMessage.CRuleResult RuleResult;
		public class CRuleResult : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CEnumField<ERuleResult> eRuleResult;
			public Cynotor.Ng.Messaging.CInt64Field i64ClientReference;
			public Cynotor.Ng.Messaging.CStringField sException;
			/// <summary>
			/// Numbers are pinned here as well, so Allow stays 0 and ExceptionHit stays 3 whatever
			/// order the members are listed in.
			/// </summary>
			public enum ERuleResult { Allow=0, Disallow=1, Inconclusive=2, ExceptionHit=3 }
		}
		public RuleProcessorNgMessage.CClientInfoId ClientInfoId;
		public class CClientInfoId : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field i64ClientInfoId;
		}
		public RuleProcessorNgMessage.CClientInfoString ClientInfoString;
		public class CClientInfoString : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CStringField sClientInfoString;
		}
		public RuleProcessorNgMessage.COriginatingApplication OriginatingApplication;
		public class COriginatingApplication : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CStringField sApplication;
			public Cynotor.Ng.Messaging.CStringField sInstance;
			public Cynotor.Ng.Messaging.CStringField sComputerName;
		}
		/// <summary>
		/// Has no fields of its own, so setting it carries nothing beyond what the CIE base holds,
		/// such as the Present flag the AddAttribute overloads also set.
		/// </summary>
		public RuleProcessorNgMessage.CReturnAttributesInResponse ReturnAttributesInResponse;
		public class CReturnAttributesInResponse : Cynotor.Ng.Messaging.CIE
		{
		}
		/// <summary>
		/// CLastRuleHit and CLastRulesHit have the same four fields with identical names and types,
		/// so a single hit can be copied field by field between this element and entry 0 of the
		/// array.
		/// </summary>
		[System.Obsolete("Please use the LastRulesHit array. Index 0 will contain the info present in this IE.")]
		public RuleProcessorNgMessage.CLastRuleHit LastRuleHit;
		public class CLastRuleHit : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CIntField iRuleId;
			public Cynotor.Ng.Messaging.CStringField sLastRuleName;
			public Cynotor.Ng.Messaging.CIntField iRulePriority;
			public Cynotor.Ng.Messaging.CStringField sRuleSet;
		}
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.CLastRulesHit> LastRulesHit;
		public class CLastRulesHit : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CIntField iRuleId;
			public Cynotor.Ng.Messaging.CStringField sLastRuleName;
			public Cynotor.Ng.Messaging.CIntField iRulePriority;
			public Cynotor.Ng.Messaging.CStringField sRuleSet;
		}
		/// <summary>
		/// Each entry names an attribute by iAttribId and an optional name element, and gives
		/// sReason as free text.
		/// </summary>
		public Cynotor.Ng.Messaging.CIEArray <RuleProcessorNgMessage.MissingAttribute> MissingAttributes;
		public class MissingAttribute : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field iAttribId;
			public Cynotor.Ng.Messaging.CStringField sReason;
			public RuleProcessorNgMessage.MissingAttribute.CAttributeName ieAttributeName;
			public class CAttributeName : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CStringField sAttributeName;
			}
		}
		/// <summary>
		/// The two numbers are strings, so leading zeros or a plus sign survive as written. The
		/// node, call and dpc values are plain ints.
		/// </summary>
		public RuleProcessorNgMessage.CVoipNodeProxyDetails VoipNodeProxyDetails;
		public class CVoipNodeProxyDetails : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CStringField aNr;
			public Cynotor.Ng.Messaging.CStringField bNr;
			public Cynotor.Ng.Messaging.CIntField legacyInboundNodeNr;
			public Cynotor.Ng.Messaging.CIntField legacyInboundCallNr;
			public Cynotor.Ng.Messaging.CIntField dpc;
		}
		/// <summary>
		/// Like CReturnAttributesInResponse, this element has no fields of its own.
		/// </summary>
		public RuleProcessorNgMessage.CDoNotStoreStats DoNotStoreStats;
		public class CDoNotStoreStats : Cynotor.Ng.Messaging.CIE
		{
		}
		/// <summary>
		/// Carries one 64-bit value. Its EMessageType counterpart is RetrievalConfigurationTest.
		/// </summary>
		public RuleProcessorNgMessage.CRetrievalConfigurationTestInfo RetrievalConfigurationInfo;
		public class CRetrievalConfigurationTestInfo : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CInt64Field i64AttributeToRetrieve;
		}
		/// <summary>
		/// Returns one shared RuleProcessorNgMessage created when the type is initialised. Every
		/// caller in the assembly gets the same object, so attributes added through it accumulate
		/// across callers instead of starting empty.
		/// </summary>
		internal static RuleProcessorNgMessage Instance
  		{
		    get { return _instance; }
		}
		private static RuleProcessorNgMessage _instance = new RuleProcessorNgMessage();
		/// <summary>
		/// Each scalar overload appends a new element even when the id is already present: two
		/// calls with id 7 give two entries, and nothing here replaces or removes one.
		/// </summary>
		public void AddAttribute(long AttributeID, long Value)
		{
    		// The value assignments rely on the field types' implicit conversions from long, which
    		// also supply iAttribId.
    		AttributesInt.Add(new RuleProcessorNgMessage.CAttributeInt64 { Present = true, iAttribId = AttributeID, i64Value = Value });
		}
		public void AddAttribute(long AttributeID, string Value)
		{
    		AttributesString.Add(new RuleProcessorNgMessage.CAttributeString { Present = true, iAttribId = AttributeID, sValue = Value });
		}
		public void AddAttribute(long AttributeID, double Value)
		{
    		// The double is converted into the CDecimalField dValue by that type's implicit
    		// conversion from double.
    		AttributesDouble.Add(new RuleProcessorNgMessage.CAttributeDouble { Present = true, iAttribId = AttributeID, dValue = Value });
		}
		public void AddAttribute(long AttributeID, bool Value)
		{
    		AttributesBool.Add(new RuleProcessorNgMessage.CAttributeBool { Present = true, iAttribId = AttributeID, bValue = Value });
		}
		public void AddAttribute(long AttributeID, DateTime Value)
		{
    		// The DateTime is stored as given; nothing here adjusts its Kind or converts it to
    		// another time zone.
    		AttributesDateTime.Add(new RuleProcessorNgMessage.CAttributeDateTime { Present = true, iAttribId = AttributeID, dtValue = Value });
		}
		/// <summary>
		/// All five integer sequence overloads delegate to AddAttributeInt, so a List&lt;int&gt;
		/// and a List&lt;long&gt; holding the same numbers produce the same list attribute.
		/// </summary>
		public void AddAttribute(long AttributeID, IEnumerable<long> Value)
		{
    		AddAttributeInt(AttributeID, Value);
		}
		public void AddAttribute(long AttributeID, IEnumerable<int> Value)
		{
    		AddAttributeInt(AttributeID, Value);
		}
		public void AddAttribute(long AttributeID, IEnumerable<uint> Value)
		{
    		AddAttributeInt(AttributeID, Value);
		}
		public void AddAttribute(long AttributeID, IEnumerable<short> Value)
		{
    		AddAttributeInt(AttributeID, Value);
		}
		public void AddAttribute(long AttributeID, IEnumerable<ushort> Value)
		{
    		AddAttributeInt(AttributeID, Value);
		}
		/// <summary>
		/// T is unconstrained, so Convert.ToInt64 receives each item boxed as object and converts
		/// it through IConvertible. Every type that reaches this private method (long, int, uint,
		/// short, ushort) fits in a long; for example, uint 4294967295 becomes 4294967295L without
		/// overflow.
		/// </summary>
		private void AddAttributeInt<T>(long AttributeID, IEnumerable<T> Value)
		{
    		// The initializer leaves listInt64Value unset, so the Add in the loop relies on
    		// construction having created that array.
    		var Attribute = new RuleProcessorNgMessage.CAttributeListInt64 { Present = true, iAttribId = AttributeID };
    		// A null sequence throws NullReferenceException here, and any exception during
    		// enumeration stops the loop. In both cases nothing has been appended yet, so a failed
    		// call leaves the message unchanged.
    		foreach (T i in Value)
    		{
        		Attribute.listInt64Value.Add(Convert.ToInt64(i));
    		}
    		// Appending only after the loop means the element enters the message once every item
    		// has been converted.
    		AttributesListInt64.Add(Attribute);
		}
		/// <summary>
		/// Strings are added as given, including null or empty items; no trimming or de-duplication
		/// takes place.
		/// </summary>
		public void AddAttribute(long AttributeID, IEnumerable<string> Value)
		{	
    		var Attribute = new RuleProcessorNgMessage.CAttributeListString { Present = true, iAttribId = AttributeID };
    		foreach(var val in Value)
    		{
        		Attribute.listStringValue.Add(val);
    		}
    		AttributesListString.Add(Attribute);
		}
		public void AddAttribute(long AttributeID, IEnumerable<double> Value)
		{
    		var Attribute = new RuleProcessorNgMessage.CAttributeListDouble { Present = true, iAttribId = AttributeID };
    		foreach(var val in Value)
    		{
        		Attribute.listDoubleValue.Add(val);
    		}
    		AttributesListDouble.Add(Attribute);
		}
		/// <summary>
		/// Decimal items go into the same CAttributeListDouble used for double items, through the
		/// CDecimalField conversion from decimal.
		/// </summary>
		public void AddAttribute(long AttributeID, IEnumerable<decimal> Value)
		{
    		var Attribute = new RuleProcessorNgMessage.CAttributeListDouble { Present = true, iAttribId = AttributeID };
    		foreach(var val in Value)
    		{
        		Attribute.listDoubleValue.Add(val);
    		}
    		AttributesListDouble.Add(Attribute);
		}
		/// <summary>
		/// Follows the same build-then-append order as the other list overloads, so an empty
		/// sequence still adds an element with no dates.
		/// </summary>
		public void AddAttribute(long AttributeID, IEnumerable<DateTime> Value)
		{
    		var Attribute = new RuleProcessorNgMessage.CAttributeListDateTime { Present = true, iAttribId = AttributeID };
    		foreach(var val in Value)
    		{
        		Attribute.listDateTimeValue.Add(val);
    		}
    		AttributesListDateTime.Add(Attribute);
		}	
	}
	/// <summary>
	/// Combines a request kind, a result and an opaque payload. ieMessageType holds an
	/// EMessageType, ieResult a success flag with a description, and iePayLoad raw bytes in a
	/// CBinaryField.
	/// </summary>
	public class ServiceProxyMessage : Cynotor.Ng.Messaging.CMessage
	{
		public ServiceProxyMessage.MessageType ieMessageType;
		public class MessageType : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CEnumField<EMessageType> m_eMessageType;
		}
		public ServiceProxyMessage.Result ieResult;
		public class Result : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CBoolField bSuccess;
			public Cynotor.Ng.Messaging.CStringField sDescription;
		}
		public ServiceProxyMessage.PayLoad iePayLoad;
		public class PayLoad : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CBinaryField mPayLoad;
		}
		/// <summary>
		/// Declared on the message class rather than inside MessageType, so it is named
		/// ServiceProxyMessage.EMessageType.
		/// </summary>
		public enum EMessageType { eCheckVatNumberMessage=0, eCheckMerchantTransactionStatusMessage=1, eCalculateIBANMessage=2 }
	}
	/// <summary>
	/// Carries both a Request element and a Response element in one message type. Most strings in
	/// both use CEncryptedStringField, while BankName stays a plain CStringField and ReturnCode and
	/// Balance are ints.
	/// </summary>
	public class CalculateIBANMessage : Cynotor.Ng.Messaging.CMessage
	{
		public CalculateIBANMessage.Request ieRequest;
		public class Request : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CEncryptedStringField Username;
			public Cynotor.Ng.Messaging.CEncryptedStringField Password;
			public Cynotor.Ng.Messaging.CEncryptedStringField Country2CharCode;
			public Cynotor.Ng.Messaging.CEncryptedStringField Account;
			public Cynotor.Ng.Messaging.CEncryptedStringField BankCode;
			public Cynotor.Ng.Messaging.CEncryptedStringField Bic;
		}
		public CalculateIBANMessage.Response ieResponse;
		public class Response : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CEncryptedStringField Result;
			public Cynotor.Ng.Messaging.CIntField ReturnCode;
			public Cynotor.Ng.Messaging.CEncryptedStringField IBAN;
			public Cynotor.Ng.Messaging.CStringField BankName;
			public Cynotor.Ng.Messaging.CEncryptedStringField PlausibilityCheck;
			/// <summary>
			/// Each entry pairs an encrypted Bic with an int wwwCount.
			/// </summary>
			public Cynotor.Ng.Messaging.CIEArray <CalculateIBANMessage.Response.IEBic> PossibleBics;
			public class IEBic : Cynotor.Ng.Messaging.CIE
			{
				public Cynotor.Ng.Messaging.CEncryptedStringField Bic;
				public Cynotor.Ng.Messaging.CIntField wwwCount;
			}
			public Cynotor.Ng.Messaging.CIntField Balance;
		}
	}
	/// <summary>
	/// Carries a phone number, an MCC/MNC pair, a list of routing options, a prefix string and a
	/// request type.
	/// </summary>
	public class SmsRoutingMessage : Cynotor.Ng.Messaging.CMessage
	{
		public SmsRoutingMessage.PhoneNumber iePhoneNumber;
		public class PhoneNumber : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CStringField sPhoneNumber;
		}
		public SmsRoutingMessage.MccMncResult ieMccMncResult;
		public class MccMncResult : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CIntField Mcc;
			public Cynotor.Ng.Messaging.CIntField Mnc;
		}
		public Cynotor.Ng.Messaging.CIEArray <SmsRoutingMessage.RoutingOption> ieListRoutingOptions;
		/// <summary>
		/// Declared on the message class and used as the type of each RoutingOption's
		/// eSenderIdFormat. Its numbers are pinned explicitly, like the other enums here.
		/// </summary>
		public enum ESenderIdFormat { eTransparent=0, eEmpty=1, eUsername=2, eOverRuleAlways=3, eOverRuleSourceAddressEqualsDestinationAddress=4, eOverRuleSourceAddressIfAlphaSourceAddress=5 }
		public class RoutingOption : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CIntField nCarrierId;
			public Cynotor.Ng.Messaging.CBoolField bLeaveOutSourceAddress;
			public Cynotor.Ng.Messaging.CStringField sCarrierName;
			public Cynotor.Ng.Messaging.CEnumField<ESenderIdFormat> eSenderIdFormat;
			public Cynotor.Ng.Messaging.CStringField sSenderId;
		}
		public SmsRoutingMessage.PrefixIntAccessCodes iePrefixIntAccessCodes;
		public class PrefixIntAccessCodes : Cynotor.Ng.Messaging.CIE
		{
			public Cynotor.Ng.Messaging.CStringField sPrefixIntAccessCodes;
		}
  		/// <summary>
  		/// Computed on every read and never stored. When ieMccMncResult is not Present, it returns
  		/// a fixed text without touching Mcc or Mnc.
  		/// </summary>
  		public string prefixMncMcc { 
			get { 
				if (!ieMccMncResult.Present) { 
					return "no mcc/mnc"; 
				} 
				// string.Format calls ToString on the two field objects, so the text depends on
				// how those types print. If they print their numbers, Mcc 240 and Mnc 8 give
				// "mcc=240;mnc=8".
				return string.Format("mcc={0};mnc={1}", ieMccMncResult.Mcc, ieMccMncResult.Mnc); 
			} 
		}
		public SmsRoutingMessage.SmsRequestType ieSmsRequestType;
		public class SmsRequestType : Cynotor.Ng.Messaging.CIE
		{
			/// <summary>
			/// Takes its enum type from the Messages.Enums namespace rather than from a type
			/// declared in this file.
			/// </summary>
			public Cynotor.Ng.Messaging.CEnumField<Messages.Enums.ESmsRequestType> smsRequestType;
		}
	}
}
