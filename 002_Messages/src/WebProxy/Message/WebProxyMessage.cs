/*
 * Defines the web proxy step message. A Request IE holds the URL, body data, app name, a POST or
 * GET method, and company and account-type numbers, alongside user credentials. Options holds a
 * timeout in seconds, a content type, a proxy-skip flag and lists of headers, cookies and status
 * codes. Response and Result IEs complete it, the Result holding a success flag, an error kind,
 * and text and numeric error detail.
 */
using Cynotor.Ng.Messaging;
										using Cynotor.Ng.DbsV2.StepControl.Handler;

namespace WebProxy.Message
{
  public class WebProxyMessage : StepMessageBase
	{
    public Request RequestIE;
    public Credentials CredentialsIE;
		public Options OptionsIE;
    public Response ResponseIE;
		public Result ResultIE;

		public enum EMethod
		{
			/// <summary>
			/// POST is 1 and GET is 2, so 0 is no method.
			/// </summary>
			POST = 1,
			GET
		}	

		public class Request : CIE
		{
		  public CStringField sUrl;
			public CStringField sData;
			public CStringField sAppName;
		  public Method MethodIE;
			public CIntField iCompanyId;
			public CIntField iAccountType;

			public class Method : CIE
			{
				public CEnumField<EMethod> eMethod;
			}
		}

		public class Credentials : CIE
		{
			public CStringField sUserName;
			public CStringField sPassword;
		}

    public class HTTPHeader : CIE
    {
			public CStringField sName;
			public CStringField sValue;
    }

		public class Cookie : CIE
		{
			public CStringField sName;
			public CStringField sValue;
		}

		public class HttpStatusCode : CIE
		{
			public CIntField Value;
		}

    public class Options : CIE
    {
			public class UseUTF8 : CIE
			{
				public CBoolField bUseUTF8;
			}
			public class SkipProxy : CIE
			{
				public CBoolField bSkipProxy;
			}
    	
			public SkipProxy SkipProxyIE;
      public CIntField iTimeOutSeconds;
      public CStringField sContentType;

			public CIEArray<HTTPHeader> HTTPHeaders;
			public CIEArray<Cookie> Cookies;
			public CIEArray<HttpStatusCode> OverruleErrorStatusCodesToOk;
    }

    public class Response : CIE
    {
      public CIntField iErrorCode;
      public CStringField sData;
    }

		public class Result : CIE
		{
		  public enum EError
		  {
			  /// <summary>
			  /// eUnspecified is 0, so a default EError is unspecified rather than a named failure.
			  /// </summary>
			  eUnspecified,
			  eSystemError,
			  eHttpError,
			  eInvalidUrl,
			  eRequestTimedOut,
			  eUriPrefixNotRecognized
		  }

      public CBoolField bSuccess;
      public CEnumField<EError> eError;
      public CStringField sErrorInfo;
      public CIntField iErrorInfo;
		}
	}
}
