/*
 * Defines one message type for the messaging library: enums with display-name lookups, nested
 * information elements that group typed fields, and public fields that hold those elements. The
 * message carries tag detection, tag lookup results for a user or device, device checkout and
 * checkin, a notification token and a success result. A static shared instance is exposed through
 * Instance. Clone makes an independent message by encoding this one and decoding the resulting
 * buffer into a new object.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
	public class ResourceManagementMessage : CMessage
	{
		#region external types
		//external types
		public enum EMessageType
		{
			/// <summary>
			/// Explicit values fix each member's number, so adding or reordering members does not
			/// shift the existing ones.
			/// </summary>
			mtUnknown				=0,
			mtTagDetected			=1,
			mtGetInformationByTag	=2,
			mtCheckoutDevice	 	=3,
			mtCheckinDevice			=4,
		}
		/// <summary>
		/// An enum can hold any int after a cast, so values outside the declared members fall past
		/// the switch and get the same text as mtUnknown; for example, (EMessageType)9 returns
		/// "Unkown".
		/// </summary>
		public static string GetName(EMessageType value)
		{
			switch(value)
			{
				case EMessageType.mtUnknown: 				{return "Unkown";}
				case EMessageType.mtTagDetected: 				{return "Tag Detected";}
				case EMessageType.mtGetInformationByTag: 				{return "Get Information By Tag";}
				case EMessageType.mtCheckoutDevice: 				{return "Checkout Device";}
				case EMessageType.mtCheckinDevice: 				{return "Checkin Device";}
			}
			return "Unkown";
		}
		
		public enum ETagType
		{
			ttUnkown				=0,
			ttRFID					=1,
			ttNFC					=2,			
		};
		/// <summary>
		/// Each enum has its own GetName overload, and the compiler picks one by the argument's
		/// type, so callers need no enum-specific method name.
		/// </summary>
		public static string GetName(ETagType value)
		{
			switch(value)
			{
				case ETagType.ttUnkown: 				{return "Unkown";}
				case ETagType.ttRFID: 					{return "RFID";}
				case ETagType.ttNFC: 					{return "NFC";}
			}
			return "Unkown";
		}
		
		//external types
		public enum EInformationType
		{
			itUnkown				=0,
			itUser					=1,
			itDevice				=2,
		}
		
		public static string GetName(EInformationType value)
		{
			switch(value)
			{
				case EInformationType.itUnkown: 				{return "Unkown";}
				case EInformationType.itUser: 					{return "User";}
				case EInformationType.itDevice: 				{return "Device";}
			}
			return "Unkown";
		}
		
		public enum EDeviceOs
		{
			doUnkown				=0,
			doAndroid				=1,
			doIos					=2,
			doWindows				=3,
		}
		
		public static string GetName(EDeviceOs value)
		{
			switch(value)
			{
				case EDeviceOs.doUnkown: 				{return "Unkown";}
				case EDeviceOs.doAndroid: 				{return "Android";}
				case EDeviceOs.doIos: 					{return "iOS";}
				case EDeviceOs.doWindows: 				{return "Windows";}
			}
			return "Unkown";
		}
		
		public enum EDeviceType
		{
			dtUnkown				=0,
			dtPhone					=1,
			dtTablet				=2,
		}
		
		public static string GetName(EDeviceType value)
		{
			switch(value)
			{
				case EDeviceType.dtUnkown: 				{return "Unkown";}
				case EDeviceType.dtPhone: 					{return "Phone";}
				case EDeviceType.dtTablet: 				{return "Tablet";}
			}
			return "Unkown";
		}		
		
		/// <summary>
		/// The members run from lowest to highest density class, with the unknown value at 0.
		/// </summary>
		public enum EDeviceDensityDpi
		{
			dddUknown = 0,
			dddLDPI = 1,
			dddMDPI = 2,
			dddHDPI = 3,
			dddXHDPI = 4,
			dddXXHDPI = 5,
			dddXXXHDPI = 6,
		}
		
		
		
		public static string GetName(EDeviceDensityDpi value)
		{
			switch(value)
			{
				case EDeviceDensityDpi.dddUknown: 				{return "Unkown";}
				case EDeviceDensityDpi.dddLDPI: 					{return "LDPI";}
				case EDeviceDensityDpi.dddMDPI: 					{return "MDPI";}
				case EDeviceDensityDpi.dddHDPI: 					{return "HDPI";}
				case EDeviceDensityDpi.dddXHDPI: 					{return "XHDPI";}
				case EDeviceDensityDpi.dddXXHDPI: 				{return "XXHDPI";}
				case EDeviceDensityDpi.dddXXXHDPI: 				{return "XXXHDPI";}
			}
			return "Unkown";
		}
		#endregion
		/// <summary>
		/// Each nested element class below is the type of one of these fields, except
		/// TagInformationDevice and TagInformationUser, which are reached only through
		/// ieTagInformation.
		/// </summary>
		public MessageType ieMessageType;
		public Tag ieTag;
		public NotificationToken ieToken;
		public TagInformation ieTagInformation;
		public CheckoutResource ieCheckoutResource;
		public Result ieResult;
		public CheckoutDevice ieCheckoutDevice;
		public CheckinDevice ieCheckinDevice;
		
		public class MessageType : CIE
		{
			/// <summary>
			/// Only this field and Tag.sTagId carry a CynotorFieldInfo label.
			/// </summary>
			[CynotorFieldInfo("Type")]		
			public CEnumField<EMessageType> eMessageType;
		}
		
		public class Tag : CIE
		{
			[CynotorFieldInfo("Tag")]
			public CStringField sTagId;
			public CEnumField<ETagType> eTagType;
			public CDateTimeField tDateTimeDetected;
		}
		
		public class NotificationToken : CIE
		{
			public CStringField sToken;
			public CStringField sMacAddress;
		}
		
		public class CheckoutResource : CIE
		{
			public CIntField iUserId;
			public CIntField iDeviceId;
		}
		
		/// <summary>
		/// It holds one sub-element for each non-unknown EInformationType value, itUser and
		/// itDevice.
		/// </summary>
		public class TagInformation : CIE
		{
			public CIntField iTagInformationId;
			public CEnumField<EInformationType> eTagInformationType;
			public TagInformationDevice ieTagInformationDevice;
			public TagInformationUser ieTagInformationUser;
		}
		
		public class TagInformationDevice : CIE
		{
			public CStringField sName;
			public CStringField sProduct;
			public CStringField sBrand;
			public CEnumField<EDeviceOs> eOs;
			public CStringField sOsVersion;
			public CStringField sResolution;
			public CEnumField<EDeviceDensityDpi> eDensityDpi;
			public CEnumField<EDeviceType> eType;
			public CStringField sMacAddress;
			public CBinaryField binPicture;
		}
		
		public class TagInformationUser : CIE
		{
			public CStringField sFirstName;
			public CStringField sLastName;
			public CBinaryField binPicture;
 		}

		public class CheckoutDevice : CIE
		{
			public CIntField iUserId;
			public CIntField iDeviceId;
			public CDateTimeField dtCheckout;
		}
		
		public class CheckinDevice : CIE
		{
			public CIntField iDeviceId;
			public CDateTimeField dtCheckin;
		}
		
		public class Result : CIE
		{
			public CBoolField bSuccess;
			public CStringField sDescription;
		}
		

		/// <summary>
		/// Every caller gets the same object, so field changes made through it are seen by all
		/// users.
		/// </summary>
		public static ResourceManagementMessage Instance
		{	
			get{return _instance; }	
		}
		
		/// <summary>
		/// Encode runs before EncodedBuffer and EncodedBufferSize are read, so the new instance
		/// decodes this message's current content rather than an older buffer. As a side effect,
		/// this message's own buffer is refreshed.
		/// </summary>
		public ResourceManagementMessage Clone()
		{
			Encode();
			ResourceManagementMessage message = new ResourceManagementMessage();
			message.Decode(EncodedBuffer,EncodedBufferSize);
			return message;
		}
	
		/// <summary>
		/// The initializer runs once, when the type is initialized, so Instance is never read
		/// before this object exists.
		/// </summary>
		private static ResourceManagementMessage _instance = new ResourceManagementMessage();
	}
}
