/*
 * Defines a report-server message: a type element names one of nine operations, and other elements
 * carry report identity, parameters, an account name, file contents, configuration queries and
 * records, and a result. Report parameters are arbitrary .NET values. AddCrystalReportParameter
 * turns each one into BinaryFormatter bytes, and GetParameters turns them back into a dictionary,
 * with a binder limiting which types the reading side accepts. A value therefore comes back only
 * if its serialized form uses primitives, strings, decimal, DateTime, TimeSpan, Guid, DBNull or
 * arrays of these.
 */
namespace Messages
{
    using System;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Collections.Generic;
    using System.IO;

    using Cynotor.Ng.Messaging;

    public class CrystalReportServerMessage : CMessage
    {
        /// <summary>
        /// Implicit values run from CreateCrystalReport 0 to DeleteReportFile 8, so a member
        /// inserted mid-list would renumber every later operation.
        /// </summary>
        public enum EMessageType
        {
            CreateCrystalReport,
            GetReportConfig,
            CreateCrystalReportByUID,
            RetrieveCrystalReportByUID,
            SetReportConfig,
            DeleteReportConfig,
            DownloadReportFile,
            UploadReportFile,
            DeleteReportFile,
        }

        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>();
        }

        public enum EFileType
        {
            PDF,
        }

        /// <summary>
        /// The Category fields below are CIntField, not enum fields, so they can carry codes
        /// outside this list; only the listed ones, such as 999 for TestCategory, have names here.
        /// </summary>
        public enum EReportCategory
        {
            Unknown = 0,
            Order = 1,
            Voorraad = 2,
            Invoice = 3,
            OrderDelivery = 4,
            Shipment = 5,
            Purchase = 6,
            TestCategory = 999
        }

        public class CrystalReportInfo : CIE
        {
            public CIntField ReportId = new CIntField();
            public CInt64Field CustomerId = new CInt64Field();
            public CIntField Category = new CIntField();
            public CEnumField<EFileType> RequestType = new CEnumField<EFileType>();

        }

        public class CrystalReportParameter : CIE
        {
            public CStringField Key = new CStringField();
            public CBinaryField Object = new CBinaryField();
        }

        public class CrystalReportAccount : CIE
        {
            public CStringField FirstName = new CStringField();
            public CStringField LastName = new CStringField();
        }

        public class CrystalReportFile : CIE
        {
            public CBinaryField File = new CBinaryField();
            public CEnumField<EFileType> FileType = new CEnumField<EFileType>();
            public CStringField FileName = new CStringField();
        }

        public class Result : CIE
        {
            public CBoolField Success = new CBoolField();
            public CStringField Description = new CStringField();
        }

        public class CrystalReportConfigurationGet : CIE
        {
            public CBoolField All = new CBoolField();
            public CIntField Category = new CIntField();
            public CInt64Field CustomerId = new CInt64Field();
        }

        public class ReportConfig : CIE
        {
            public CIntField ReportId = new CIntField();
            public CIntField Category = new CIntField();
            public CInt64Field CustomerId = new CInt64Field();
            public CStringField ReportFileName = new CStringField();
            public CStringField ReportDescription = new CStringField();
        }
        
        public class CrystalReportConfigurationRecords : CIE
        {
            public CIEArray<ReportConfig> ReportConfigs = new CIEArray<ReportConfig>();
        }

        public class UploadFile : CIE
        {
            public CIntField ReportId = new CIntField();
            public CStringField FileName = new CStringField();
            public CStringField FileDescription = new CStringField();
            public CBinaryField File = new CBinaryField();
        }

        public class DownloadFile : CIE
        {
            public CStringField FileName = new CStringField();
            public CBinaryField File = new CBinaryField();
        }

        public class MessageHash : CIE
        {
            public CInt64Field Hash = new CInt64Field();
        }

        /// <summary>
        /// Acts as an allow-list during deserialization: each type named in the stream is resolved
        /// and checked, and a disallowed type stops deserialization with an exception.
        /// </summary>
        private sealed class ParameterTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing false makes GetType return null for an unknown type instead of throwing,
                // so unknown and disallowed types both end in the same SerializationException.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are checked by element type, recursively. int[][] passes via int[] to
                // int, while object[] fails because object is not in the list.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                // IsPrimitive covers bool, char, the integer and floating-point types, IntPtr and
                // UIntPtr, but not decimal, DateTime or string, which is why those are listed one
                // by one.
                return type.IsPrimitive
                    || type == typeof(string)
                    || type == typeof(decimal)
                    || type == typeof(DateTime)
                    || type == typeof(TimeSpan)
                    || type == typeof(Guid)
                    || type == typeof(DBNull);
            }
        }

        public MessageType ieMessageType = new MessageType();
        public CrystalReportInfo ieCrystalReportInfo = new CrystalReportInfo();
        public CIEArray<CrystalReportParameter> ieCrystalReportParameters = new CIEArray<CrystalReportParameter>();
        public CrystalReportAccount ieCrystalReportAccount = new CrystalReportAccount();
        public CrystalReportFile ieCrystalReportFile = new CrystalReportFile();
        public Result ieResult = new Result();
        public CrystalReportConfigurationGet ieCrystalReportConfigurationGet = new CrystalReportConfigurationGet();
        public CrystalReportConfigurationRecords ieCrystalReportConfigurationRecords = new CrystalReportConfigurationRecords();
        public UploadFile ieUploadFile = new UploadFile();
        public DownloadFile IeDownloadFile = new DownloadFile();
        public MessageHash ieMessageHash = new MessageHash();

        public void AddCrystalReportParameter(string key, object value)
        {
            // A null or empty key, or a null value below, is dropped without error, so the caller
            // gets no signal that nothing was added.
            if (key == null || key == string.Empty)
            {
                return;
            }

            if (value == null)
            {
                return;
            }

            CrystalReportParameter ParVal = new CrystalReportParameter();
            // The element is marked present before it is added, because GetParameters returns null
            // for the whole set if any element is not present.
            ParVal.Present = true;
            ParVal.Key.Value = key;
            // Serialization runs before the array is touched. If the value's type cannot be
            // serialized, the exception reaches the caller and the array is left unchanged.
            ParVal.Object.Value = ObjectToByteArray(value);

            // A missing or not-present array is replaced with a new one, so any elements it held
            // are discarded before this one is appended.
            if (ieCrystalReportParameters == null || ieCrystalReportParameters.Present == false)
            {
                ieCrystalReportParameters = new CIEArray<CrystalReportParameter>();
            }

            // Duplicate keys are appended without a check; GetParameters then returns null,
            // because Dictionary.Add throws on the second one.
            ieCrystalReportParameters.Add(ParVal);
        }

        public Dictionary<string, object> GetParameters()
        {
            // Returns null both when there are no parameters and on any failure below, so a caller
            // cannot tell an empty set from a bad one.
            if (ieCrystalReportParameters == null
                || ieCrystalReportParameters.Present == false
                || ieCrystalReportParameters.Count == 0)
            {
                return null;
            }

            Dictionary<string, object> Parameters = new Dictionary<string, object>();

            foreach (CrystalReportParameter ParVal in ieCrystalReportParameters)
            {
                // One non-present element fails the whole set instead of being skipped.
                if (!ParVal.Present)
                {
                    return null;
                }

                try
                {
                    // Any exception is caught and turns the whole result into null, with no
                    // partial dictionary. Causes include a duplicate or null key, a null byte
                    // array, or a type the binder rejects.
                    Parameters.Add(ParVal.Key.Value, ByteArrayToObject(ParVal.Object.Value));
                }
                catch
                {
                    return null;
                }
            }

            return Parameters;
        }

        private byte[] ObjectToByteArray(object obj)
        {
            BinaryFormatter bf = new BinaryFormatter();

            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                // ToArray copies only the bytes written, not the stream's spare capacity.
                return ms.ToArray();
            }
        }

        // Convert a byte array to an Object
        private object ByteArrayToObject(byte[] arrBytes)
        {
            using (var memStream = new MemoryStream())
            {
                var binForm = new BinaryFormatter();
                // The binder must be set before Deserialize runs. Any type outside
                // ParameterTypeBinder's list then throws a SerializationException, which
                // GetParameters catches.
                binForm.Binder = new ParameterTypeBinder();
                memStream.Write(arrBytes, 0, arrBytes.Length);
                // Write leaves the position at the end, so the seek back to 0 is needed; without
                // it Deserialize would find no data and throw.
                memStream.Seek(0, SeekOrigin.Begin);
                var obj = binForm.Deserialize(memStream);

                return obj;
            }
        }
    }
}
