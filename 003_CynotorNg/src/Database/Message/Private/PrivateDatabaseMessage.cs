/*
 * Defines the database request and response message as a shared singleton of information elements
 * and converts query results between DataTable rows and a column-wise transfer layout. Each result
 * column is a ColumnData holding its name, an EColumnType, one null flag per row, and one value
 * per row in the typed array that type uses. Integers share arrRowBigInt and double and decimal
 * share arrRowDecimal. ClearMessageAndFillQueryResultFromDataTable writes this layout.
 * ToSystemDataDbType, ToSystemType and GetDataObject read it back per column and row index.
 */
namespace Cynotor.Ng.Database.Message.Private
{
    using System;
    using System.Data;
    using Messaging;

    /// <summary>
    /// Database user application communication message.
    /// </summary>
    public class PrivateDatabaseMessage : CMessage
    {
        /// <summary>
        /// The pre-allocated message singleton.
        /// </summary>
        private static PrivateDatabaseMessage _instance = new PrivateDatabaseMessage();
        /// <summary>
        /// The beginning of a database transaction.
        /// </summary>
        public CIEArray<NonQuery> ieTransaction;
        /// <summary>
        /// The information elements defining a query.
        /// </summary>
        public Query ieQuery;
        /// <summary>
        /// The query result information element.
        /// </summary>
        public QueryResult ieQueryResult;
        /// <summary>
        /// The query result in case of an error.
        /// </summary>
        public QueryResultError ieQueryResultError;
        /// <summary>
        /// Any kind of query that is risk-prone to corrupt the database, for example deleting tables.
        /// </summary>
        public SandBoxAction ieSandBoxAction;
        /// <summary>
        /// Not Bulkable flag.
        /// </summary>
        public NotBulkable ieNotBulkable;
        /// <summary>
        /// Ignore duplicate flag.
        /// </summary>
        public IgnoreDuplicate ieIgnoreDuplicate;
        /// <summary>
        /// Client ID.
        /// </summary>
        public ClientIdentification ieClientIdentification;

        /// <summary>
        /// A query supported.
        /// </summary>
        public class NonQuery : CIE
        {
            /// <summary>
            /// The query string.
            /// </summary>
            public CStringField sQuery;
            /// <summary>
            /// The parameter table.
            /// </summary>
            public CIEArray<ColumnData> arrParameterTable;
        }

        /// <summary>
        /// The different basic database column types.
        /// </summary>
        public enum EColumnType
        {
            /// <summary>
            /// A string.
            /// </summary>
            ctString = 1,
            /// <summary>
            /// A small integer. 
            /// </summary>
            ctSmallInt = 2,
            /// <summary>
            /// A normal integer.
            /// </summary>
            ctInt = 3,
            /// <summary>
            /// A long integer.
            /// </summary>
            ctBigInt = 4,
            /// <summary>
            /// Date and Time.
            /// </summary>
            ctTimestamp = 5,
            /// <summary>
            /// Only time.
            /// </summary>
            ctTime = 6,
            /// <summary>
            /// Only date.
            /// </summary>
            ctDate = 7,
            /// <summary>
            /// Floating point data type.
            /// </summary>
            ctDouble = 8,
            /// <summary>
            /// Binary data.
            /// </summary>
            ctBinary = 9,
            /// <summary>
            /// A tiny integer. 
            /// </summary>
            ctTinyInt = 10,
            /// <summary>
            /// A floating point decimal number.
            /// </summary>
            ctDecimal = 11,
        }

        /// <summary>
        /// Column data (structure for transfer).
        /// </summary>
        public class ColumnData : CIE
        {
            /// <summary>
            /// Column Name or Parameter Name.
            /// </summary>
            public CStringField sColumnOrParameterName;
            /// <summary>
            /// The column data type.
            /// </summary>
            public CEnumField<EColumnType> eColumnType;
            /// <summary>
            /// Is the row value null.
            /// </summary>
            public CFieldArray<CBoolField> arrRowIsNullValue;
            /// <summary>
            /// String row value.
            /// </summary>
            public CFieldArray<CStringField> arrRowString;
            /// <summary>
            /// Longint row value.
            /// </summary>
            public CFieldArray<CInt64Field> arrRowBigInt;
            /// <summary>
            /// Datetime row value.
            /// </summary>
            public CFieldArray<CDateTimeField> arrRowDateTime;
            /// <summary>
            /// Date row value.
            /// </summary>
            public CFieldArray<CDateField> arrRowDate;
            /// <summary>
            /// Decimal row value.
            /// </summary>
            public CFieldArray<CDecimalField> arrRowDecimal;
            /// <summary>
            /// Binary row value.
            /// </summary>
            public CFieldArray<CBinaryField> arrRowBinary;
            /// <summary>
            /// Truncate length or Millisecond value.
            /// </summary>
            public CFieldArray<CIntField> arrRowTruncateLengthOrMilliSeconds;
        }

        /// <summary>
        /// A query command.
        /// </summary>
        public class Query : CIE
        {
            /// <summary>
            /// The query string.
            /// </summary>
            public CStringField sQuery;
            /// <summary>
            /// The parameter table.
            /// </summary>
            public CIEArray<ColumnData> arrParameterTable;
        }

        /// <summary>
        /// A query result.
        /// </summary>
        public class QueryResult : CIE
        {
            /// <summary>
            /// Rows. 
            /// </summary>
            public CIEArray<ColumnData> arrResultData;
            /// <summary>
            /// Number of result rows.
            /// </summary>
            public CIntField iNrOfRowsPresent;
        }

        /// <summary>
        /// A query result error.
        /// </summary>
        public class QueryResultError : CIE
        {
            /// <summary>
            /// The error description.
            /// </summary>
            public CStringField sErrorDescription;
        }

        /// <summary>
        /// This information element signalizes that the query is a sandbox query.
        /// </summary>
        public class SandBoxAction : CIE
        {
        }

        /// <summary>
        /// An NotBulkable flag.
        /// </summary>
        public class NotBulkable : CIE
        {
        }

        /// <summary>
        /// An IgnoreDuplicate flag.
        /// </summary>
        public class IgnoreDuplicate : CIE
        {
        }

        /// <summary>
        /// An client identification.
        /// </summary>
        public class ClientIdentification : CIE
        {
            /// <summary>
            /// Client identification string.
            /// </summary>
            public CStringField sClientIdentification;
            /// <summary>
            /// Client application name.
            /// </summary>
            public CStringField sClientProcessName;
        }

        /// <summary>
        /// Access to the one and only instance.
        /// </summary>
        public static PrivateDatabaseMessage Instance
        {
            get
            {
                // Every caller gets this same object, so filling it for one message overwrites the
                // previous contents.
                return _instance;
            }
        }

        #region utilities

        /// <summary>
        /// Convert a DataTable into a transfer message.
        /// </summary>
        public void ClearMessageAndFillQueryResultFromDataTable(DataTable table)
        {
            // Wipes every element, including any transaction or query, before the result is
            // written.
            Clear();
            ieQueryResult.Present = true;
            // The row count is stored even when it is zero.
            ieQueryResult.iNrOfRowsPresent = table.Rows.Count;
            if (table.Rows.Count == 0)
            {
                // An empty table returns with no column entries at all, so column names and types
                // are not sent for empty results.
                return;
            }
            // The first pass creates one ColumnData per table column, in table order. The second
            // pass relies on that order.
            foreach (DataColumn dataColumn in table.Columns)
            {
                ColumnData column = new ColumnData();
                column.Present = true;
                column.sColumnOrParameterName = dataColumn.ColumnName;
                ieQueryResult.arrResultData.Add(column);
                // Types are matched by full name. Any type not listed here, for example Boolean,
                // Guid or Single, falls through to ctString. No column is ever given ctDate by
                // this method.
                if (dataColumn.DataType.FullName == "System.DateTime")
                {
                    column.eColumnType = EColumnType.ctTimestamp;
                }
                else
                if (dataColumn.DataType.FullName == "System.Byte[]")
                {
                    column.eColumnType = EColumnType.ctBinary;
                }
                else
                if (dataColumn.DataType.FullName == "System.TimeSpan")
                {
                    // A TimeSpan column becomes ctTime and is stored in the same DateTime-shaped
                    // array as timestamps.
                    column.eColumnType = EColumnType.ctTime;
                }
                else
                if (dataColumn.DataType.FullName == "System.Int16")
                {
                    // Int16, Byte, Int32 and Int64 columns are all stored as 64-bit values in
                    // arrRowBigInt. Only eColumnType records the original width.
                    column.eColumnType = EColumnType.ctSmallInt;
                }
                else
                if (dataColumn.DataType.FullName == "System.Byte")
                {
                    column.eColumnType = EColumnType.ctTinyInt;
                }
                else
                if (dataColumn.DataType.FullName == "System.Int32")
                {
                    column.eColumnType = EColumnType.ctInt;
                }
                else
                if (dataColumn.DataType.FullName == "System.Int64")
                {
                    column.eColumnType = EColumnType.ctBigInt;
                }
                else
                if (dataColumn.DataType.FullName == "System.Decimal")
                {
                    column.eColumnType = EColumnType.ctDecimal;
                }
                else
                if (dataColumn.DataType.FullName == "System.Double")
                {
                    // Double columns share arrRowDecimal with decimal columns and are converted on
                    // write.
                    column.eColumnType = EColumnType.ctDouble;
                }
                else
                {
                    column.eColumnType = EColumnType.ctString;
                }
            }

            // The second pass goes row by row, and within a row it goes column by column. i is the
            // position of the current column in row.ItemArray.
            foreach (DataRow row in table.Rows)
            {
                // i restarts for each row because arrResultData lists the columns in the same
                // order as table.Columns.
                int i = 0;
                foreach (ColumnData column in ieQueryResult.arrResultData)
                {
                    EColumnType eColumnType = column.eColumnType;
                    switch (eColumnType)
                    {
                    case EColumnType.ctBinary:
                        {
                            // The value field and the null flag are added before the null test, so
                            // a null row still gets an empty placeholder and every array keeps one
                            // entry per row. For an int column with rows 5, NULL, 7, arrRowBigInt
                            // has three entries and arrRowIsNullValue is false, true, false, so
                            // row 1 reads back as null.
                            CBinaryField field = new CBinaryField();
                            column.arrRowBinary.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // The cast matches the column type that selected ctBinary.
                                field.Value = (byte[])row.ItemArray[i];
                            }
                            break;
                        }
                    case EColumnType.ctString:
                        {
                            CStringField field = new CStringField();
                            column.arrRowString.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // Non-string values that fell into the string default, for example
                                // a bool column, are sent as their string form.
                                field.Value = Convert.ToString(row.ItemArray[i]);
                            }
                            break;
                        }
                    case EColumnType.ctTime:
                        {
                            CDateTimeField field = new CDateTimeField();
                            column.arrRowDateTime.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // Only the hour, minute and second parts are copied; days and
                                // fractions are dropped. For example, 1.02:03:04.500 is stored as
                                // 2, 3, 4 and reads back as 02:03:04.
                                TimeSpan span = (TimeSpan)row.ItemArray[i];
                                field.Day = 0;
                                field.Month = 0;
                                field.Day = 0;
                                field.Hour = span.Hours;
                                field.Minute = span.Minutes;
                                field.Second = span.Seconds;
                            }
                            break;
                        }
                    case EColumnType.ctTimestamp:
                        {
                            CDateTimeField field = new CDateTimeField();
                            column.arrRowDateTime.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // Each component is copied from year down to second. Milliseconds
                                // are not written, and arrRowTruncateLengthOrMilliSeconds is not
                                // filled here, so GetDataObject returns these values without
                                // milliseconds.
                                field.Second = ((DateTime)row.ItemArray[i]).Second;
                                field.Minute = ((DateTime)row.ItemArray[i]).Minute;
                                field.Hour = ((DateTime)row.ItemArray[i]).Hour;
                                field.Day = ((DateTime)row.ItemArray[i]).Day;
                                field.Month = ((DateTime)row.ItemArray[i]).Month;
                                field.Year = ((DateTime)row.ItemArray[i]).Year;
                            }
                            break;
                        }
                    case EColumnType.ctSmallInt:
                        {
                            CInt64Field field = new CInt64Field();
                            column.arrRowBigInt.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // Convert.ToInt64 widens the Int16 to fit the shared 64-bit array.
                                field.Value = Convert.ToInt64(row.ItemArray[i]);
                            }
                            break;
                        }
                    case EColumnType.ctTinyInt:
                        {
                            CInt64Field field = new CInt64Field();
                            column.arrRowBigInt.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // A Byte column is widened the same way and narrowed again by
                                // Convert.ToByte on read.
                                field.Value = Convert.ToInt64(row.ItemArray[i]);
                            }
                            break;
                        }
                    case EColumnType.ctInt:
                        {
                            CInt64Field field = new CInt64Field();
                            column.arrRowBigInt.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // An Int32 widens without loss. GetDataObject narrows it back with
                                // Convert.ToInt32.
                                field.Value = Convert.ToInt64(row.ItemArray[i]);
                            }
                            break;
                        }
                    case EColumnType.ctBigInt:
                        {
                            CInt64Field field = new CInt64Field();
                            column.arrRowBigInt.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // The direct unboxing cast needs a boxed Int64, which the
                                // System.Int64 column type ensures.
                                field.Value = (long)row.ItemArray[i];
                            }
                            break;
                        }
                    case EColumnType.ctDouble:
                        {
                            CDecimalField field = new CDecimalField();
                            column.arrRowDecimal.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // Convert.ToDecimal rounds a double to at most 15 significant
                                // digits. It throws OverflowException for NaN, infinity or values
                                // beyond the decimal range, which aborts the whole fill.
                                field.Value = Convert.ToDecimal(row.ItemArray[i]);
                            }
                            break;
                        }
                    case EColumnType.ctDecimal:
                        {
                            CDecimalField field = new CDecimalField();
                            column.arrRowDecimal.Add(field);
                            CBoolField isNull = new CBoolField();
                            column.arrRowIsNullValue.Add(isNull);
                            if (row.ItemArray[i] is DBNull)
                            {
                                isNull.Value = true;
                            }
                            else
                            {
                                isNull.Value = false;
                                // The direct cast unboxes the System.Decimal value from the
                                // column.
                                field.Value = (decimal)row.ItemArray[i];
                            }
                            break;
                        }
                    }
                    // Every type assigned in the first pass has a case above, so each column adds
                    // exactly one entry per row before i moves on.
                    i++;
                }
            }
        }

        /// <summary>
        /// Get the database type of a ColumnData.
        /// </summary>
        public static System.Data.DbType ToSystemDataDbType(ColumnData column)
        {
            // Maps the transfer type to a DbType. ctDouble maps to Double even though its values
            // travel in the decimal array. Values not in the enum give Object.
            switch (column.eColumnType.Value)
            {
            case EColumnType.ctString:
                return System.Data.DbType.String;
            case EColumnType.ctSmallInt:
                return System.Data.DbType.Int16;
            case EColumnType.ctInt:
                return System.Data.DbType.Int32;
            case EColumnType.ctBigInt:
                return System.Data.DbType.Int64;
            case EColumnType.ctTimestamp:
                return System.Data.DbType.DateTime;
            case EColumnType.ctTime:
                // Time maps to DbType.Time, in line with the TimeSpan that GetDataObject returns
                // for this type.
                return System.Data.DbType.Time;
            case EColumnType.ctDate:
                return System.Data.DbType.Date;
            case EColumnType.ctDouble:
                return System.Data.DbType.Double;
            case EColumnType.ctBinary:
                return System.Data.DbType.Binary;
            case EColumnType.ctTinyInt:
                return System.Data.DbType.Byte;
            case EColumnType.ctDecimal:
                return System.Data.DbType.Decimal;
            default:
                return System.Data.DbType.Object;
            }
        }

        /// <summary>
        /// Get the system type of a ColumnData.
        /// </summary>
        public static Type ToSystemType(ColumnData column)
        {
            // Gives the CLR type for each transfer type. ctTimestamp and ctDate both map to
            // DateTime, and ctDouble maps to double even though its values travel as decimals.
            switch (column.eColumnType.Value)
            {
            case EColumnType.ctString:
                return typeof(String);
            case EColumnType.ctSmallInt:
                return typeof(Int16);
            case EColumnType.ctInt:
                return typeof(Int32);
            case EColumnType.ctBigInt:
                return typeof(Int64);
            case EColumnType.ctTimestamp:
                return typeof(DateTime);
            case EColumnType.ctTime:
                // Time maps to TimeSpan, matching what GetDataObject returns for ctTime.
                return typeof(TimeSpan);
            case EColumnType.ctDate:
                return typeof(DateTime);
            case EColumnType.ctDouble:
                return typeof(double);
            case EColumnType.ctBinary:
                return typeof(byte[]);
            case EColumnType.ctTinyInt:
                return typeof(byte);
            case EColumnType.ctDecimal:
                return typeof(decimal);
            default:
                // Values outside the enum map to object. GetDataObject then reads them from the
                // string array.
                return typeof(object);
            }
        }

        /// <summary>
        /// Get a value from a ColumnData.
        /// </summary>
        public static object GetDataObject(ColumnData column, int iIndex)
        {
            // The null flag is checked before the type switch, so null rows never touch the typed
            // arrays. iIndex must be below the number of rows stored in the column.
            if ((bool)column.arrRowIsNullValue[iIndex])
            {
                return null;
            }
            switch (column.eColumnType.Value)
            {
            case EColumnType.ctString:
                {
                    // Strings are stored as they are, including the string form of types that fell
                    // into the ctString default when the result was filled.
                    return column.arrRowString[iIndex].Value;
                }
            case EColumnType.ctSmallInt:
                {
                    // Convert.ToInt16 throws OverflowException if the stored 64-bit value does not
                    // fit, for example 40000.
                    return System.Convert.ToInt16(column.arrRowBigInt[iIndex].Value);
                }
            case EColumnType.ctInt:
                {
                    // Convert.ToInt32 narrows the shared 64-bit value and throws OverflowException
                    // if it is outside the Int32 range.
                    return System.Convert.ToInt32(column.arrRowBigInt[iIndex].Value);
                }
            case EColumnType.ctBigInt:
                {
                    // Returns the stored long unchanged.
                    return column.arrRowBigInt[iIndex].Value;
                }
            case EColumnType.ctTinyInt:
                {
                    // Convert.ToByte throws OverflowException for stored values outside 0 to 255.
                    return System.Convert.ToByte(column.arrRowBigInt[iIndex].Value);
                }
            case EColumnType.ctTimestamp:
                {
                    DateTime dt;
                    // The DateTime constructor throws ArgumentOutOfRangeException if the stored
                    // components do not form a valid date and time. Values written by the fill
                    // method always come from a real DateTime.
                    dt = new DateTime(column.arrRowDateTime[iIndex].Year, column.arrRowDateTime[iIndex].Month, column.arrRowDateTime[iIndex].Day, column.arrRowDateTime[iIndex].Hour, column.arrRowDateTime[iIndex].Minute, column.arrRowDateTime[iIndex].Second);
                    // Milliseconds are optional. They are added only when the per-row array has an
                    // entry at iIndex, so a Count of 3 covers rows 0 to 2.
                    if (column.arrRowTruncateLengthOrMilliSeconds.Count > iIndex)
                    {
                        return dt.AddMilliseconds((Int64)column.arrRowTruncateLengthOrMilliSeconds[iIndex].Value);
                    }
                    return dt;
                }
            case EColumnType.ctTime:
                {
                    // Rebuilt from hour, minute and second only, so the result is always below one
                    // day.
                    return new TimeSpan(column.arrRowDateTime[iIndex].Hour, column.arrRowDateTime[iIndex].Minute, column.arrRowDateTime[iIndex].Second);
                }
            case EColumnType.ctDate:
                {
                    // Dates are read from arrRowDate and set to midnight. The fill method never
                    // writes this array.
                    return new System.DateTime(column.arrRowDate[iIndex].Year, column.arrRowDate[iIndex].Month, column.arrRowDate[iIndex].Day, 0, 0, 0);
                }
            case EColumnType.ctDouble:
                {
                    // Converts the stored decimal back to the double that ctDouble stands for.
                    return System.Convert.ToDouble(column.arrRowDecimal[iIndex].Value);
                }
            case EColumnType.ctDecimal:
                {
                    // Decimal values are returned as they were stored.
                    return column.arrRowDecimal[iIndex].Value;
                }
            case EColumnType.ctBinary:
                {
                    return column.arrRowBinary[iIndex].Value;
                }
            }
            // A type value with no case above reads the string array, just as ToSystemDataDbType
            // and ToSystemType fall back to Object.
            return column.arrRowString[iIndex].Value;
        }

        #endregion
    }
}
