/*
 * Defines the social media proxy message: a type IE choosing test, access-token validation or
 * profile lookup, a result IE, and one IE each for token, user id, app id and secret, username,
 * and first and last name.
 */
using Cynotor.Ng.Messaging;

namespace SocialMediaProxy.Messages
{
	public class SocialMediaProxyMessage : CMessage
	{
		public MessageType ieMessageType;
		public Result ieResult;
		public AccessToken ieAccessToken;
		public UserId ieUserId;
		public AppInfo ieAppInfo;
		public Username ieUsername;
		public Name ieName;
		
		public class MessageType : CIE
		{
			public enum EMessageType
			{
				/// <summary>
				/// Test is 1, so the members run 1 to 3 and 0 names none of them.
				/// </summary>
				Test = 1,
				ValidateAccessToken,
				GetProfile
			}

			public CEnumField<EMessageType> eMessageType;
		}
    	
		public class Result : CIE
		{
			public CBoolField Success;
			public CStringField Description;
		}
		
		public class AccessToken : CIE
		{
			public CStringField Token;
		}
		
		public class UserId : CIE
		{
			public CStringField Id;
		}
		
		public class AppInfo : CIE
		{
			public CStringField Id;
			public CStringField Secret;
		}
		
		public class Username : CIE
		{
			public CStringField name;
		}
		
		public class Name : CIE
		{
			public CStringField FirstName;
			public CStringField LastName;
		}
	}
}
