/*
 * Lays out the invoice server message, whose MessageType element selects GetInvoice,
 * GetInvoiceList or GetInvoices. Every element is allocated on construction, so each message
 * carries them all at once. A single invoice uses ieOrderInfo with its one order code and
 * ieInvoiceFile with a file name and bytes. A list uses iePeriod and the ieInvoiceInfo array.
 * Beside these sit SelderoInfo's two integer numbers, a result, a download description, and an
 * element that declares no fields.
 */
using Cynotor.Ng.Messaging;


namespace Messages
{
    /// <summary>
    /// InvoiceServer Message definition
    /// </summary>

    public class InvoiceServerMessage : CMessage
    {
        #region Consts
        public class MessageType : CIE
        {
            /// <summary>
            /// Explicit values run from 1 to 3 with no member for 0, and eMessageType starts at
            /// GetInvoice. GetInvoiceList (2) and GetInvoices (3) are separate values despite their
            /// similar names.
            /// </summary>
            public enum EMessageType
            {
                GetInvoice = 1,
                GetInvoiceList = 2,
                GetInvoices    = 3
            }

            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>("InvoiceServerMessageType", 
                 EMessageType.GetInvoice, false);
        }
        #endregion


        #region declarations
        public MessageType ieMessageType = new MessageType();
        
        public Result ieResult = new Result();
        /// <summary>
        /// SelderoInfo identifies the product and customer by integer numbers.
        /// </summary>
        public SelderoInfo ieSelderoInfo = new SelderoInfo();


        // The standard case
        public OrderInfo ieOrderInfo = new OrderInfo();
        public InvoiceFile ieInvoiceFile = new InvoiceFile();

        public Period iePeriod = new Period();
        /// <summary>
        /// An array, so one reply can carry many InvoiceInfo entries, each with its own order code,
        /// file path and file name, whereas ieOrderInfo holds a single order code.
        /// </summary>
        public CIEArray<InvoiceInfo> ieInvoiceInfo = new CIEArray<InvoiceInfo>();
        public DownloadDescription ieDownloadDescription = new DownloadDescription();

        public IncludeCreditInvoices ieIncludeCreditInvoices = new IncludeCreditInvoices();
        #endregion

        #region MsgElement (Result) - CIE
        public class Result : CIE
        {
            public CBoolField Success = new CBoolField("Success", true);
            public CStringField Description = new CStringField("Description", 1024);
        }

        #endregion 


        #region MsgElement (SelderoInfo) - CIE
        public class SelderoInfo : CIE
        {
            public CIntField SelderoProductNr = new CIntField("SelderoProductNr", true);
            public CIntField SelderoCustomerNr = new CIntField("SelderoCustomerNr", true);

        }
        #endregion


        #region MsgElement (OrderInfo) - CIE
        public class OrderInfo : CIE
        {
            public CStringField OrderCode = new CStringField("OrderCode", true);
        }

        #endregion

        #region MsgElement (InvoiceFile) - CIE
        public class InvoiceFile : CIE
        {
            public CStringField Filename = new CStringField("Filename", 1024);
            public CBinaryField File = new CBinaryField("File", true);
        }
        #endregion


        #region MsgElement (Period) - CIE

        /// <summary>
        /// Both bounds use CDateField, whereas the timestamps in InvoiceInfo use CDateTimeField.
        /// </summary>
        public class Period : CIE
        {
            public CDateField UtcStart = new CDateField("UtcStart", false);
            public CDateField UtcEnd = new CDateField("UtcEnd", false);
        }
        #endregion




        #region MsgElement (InvoiceInfoItem) - CIE
        public class InvoiceInfo : CIE
        {
            public CInt64Field InvoiceId = new CInt64Field("InvoiceId", true);
            public CDateTimeField UtcInvoiceTimestamp = new CDateTimeField("UtcInvoiceTimestamp", true);
            public CInt64Field SequenceNr = new CInt64Field("SequenceNr", true);
            public CStringField OrderCode = new CStringField("OrderCode", true);
            public CDateTimeField UtcOrderTimestamp = new CDateTimeField("UtcOrderTimestamp", true);
            public CStringField FilePath = new CStringField("FilePath", true);
            public CStringField FileName = new CStringField("FileName", true);
        }


        #endregion
        #region MsgElement (DownloadDescrition) - CIE
        public class DownloadDescription : CIE
        {
            public CStringField Description = new CStringField("Description", true);
        }

        #endregion 


        #region MsgElement (IncludeCreditInvoices) - CIE
        /// <summary>
        /// Declares no fields of its own and holds only what CIE itself provides.
        /// </summary>
        public class IncludeCreditInvoices : CIE
        {
        }
        #endregion
        
    }
}
