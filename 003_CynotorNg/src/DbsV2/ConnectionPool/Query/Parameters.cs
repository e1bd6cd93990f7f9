/*
 * Describes one query parameter as a set of readonly fields: database type, value, optional name,
 * an encryption flag with its key, and array length, precision and scale. ParameterBinding does
 * all the work in its constructor. Each subclass only fixes the DbType that matches the CLR type
 * it accepts and forwards the value and name, so callers pick a database type by choosing a class
 * or overload.
 */
using System;
using System.Security;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query
{
    public class ParameterBinding
    {
        public readonly System.Data.DbType Type;
        public readonly string Name;
        public readonly object Value;
        public readonly bool Encrypted;
        public readonly SecureString DecriptionKey;
        public readonly int? ArrayLength;
        public readonly byte? Precision;
        public readonly byte? Scale;

        public ParameterBinding(System.Data.DbType type,
                                object value,
                                string name = null,
                                bool encrypted = false,
                                SecureString decryptionKey = null,
                                int? arrayLength = null, // only required for DbType.Binary arrays
                                byte? precision = null,
            // just for DbType.Decimal
                                byte? scale = null)
        {
            Type = type;
            Name = name;
            Value = value;
            Encrypted = encrypted;
            DecriptionKey = decryptionKey;
            Precision = precision;
            Scale = scale;
            // Binary keeps only an explicit arrayLength. For any other type, an array value given
            // without one gets its element count. For example, an Int32 binding whose value is new
            // int[5] gets ArrayLength 5, while a Binary byte[] without arrayLength stays null.
            if (Type == System.Data.DbType.Binary)
                ArrayLength = arrayLength;
            else
                ArrayLength = (arrayLength == null && Value is System.Array) ? ((System.Array)Value).Length : arrayLength;
        }
    }

    public class ParameterBindingUtcNow : ParameterBinding
    {
        /// <summary>
        /// DateTime.UtcNow is read once, when the binding is constructed, so the value is fixed at
        /// that moment and not when the query runs.
        /// </summary>
        public ParameterBindingUtcNow() : base(System.Data.DbType.DateTime, DateTime.UtcNow) { }
        public ParameterBindingUtcNow(string Name) : base(System.Data.DbType.DateTime, DateTime.UtcNow, Name) { }
    }

    public class ParameterBindingNow : ParameterBinding
    {
        /// <summary>
        /// Same as the UTC variant but with local time, also captured at construction.
        /// </summary>
        public ParameterBindingNow() : base(System.Data.DbType.DateTime, DateTime.Now) { }
        public ParameterBindingNow(string Name) : base(System.Data.DbType.DateTime, DateTime.Now, Name) { }
    }

    public class ParameterBindingTimeStamp : ParameterBinding
    {
        /// <summary>
        /// Binds the given DateTime as DbType.DateTime; ParameterBindingDate binds the same CLR
        /// type as DbType.Date.
        /// </summary>
        public ParameterBindingTimeStamp(DateTime dateTimeValue, string name = null) : base(System.Data.DbType.DateTime, dateTimeValue, name) { }
    }

    public class ParameterBindingDate : ParameterBinding
    {
        public ParameterBindingDate(DateTime dateValue, string name = null) : base(System.Data.DbType.Date, dateValue, name) { }
    }
    public class ParameterBindingTime : ParameterBinding
    {
        public ParameterBindingTime(TimeSpan value, string name = null) : base(System.Data.DbType.Time, value, name) { }
    }

    public class ParameterBindingInteger : ParameterBinding
    {
        /// <summary>
        /// Overload resolution picks the DbType: a short argument binds Int16, an int binds Int32
        /// and a long binds Int64. A plain integer literal resolves to the Int32 overload.
        /// </summary>
        public ParameterBindingInteger(Int16 value, string name = null) : base(System.Data.DbType.Int16, value, name) { }
        public ParameterBindingInteger(Int32 value, string name = null) : base(System.Data.DbType.Int32, value, name) { }
        public ParameterBindingInteger(Int64 value, string name = null) : base(System.Data.DbType.Int64, value, name) { }
    }

    public class ParameterBindingNumber : ParameterBinding
    {
        public ParameterBindingNumber(float value, string name = null) : base(System.Data.DbType.Single, value, name) { }
        public ParameterBindingNumber(double value, string name = null) : base(System.Data.DbType.Double, value, name) { }
        /// <summary>
        /// Only the decimal overload forwards precision and scale. Encryption stays off, and
        /// arrayLength is null, so the base leaves ArrayLength null for a non-array decimal.
        /// </summary>
        public ParameterBindingNumber(decimal value, string name = null, byte? precision = null, byte? scale = null) : base(System.Data.DbType.Decimal, value, name, false, null, null, precision, scale) { }
    }

    public class ParameterBindingString : ParameterBinding
    {
        // The purpose of the string parameter class is to accept a maximum length and to truncate strings (value) that are longer than that.
        public ParameterBindingString(string value, string name = null) : base(System.Data.DbType.String, value, name) { }
        /// <summary>
        /// The value is shortened by Truncate before it reaches the base constructor, so Value
        /// holds the shortened string, not the original.
        /// </summary>
        public ParameterBindingString(string value, Int16 length, string name = null) : base(System.Data.DbType.String, value.Truncate(length), name) { }
    }

    public class ParameterBindingBuffer : ParameterBinding
    {
        /// <summary>
        /// As a Binary binding with no arrayLength argument, ArrayLength stays null even though the
        /// value is a byte array.
        /// </summary>
        public ParameterBindingBuffer(byte[] value, string name = null) : base(System.Data.DbType.Binary, value, name) { }
    }
}
