using System;
using System.Collections.Generic;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Vtp.messages
{
    /*
     * begin WebGatewayMessage
     *************************************/
    public class WebGatewayMessage : CMessage
    {
        public MessageType ieMessageType;
        public URL ieUrl;
        public HttpResultCode ieHttpResultCode;
        public TextLine ieTextLine;
        public BinaryData ieBinaryData;
        public Size ieSize;
        public Username ieUsername;
        public Label ieLabel;
        public Version ieVersion;
        /// <summary>
        /// Several key/value pairs may be sent in one message.
        /// </summary>
        public CIEArray<KeyValuePair> ieKeyValuePair;
        
        // begin MessageType
        public class MessageType : CIE
        {
            // begin enum MessageType
            public enum EMessageType
            {
                /// <summary>
                /// WebRequestSize asks only for the size, which is answered in the Size element.
                /// </summary>
                WebRequestText = 1,
                WebRequestData = 2,
                WebRequestSize = 3
            }
            // end enum MessageType

            public CEnumField<EMessageType> m_eMessageType;
        }
        // end MessageType


        // begin URL
        public class URL : CIE
        {
            public CStringField url;
        }
        // end URL

        // begin HttpResultCode
        public class HttpResultCode : CIE
        {
            public CIntField resultCode;
        }
        // end HttpResultCode

        // begin TextLine
        public class TextLine : CIE
        {
            public CStringField value;
        }
        // end TextLine

        // begin BinaryData
        public class BinaryData : CIE
        {
            public CBinaryField data;
        }
        // end BinaryData
        
        // begin Size
        public class Size : CIE
        {
            public CIntField value;
        }
        // end Size
        
        // begin Username
        public class Username : CIE
        {
            public CStringField value;
        }
        // end Username
        
        // begin Label
        public class Label : CIE
        {
            public CStringField value;
        }
        // end Label
        
        // begin Version
        public class Version : CIE
        {
            public CStringField value;
        }
        
        // end Version
        
        // begin KeyValuePair
        public class KeyValuePair : CIE
        {
            public CStringField key;
            public CStringField value;
        }
        // end KeyValuePair
    }
    /*
     * end WebGatewayMessage
     *************************************/
}
