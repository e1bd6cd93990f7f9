/*
 * Lays out the game server's message as one class whose element fields are all allocated on
 * construction, so a single message can carry session, login, player, game, credit, broadcast and
 * result data at once, with ieMessageType naming the request. Unlike the other messages here,
 * EMessageType is declared on the message itself and wrapped by the nested MessageType element.
 * Several elements repeat fields rather than share them. SessionInfoList restates SessionInfo's
 * four fields, and GameTemp and Game declare identical fields as separate types. Only the two
 * credit elements share a common base.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// GameServer
    /// </summary>
    public class GameServerMessage : CMessage
    {
        #region Consts
        /// <summary>
        /// Values are explicit and run from 1 to 15 with no gaps and no member for 0. A new member
        /// needs its own number: one inserted unnumbered after EndGame would take 8, colliding with
        /// GetAvailableGames.
        /// </summary>
        public enum EMessageType
        {
            CreateAccount = 1,
            EmailLogin = 2,
            FacebookLogin = 3,
            CreateGame = 4,
            JoinGame = 5,
            Broadcast = 6,
            EndGame = 7,
            GetAvailableGames =8,
            GetGamesForUser = 9,
            CreditUpdate = 10,
            Signout = 11,
            CreditAdd = 12,
            CreditSubstract = 13,
            UpdateGameState = 14,
            GetGame = 15
        }

        public class MessageType : CIE
        {
            /// <summary>
            /// This refers to the message-level EMessageType declared above, and unlike the relay
            /// and invoice messages no starting enum value is passed.
            /// </summary>
            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>("GameServerMessageType", false);
        }

        /// <summary>
        /// Implicit values: Unsepcified 0, Email 1, Username 2, Facebook 3.
        /// </summary>
        public enum AuthenticationTypeEnum
        {
            Unsepcified,
            Email,
            Username,
            Facebook
        };

        /// <summary>
        /// WaitingForPlayers is set to 1 and the rest follow implicitly, so Playing is 2 and Ended
        /// 3. 0 is not a named status.
        /// </summary>
        public enum GameStatus
        {
            WaitingForPlayers = 1,
            Playing,
            Ended,
        };

        #endregion

        #region declarations
        /// <summary>
        /// Every element below is allocated up front, and nothing in this class links an element to
        /// a particular message type.
        /// </summary>
        public MessageType ieMessageType = new MessageType();

        public SessionInfo ieSessionInfo = new SessionInfo();
        /// <summary>
        /// ieSessionInfoList is an array while ieSessionInfo is a single element, so one message
        /// can carry many session entries, each with its own bFound flag.
        /// </summary>
        public CIEArray<SessionInfoList> ieSessionInfoList = new CIEArray<SessionInfoList>();
        public UserName ieUserNameFirstLast = new UserName();
        public EmailLogin ieEmailLogin = new EmailLogin();
        public PasswordNonce iePasswordNonce = new PasswordNonce();
        public Player iePlayer = new Player();
        /// <summary>
        /// ieGame holds one GameTemp while ieGames holds many Game. The two types have the same
        /// fields but are distinct, so one cannot be assigned to the other; values must be copied
        /// field by field.
        /// </summary>
        public GameTemp ieGame = new GameTemp();
        public GameState ieGameState = new GameState();
        public CIEArray<Game> ieGames = new CIEArray<Game>();
        public FacebookLogin ieFacebookLogin = new FacebookLogin();
        public Result ieResult = new Result();
        public AuthenticationInfo ieAuthenticationInfo = new AuthenticationInfo();

        public CreditInfo ieCreditInfo = new CreditInfo();
        public CIEArray<AllCreditInfo> ieAllCreditInfo = new CIEArray<AllCreditInfo>();
        public BroadcastMessage ieBroadcastMessage = new BroadcastMessage();
        

        #endregion

        #region MsgElement (Session-Info) - CIE
        public class SessionInfo : CIE
        {
            public CStringField ComputerName = new CStringField("ComputerName", true);
            public CStringField ApplicationName = new CStringField("ApplicationName", true);
            public CStringField Instance = new CStringField("Instance", true);
            [ToHaveDebugField(IsCustomerId = true)]
            public CUInt64Field ConnectionId = new CUInt64Field("ConnectionId", true);
        }

        #endregion

        #region MsgElement (SessionInfoList) - CIE
        /// <summary>
        /// Restates SessionInfo's four fields and adds bFound, AccountId and AuthenticationGuid. It
        /// does not derive from SessionInfo, so a field added there does not appear here.
        /// </summary>
        public class SessionInfoList : CIE
        {
            public CBoolField bFound = new CBoolField("bFound", true);

            [ToHaveDebugField(IsCustomerId = true)]
            public CUInt64Field AccountId = new CUInt64Field("AccountId", false);
            public CStringField AuthenticationGuid = new CStringField("AuthenticationGuid", false);

            public CStringField ComputerName = new CStringField("ComputerName", true);
            public CStringField ApplicationName = new CStringField("ApplicationName", true);
            public CStringField Instance = new CStringField("Instance", true);
            [ToHaveDebugField(IsCustomerId = true)]
            public CUInt64Field ConnectionId = new CUInt64Field("ConnectionId", true);

        }
        #endregion

        #region MsgElement (UserName) - CIE
        public class UserName : CIE
        {
            public CStringField FirstName = new CStringField("FirstName", false, true);
            public CStringField LastName = new CStringField("LastName", false, true);
        }

        #endregion

        #region MsgElement (EmailLogin) - CIE
        public class EmailLogin : CIE
        {
            public CStringField EmailAddress = new CStringField("EmailAddress", true);
            public CStringField Password = new CStringField("Password", true);
        }

        #endregion
        #region MsgElement (PasswordNonce) - CIE
        public class PasswordNonce : CIE
        {
            public CStringField Guid = new CStringField("Guid", true);
            public CInt64Field TimerTick = new CInt64Field("TimerTick", true);
        }

        #endregion

        #region MsgElement (Player) - CIE
        public class Player : CIE
        {
            [ToHaveDebugField(IsCustomerId = true)]
            public CUInt64Field AccountID = new CUInt64Field("AccountID", true);
            public CStringField GUID = new CStringField("GUID", true);
            public CIntField Rank = new CIntField("Rank", -1);
            public CDecimalField Stake = new CDecimalField("Stake", true);
            public CStringField DisplayName = new CStringField("DisplayName", true);
        }

        #endregion

        #region MsgElement (Temp Game Holder) - CIE
        /// <summary>
        /// Declares exactly the same fields as Game below. A field added to one has to be added to
        /// the other by hand for the single-game and game-list elements to stay alike.
        /// </summary>
        public class GameTemp : CIE
        {
            public CInt64Field GameID = new CInt64Field("GameID", true);
            public CStringField Name = new CStringField("Name", false);
            public CIntField GameType = new CIntField("GameType", false);
            public CIntField MinPlayers = new CIntField("MinPlayers", false);
            public CIntField MaxPlayers = new CIntField("MaxPlayers", false);
            public CIEArray<Player> Players = new CIEArray<Player>();
            public CEnumField<GameStatus> Status = new CEnumField<GameStatus>("GameStatus", true);
            public CDateTimeField UTCCreation = new CDateTimeField("UTCCreation", false);
            /// <summary>
            /// GameState here is a string field of the game, separate from the nested GameState
            /// element class that ieGameState uses for GameID and GameStateData.
            /// </summary>
            public CStringField GameState = new CStringField("GameState", false, true);
            public CIntField StakeType = new CIntField("StakeType", false);
        }

        #endregion

        #region MsgElement (Set Game State) - CIE
        public class GameState : CIE
        {
            public CInt64Field GameID = new CInt64Field("GameID", true);
            public CStringField GameStateData = new CStringField("GameStateData", false, true);
        }
        #endregion 

        #region MsgElement (Games) - CIE
        public class Game : CIE
        {
            public CInt64Field GameID = new CInt64Field("GameID", true);
            public CStringField Name = new CStringField("Name", false);
            public CIntField GameType = new CIntField("GameType", false);
            public CIntField MinPlayers = new CIntField("MinPlayers", false);
            public CIntField MaxPlayers = new CIntField("MaxPlayers", false);
            public CIEArray<Player> Players = new CIEArray<Player>();
            public CEnumField<GameStatus> Status = new CEnumField<GameStatus>("GameStatus", true);
            public CDateTimeField UTCCreation = new CDateTimeField("UTCCreation", false);
            public CStringField GameState = new CStringField("GameState", false, true);
            public CIntField StakeType = new CIntField("StakeType", false);
        }

        #endregion

        #region MsgElement (FacebookLogin) - CIE
        public class FacebookLogin : CIE
        {
            public CStringField UserId = new CStringField("UserId", false);
            public CStringField AccessToken = new CStringField("AccessToken", false);
        }

        #endregion
        #region MsgElement (Result) - CIE
        public class Result : CIE
        {
            public CBoolField Success = new CBoolField("Success", true);
            public CStringField Description = new CStringField("Description", 1024);
        }

        #endregion 

        #region MsgElement (AuthenticationInfo) - CIE
        public class AuthenticationInfo : CIE
        {
            [ToHaveDebugField(IsCustomerId = true)]
            public CUInt64Field AccountID = new CUInt64Field("AccountID", true);
            public CStringField AuthenticationGuid = new CStringField("AuthenticationGuid", true);
        }

        #endregion

        #region

        /// <summary>
        /// CurrencyType is typed with the CurrencyTypeEnum declared on AccountManagerMessage, so
        /// its values are the same ones that message uses.
        /// </summary>
        public class CreditInfoBase : CIE
        {
            public CEnumField<AccountManagerMessage.CurrencyTypeEnum> CurrencyType = new CEnumField<AccountManagerMessage.CurrencyTypeEnum>("CurrencyType", true);
            public CStringField Currencyname = new CStringField("CurrencyName", false);
            public CDecimalField Amount = new CDecimalField("Amount", true);
        }

        /// <summary>
        /// Adds Description on top of the base fields. AllCreditInfo adds nothing, so each
        /// ieAllCreditInfo entry carries only currency type, currency name and amount.
        /// </summary>
        public class CreditInfo : CreditInfoBase
        {
            public CStringField Description = new CStringField("Description", true);
        }

        public class AllCreditInfo : CreditInfoBase
        {
        }
        #endregion


        #region
        public class BroadcastMessage : CIE
        {
            public CInt64Field GameID = new CInt64Field("GameID", false);
            public CStringField Message = new CStringField("Message", true);
        }
        #endregion
    }
}
