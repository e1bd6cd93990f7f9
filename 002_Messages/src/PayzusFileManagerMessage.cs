using System;
using Messages.Enums;
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class PayzusFileManagerMessage : CMessage
    {
        public Result ieResult;
        public class Result : CIE
        {
            public CBoolField Success;
            public CStringField Description;
            public CEnumField<EError> Error;

            /// <summary>
            /// eNoError goes with Success true. Both failure codes go with Success false, so check
            /// the flag before the code.
            /// </summary>
            public enum EError
            {
                eNoError = 0,

                eSystemError = 1,

                // A message from the service if it is in the middle of an 
                // interval start/stop operation (removing files) when it 
                // receives our GetFileList request.
                eFileRemovalInProgress = 2,
            }
        }

        public MessageType ieMessageType;
        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType;
            public enum EMessageType
            {
                // after the RetrieveProtocol has been had set, sent this
                // message to get a list of available files with their relevant 
                // information.
                eGetFileList = 0,

                // after the RetrieveProtocol has been had set, sent this
                // message to get the files from the server.
                eGetFiles = 1,

                // this message is returned from the service by the Payzus module
                // so we know that Payment Service should now read the files into the database
                eReadyFiles = 2,

                // send a file to a SPP-ESS. File will be deleted from the list to be send 
                // after succesfull dispatch
                eSendFile = 3,

                // process a file. If file is not present it should be downloaded
                // process it and delete it afterwards
                // Note: also send from the service when we need to process the files
                eProcessFile = 4,
            }        
        }

        public SessionInfo ieSessionInfo;
        public class SessionInfo : CIE
        {
            public CStringField ComputerName;
            public CStringField Instance;
            public CStringField ApplicationName;
        }

        public PaymentMethod iePaymentMethod;
        public class PaymentMethod : CIE
        {
            public CEnumField<EPaymentMethod> ePaymentMethod;
        }

        public RetrieveProtocol ieRetrieveProtocol;
        public class RetrieveProtocol : CIE
        {
            public CEnumField<ERetrieveProtocol> eRetrieveProtocol;
            /// <summary>
            /// Backed by short and numbered 0, 2 and 4. Any new protocol needs a value that
            /// existing peers agree on.
            /// </summary>
            public enum ERetrieveProtocol : short
            {
                eUNDEFINED = 0,
                eSFTP = 2,
                eBatch = 4
            }
        }

        public SFTPSettings ieSFTPSettings;
        public class SFTPSettings : CIE
        {
            public CStringField Name;
            public CStringField UserName;
            public CStringField Password;
            public CStringField HostName;
            public CIntField Port;
            public CStringField RemotePath;
        }

        /// <summary>
        /// Filled for eGetFiles. An entry whose IsSuccessfullyDownloaded is false should not be
        /// read for btFile contents.
        /// </summary>
        public CIEArray<DownLoadFile> DownLoadFiles;
        public class DownLoadFile : CIE
        {
            // Filename ok with or without path (just final file name is put in the database)
            public CStringField FileName;
            public CBoolField IsSuccessfullyDownloaded;
            public CBinaryField btFile;
            public CInt64Field FileSize;
            public CDateTimeField FileDate;
        }

        public DeleteFile ieDeleteFile;
        public class DeleteFile : CIE
        {
            public CStringField FileName;
        }

        /// <summary>
        /// The answer to eGetFileList. It carries metadata only, and the content arrives later in
        /// DownLoadFiles.
        /// </summary>
        public CIEArray<FileInfo> FileList;
        public class FileInfo : CIE
        {
            public CStringField FileName;
            public CInt64Field FileSize;
            public CDateTimeField FileDate;
        }

        public BatchSettings ieBatchSettings;
        public class BatchSettings : CIE
        {
            public CStringField Name;
            public CStringField Command;
            public CStringField Parameters;
        }

        /// <summary>
        /// Marks the result present and clears Description to an empty string, so an earlier
        /// failure text cannot leak into a success reply.
        /// </summary>
        public void Success()
        {
            ieResult.Present = true;
            ieResult.Success = true;
            ieResult.Description = String.Empty;
            ieResult.Error.Value = Result.EError.eNoError;
        }

        /// <summary>
        /// Defaults to eSystemError. Pass eFileRemovalInProgress when the service is busy removing
        /// files, so the caller can tell that case apart and retry.
        /// </summary>
        public void Failed(
            string Description,
            Result.EError Error = Result.EError.eSystemError
        )
        {
            ieResult.Present = true;
            ieResult.Success = false;
            ieResult.Description = Description;
            ieResult.Error.Value = Error;
        }
    }
}
