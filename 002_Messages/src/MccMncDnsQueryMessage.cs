namespace Messages {
    using Cynotor.Ng.Messaging;
    
    
    /// <summary>
    /// The parts of this message cover a phone number, the DNS servers to ask, the NAPTR records
    /// returned, and the result derived from them.
    /// </summary>
    public class MccMncDnsQueryMessage : CMessage {
        
        /// <summary>
        /// Field definition for iePhoneNumber of type PhoneNumber
        /// </summary>
        public PhoneNumber iePhoneNumber;
        
        /// <summary>
        /// Field definition for ieFullResult of type FullResult
        /// </summary>
        public FullResult ieFullResult;
        
        /// <summary>
        /// Field definition for ieMccMncResult of type MccMncResult
        /// </summary>
        public MccMncResult ieMccMncResult;
        
        /// <summary>
        /// Field definition for ieQueryResult of type QueryResult
        /// </summary>
        public QueryResult ieQueryResult;
        
        /// <summary>
        /// Field definition for lstIpAddressDnsServer of type DnsServers
        /// </summary>
        public CIEArray<DnsServers> lstIpAddressDnsServer;
        
        /// <summary>
        /// Field definition for lstRecordNAPTR of type RecordNAPTRMsg
        /// </summary>
        public CIEArray<RecordNAPTRMsg> lstRecordNAPTR;

        public MccMncDnsQueryMessage() {
        }
        
        public class PhoneNumber : CIE {
            
            /// <summary>
            /// Field definition for sPhoneNumber of type CStringField
            /// </summary>
            public CStringField sPhoneNumber;
            
            public PhoneNumber() {
            }
        }
        
        public class FullResult : CIE {
            
            /// <summary>
            /// Field definition for sResult of type CStringField
            /// </summary>
            public CStringField sResult;
            
            public FullResult() {
            }
        }
        
        /// <summary>
        /// Mcc and Mnc are ints, so leading zeros are lost; for example, an MNC of "01" and one of
        /// "1" both arrive as 1.
        /// </summary>
        public class MccMncResult : CIE {
            
            /// <summary>
            /// Field definition for Mcc of type CIntField
            /// </summary>
            public CIntField Mcc;
            
            /// <summary>
            /// Field definition for Mnc of type CIntField
            /// </summary>
            public CIntField Mnc;
            
            public MccMncResult() {
            }
        }
        
        /// <summary>
        /// iNrOfAnswers is carried separately from the lstRecordNAPTR array, and this type does not
        /// keep the two equal.
        /// </summary>
        public class QueryResult : CIE {
            
            /// <summary>
            /// Field definition for bSuccess of type CBoolField
            /// </summary>
            public CBoolField bSuccess;
            
            /// <summary>
            /// Field definition for iNrOfAnswers of type CIntField
            /// </summary>
            public CIntField iNrOfAnswers;
            
            public QueryResult() {
            }
        }
        
        /// <summary>
        /// These fields follow the NAPTR record of DNS. ORDER is compared first and PREFERENCE
        /// second, with lower values first in each. Both are 16-bit on the wire but held here as
        /// unsigned ints.
        /// </summary>
        public class RecordNAPTRMsg : CIE {
            
            /// <summary>
            /// Field definition for ORDER of type CUIntField
            /// </summary>
            public CUIntField ORDER;
            
            /// <summary>
            /// Field definition for PREFERENCE of type CUIntField
            /// </summary>
            public CUIntField PREFERENCE;
            
            /// <summary>
            /// Field definition for FLAGS of type CStringField
            /// </summary>
            public CStringField FLAGS;
            
            /// <summary>
            /// Field definition for SERVICES of type CStringField
            /// </summary>
            public CStringField SERVICES;
            
            /// <summary>
            /// Field definition for REGEXP of type CStringField
            /// </summary>
            public CStringField REGEXP;
            
            /// <summary>
            /// Field definition for REPLACEMENT of type CStringField
            /// </summary>
            public CStringField REPLACEMENT;
            
            public RecordNAPTRMsg() {
            }
        }
        
        /// <summary>
        /// Each entry holds one server address, and the list may carry several servers.
        /// </summary>
        public class DnsServers : CIE {
            
            /// <summary>
            /// Field definition for ipAddressDnsServer of type
            /// CIpAddressField
            /// </summary>
            public CIpAddressField ipAddressDnsServer;
            
            public DnsServers() {
            }
        }
    }
}
