namespace Messages {
    using Cynotor.Ng.Messaging;
    
    
    /// <summary>
    /// Messages used to communicate with the LinkedDinnerServer and Linkedin
    /// </summary>
    public class LinkedDinnerServerMessage : CMessage {
        
        /// <summary>
        /// Request sent by an external entity
        /// </summary>
        public Request ieRequest;
        
        /// <summary>
        /// Type of the Webservice message. Used when a json-string needs to
        /// be converted to a protocol buffer
        /// </summary>
        public MessageType ieMessageType;
        
        /// <summary>
        /// Field definition for ieResult of type Result
        /// </summary>
        public Result ieResult;
        
        /// <summary>
        /// Field definition for ieUrl of type Url
        /// </summary>
        public Url ieUrl;
        
        /// <summary>
        /// An indication that the linkedin user has successfully logged in
        /// to LinkedIn and authorized our access to their profile. We need
        /// to do a new call to linkedin to request an access_token given
        /// the code and other credentials needed
        /// </summary>
        public LinkedInAuthenticationCompletion ieLinkedInAuthenticationCompletion;
        
        /// <summary>
        /// When a Linkedin user completes the authentication in LinkedIn,
        /// they are directed to a delegate page which is defined in our
        /// application at LinkedIn. That page, whatever it is, should parse
        /// the query string produced by LinkedIn and pass it to our
        /// webserver. These query parameters must be carried into the
        /// message passed from the webserver with this request.
        /// </summary>
        public LinkedInAuthenticationCode ieLinkedInAuthenticationCode;
        
        /// <summary>
        /// When a Linkedin user completes the authentication in LinkedIn,
        /// they are directed to a delegate page which is defined in our
        /// application at LinkedIn. That page, whatever it is, should parse
        /// the query string produced by LinkedIn and pass it to our
        /// webserver. These query parameters must be carried into the
        /// message passed from the webserver with this request.
        /// </summary>
        public LinkedInAuthenticationError ieLinkedInAuthenticationError;
        
        /// <summary>
        /// The profile response contains the fields we request from Linkedin
        /// given the scope we require from the LinkedIn user
        /// </summary>
        public Profile ieProfile;
        
        /// <summary>
        /// Request to get any dinner requests created by people in a
        /// specific area. The request has start and end time and latitude/
        /// longtitude and area radius
        /// </summary>
        public GetClosestDinnerRequests ieGetClosestDinnerRequests;
        
        /// <summary>
        /// The response to a GetClosestDinnerRequests containing any
        /// requests fulfilling the specified criteria
        /// </summary>
        public GetClosestDinnerRequestsResponse ieGetClosestDinnerRequestResponse;
        
        /// <summary>
        /// Contains a DinnerRequest and distance in meters from the center
        /// of the area specified
        /// </summary>
        public DinnerRequestWithDistance ieDinnerRequestWithDistance;
        
        /// <summary>
        /// One Dinner request containing for instance start and end time at
        /// a certain location with a specified number of guests
        /// </summary>
        public DinnerRequest ieDinnerRequest;
        
        /// <summary>
        /// Request all profile information for a given account exhisting on
        /// Linkedin
        /// </summary>
        public GetLinkedinProfileRequest ieGetLinkedinProfileRequest;
        
        /// <summary>
        /// ProfilePicUrl and UserName for a given user registered at Linked.
        /// AccountId from request is returned as well for ease of binding
        /// response with request that at the recipient side may have been
        /// stored and sent in a collection
        /// </summary>
        public GetLinkedinProfileResponse ieGetLinkedinProfileResponse;
        
        /// <summary>
        /// A DinnerGuestCall consists of a dinner guest (user who has made
        /// the call) and is identified by his account id and the request he
        /// is calling.
        /// </summary>
        public DinnerGuestCall ieDinnerGuestCall;

        /// <summary>
        /// The constructor sets no parts. A reader should check which parts are present for the
        /// message type it handles.
        /// </summary>
        public LinkedDinnerServerMessage() {
        }
        
        /// <summary>
        /// This message defines the different messagetypes used in
        /// communication with the LinkedinDinnerServer based on the
        /// requirements for functionality set by the OTT team
        /// </summary>
        public class Request : CIE {
            
            /// <summary>
            /// The type of the request. Start indicates a completely new
            /// request from an external entity
            /// </summary>
            public CEnumField<Request.ESignalingType> Type;
            
            /// <summary>
            /// Id of the request. Should be kept cancel request, end request
            /// or some other request refering to this request.
            /// </summary>
            public CUInt64Field Id;
            
            /// <summary>
            /// Free text description for debugging purposes
            /// </summary>
            public CStringField Description;
            
            /// <summary>
            /// Id is an unsigned 64-bit value, while the account and request numbers elsewhere in
            /// this message are signed 64-bit.
            /// </summary>
            public Request() {
            }
            
            /// <summary>
            /// Enumeration for ESignalingType
            /// </summary>
            public enum ESignalingType {
                
                /// <summary>
                /// Start is 1 and no member is 0, so a Type left at its default matches no
                /// signaling type.
                /// </summary>
                Start = 1,
                
                Message = 2,
                
                End = 3,
                
                Fail = 4,
                
                Cancel = 5,
            }
        }
        
        /// <summary>
        /// Type uses EMessageType, which is declared on LinkedDinnerServerMessage itself and not
        /// nested inside this class.
        /// </summary>
        public class MessageType : CIE {
            
            /// <summary>
            /// Field definition for Type of type CEnumField<EMessageType>
            /// </summary>
            public CEnumField<EMessageType> Type;
            
            public MessageType() {
            }
        }
        
        /// <summary>
        /// This Result has no error code, only Success and a free Description. It is a different
        /// type from the Result nested in JunXionPortalMessage.
        /// </summary>
        public class Result : CIE {
            
            /// <summary>
            /// Field definition for Success of type CBoolField
            /// </summary>
            public CBoolField Success;
            
            /// <summary>
            /// Field definition for Description of type CStringField
            /// </summary>
            public CStringField Description;
            
            public Result() {
            }
        }
        
        /// <summary>
        /// The URL is held as a plain string, and this type does not check its format.
        /// </summary>
        public class Url : CIE {
            
            /// <summary>
            /// Field definition for theUrl of type CStringField
            /// </summary>
            public CStringField theUrl;
            
            public Url() {
            }
        }
        
        /// <summary>
        /// The senario is that a User wants to login in our system. If the
        /// user is not authenticated, authentication should be required
        /// using Linkedin. The If the user is not authorized, the webserver
        /// should send a request to LinkedIn with coordinates from the
        /// device to get the user authorized for our application. LinkedIn
        /// redirects the user after authentication to a specific URL
        /// configured for our application running at our LinkedIn partner.
        /// The code must be passed on to us so that we can request the
        /// HttpRequest from linkedin API which gets us an access_token.
        /// The access_token is used to query specific fields of the
        /// linkedin users profile in order for us to have access to their
        /// name and get an indication whether the user is trusted or not
        /// (we may trust all Linkedin users to the fullest who will
        /// potentially rely on the fact that they have authenticated
        /// themselves fully on their Linkedin Account)
        /// </summary>
        public class LinkedInAuthenticationCompletion : CIE {
            
            /// <summary>
            /// Configuration item defining the context of who wants the data
            /// from Linkedin
            /// </summary>
            public CStringField InstanceSpecifier;
            
            /// <summary>
            /// Id of the authentication process that we want to correlate
            /// with the code from the HttpRequest after completion
            /// </summary>
            public CStringField AuthenticationId;
            
            /// <summary>
            /// Used to identify the authentication process initially started
            /// by our webserver against linkedin. Just a unique number with
            /// no specific meaning to the recipient. When the user
            /// authenticates himself, this state
            /// </summary>
            public CStringField State;
            
            public LinkedInAuthenticationCompletion() {
            }
        }
        
        /// <summary>
        /// When a Linkedin user completes the authentication in LinkedIn,
        /// they are directed to a delegate page which is defined in our
        /// application at LinkedIn. That page, whatever it is, should parse
        /// the query string produced by LinkedIn and pass it to our
        /// webserver. These query parameters must be carried into the
        /// message passed from the webserver with this request.
        /// </summary>
        public class LinkedInAuthenticationCode : CIE {
            
            /// <summary>
            /// code produced by Linkedin in the query parameters which we
            /// should use to request the access token using the
            /// HttpRequest_1_1
            /// </summary>
            public CStringField Code;
            
            public LinkedInAuthenticationCode() {
            }
        }
        
        /// <summary>
        /// When a Linkedin user completes the authentication in LinkedIn,
        /// they are directed to a delegate page which is defined in our
        /// application at LinkedIn. That page, whatever it is, should parse
        /// the query string produced by LinkedIn and pass it to our
        /// webserver. These query parameters must be carried into the
        /// message passed from the webserver with this request.
        /// </summary>
        public class LinkedInAuthenticationError : CIE {
            
            /// <summary>
            /// The reason for why we did not get a proper code as specified
            /// in the LinkedInAuthenticationCode container
            /// </summary>
            public CStringField Error;
            
            /// <summary>
            /// Additional description explaining the problem
            /// </summary>
            public CStringField ErrorDescription;
            
            public LinkedInAuthenticationError() {
            }
        }
        
        /// <summary>
        /// The profile response contains the fields we request from Linkedin
        /// given the scope we require from the LinkedIn user
        /// </summary>
        public class Profile : CIE {
            
            /// <summary>
            /// A more friendly representation than the ID given from
            /// Linkedin
            /// </summary>
            public CStringField DisplayName;
            
            /// <summary>
            /// URL to a profile picture on Linkedin which can be displayed
            /// for users in the Linkedin application
            /// </summary>
            public CStringField ProfilePicUrl;
            
            /// <summary>
            /// Used to map users between Linkedin and our
            /// LinkedInDinnerServer
            /// </summary>
            public CStringField Id;
            
            /// <summary>
            /// Our way of defining a user
            /// </summary>
            public CInt64Field AccountNr;
            
            /// <summary>
            /// Id is LinkedIn's own string id and AccountNr is the local 64-bit number. Both are
            /// needed to map one user across the two systems.
            /// </summary>
            public Profile() {
            }
        }
        
        /// <summary>
        /// Request to get any dinner requests created by people in a
        /// specific area. The request has start and end time and latitude/
        /// longtitude and area radius
        /// </summary>
        public class GetClosestDinnerRequests : CIE {
            
            /// <summary>
            /// When is the dinner created to take place
            /// </summary>
            public CDateTimeField From;
            
            /// <summary>
            /// Last (latest) start of the interval for dinner
            /// </summary>
            public CDateTimeField Till;
            
            /// <summary>
            /// Center longtitude of the search area
            /// </summary>
            public CDecimalField Longtitude;
            
            /// <summary>
            /// Center latitude of the search area
            /// </summary>
            public CDecimalField Latitude;
            
            /// <summary>
            /// From and Till are date-times, and the centre of the search is held in decimal
            /// fields, so coordinates keep their exact digits instead of binary floating-point
            /// rounding.
            /// </summary>
            public GetClosestDinnerRequests() {
            }
        }
        
        /// <summary>
        /// The response to a GetClosestDinnerRequests containing any
        /// requests fulfilling the specified criteria
        /// </summary>
        public class GetClosestDinnerRequestsResponse : CIE {
            
            /// <summary>
            /// List of dinner requests with distance
            /// </summary>
            public CIEArray<DinnerRequestWithDistance> DinnerRequests;
            
            /// <summary>
            /// DinnerRequests is an array and may be empty when no request matches the criteria.
            /// </summary>
            public GetClosestDinnerRequestsResponse() {
            }
        }
        
        /// <summary>
        /// Contains a DinnerRequest and distance in meters from the center
        /// of the area specified
        /// </summary>
        public class DinnerRequestWithDistance : CIE {
            
            /// <summary>
            /// how far from the specified center of the search the dinner
            /// request is found
            /// </summary>
            public CIntField DistanceInMtrs;
            
            /// <summary>
            /// One Dinner request containing for instance start and end time
            /// at a certain location with a specified number of guests
            /// </summary>
            public DinnerRequest DinnerRequest;
            
            /// <summary>
            /// Name of the city/town/place specified by Latitude/Longtitude.
            /// A translation is done using Google Maps
            /// </summary>
            public CStringField LocationName;
            
            /// <summary>
            /// Latitude for location a given distance away from the center
            /// of the search area. Used for displaying on maps
            /// </summary>
            public CDecimalField Latitude;
            
            /// <summary>
            /// Longtitude for location a given distance away from the center
            /// of the search area. Used for displaying on maps
            /// </summary>
            public CDecimalField Longtitude;
            
            /// <summary>
            /// DistanceInMtrs is a 32-bit int, so it holds up to about 2.1 million km, which is far
            /// more than any distance on Earth.
            /// </summary>
            public DinnerRequestWithDistance() {
            }
        }
        
        /// <summary>
        /// One Dinner request containing for instance start and end time at
        /// a certain location with a specified number of guests
        /// </summary>
        public class DinnerRequest : CIE {
            
            /// <summary>
            /// DinnerServer generated DinnerRequest number to identify the
            /// request in the DinnerServer
            /// </summary>
            public CInt64Field RequestNr;
            
            /// <summary>
            /// AccountNr of the creator of the request
            /// </summary>
            public CInt64Field AccountNr;
            
            /// <summary>
            /// Start time for the earliest time the dinner should take place
            /// </summary>
            public CDateTimeField FromTime;
            
            /// <summary>
            /// Latest start time for the dinner
            /// </summary>
            public CDateTimeField Tilltime;
            
            /// <summary>
            /// Billtype (AA, ANA, BNA, BA) 
            /// </summary>
            public CIntField BillType;
            
            /// <summary>
            /// Max number of guests that can take part of the dinnerrequest
            /// </summary>
            public CIntField MaxGuests;
            
            /// <summary>
            /// Time when this dinner request was created
            /// </summary>
            public CDateTimeField CreationTime;
            
            /// <summary>
            /// BillType is a plain int, and this type does not map the four bill codes to numbers.
            /// </summary>
            public DinnerRequest() {
            }
        }
        
        /// <summary>
        /// Request all profile information for a given account exhisting on
        /// Linkedin
        /// </summary>
        public class GetLinkedinProfileRequest : CIE {
            
            /// <summary>
            /// Our accountId and the key used by Linkedin as well
            /// </summary>
            public CInt64Field AccountId;
            
            public GetLinkedinProfileRequest() {
            }
        }
        
        /// <summary>
        /// ProfilePicUrl and UserName for a given user registered at Linked.
        /// AccountId from request is returned as well for ease of binding
        /// response with request that at the recipient side may have been
        /// stored and sent in a collection
        /// </summary>
        public class GetLinkedinProfileResponse : CIE {
            
            /// <summary>
            /// The AccountId for which the profile info is requested. Also
            /// serves as a key for accessing profile information at
            /// Linkedin. Here it is used for convenience for the recipient
            /// to know which account this profile information belongs to.
            /// The recepient can bind the response to the request by
            /// correlating on this property
            /// </summary>
            public CInt64Field AccountId;
            
            /// <summary>
            /// Name of account as registered with Linkedin.
            /// </summary>
            public CStringField UserName;
            
            /// <summary>
            /// Url for picture of account
            /// </summary>
            public CStringField ProfilePictureUrl;
            
            /// <summary>
            /// AccountId repeats the request's key, so a reply can be matched to its request even
            /// when several requests were sent together.
            /// </summary>
            public GetLinkedinProfileResponse() {
            }
        }
        
        /// <summary>
        /// A DinnerGuestCall consists of a dinner guest (user who has made
        /// the call) and is identified by his account id and the request he
        /// is calling.
        /// </summary>
        public class DinnerGuestCall : CIE {
            
            /// <summary>
            /// The dinner request id that is answered. Key for dinner request
            /// object supporting lookup on querying app?
            /// </summary>
            public CInt64Field RequestNr;
            
            /// <summary>
            /// AccountNr of the call initiator
            /// </summary>
            public CInt64Field AccountNr;
            
            /// <summary>
            /// RequestNr and AccountNr are the same 64-bit kinds of number as the fields of the
            /// same names in DinnerRequest.
            /// </summary>
            public DinnerGuestCall() {
            }
        }
        
        /// <summary>
        /// Enumeration for EMessageType
        /// </summary>
        public enum EMessageType {
            
            eAuthenticateViaLinkedIn = 1,
            
            eLinkedInAuthenticationComplete = 2,
            
            eGetClosestDinnerRequests = 3,
            
            eCreateDinnerRequest = 4,
            
            eSignOut = 5,
            
            eGetLinkedInProfile = 6,
            
            /// <summary>
            /// Client has called out on a specific request. Request cycle ID
            /// is also part of message. This message should be sent back to
            /// lively user so that a message shows on the device indicating
            /// who called out on the request
            /// </summary>
            eLinkedInGuestCall = 7,
            
            /// <summary>
            /// eTest sits far from the working types at 10000, so it does not collide with new
            /// numbers added after 7.
            /// </summary>
            eTest = 10000,
        }
    }
}
