using Hyper.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using Cynotor.Ng.Encryption.Md5.Private;
using Cynotor.Ng.Messaging.Private;

namespace Cynotor.Ng.Messaging
{
    [JsonConverter(typeof(CynotorMessagingJsonConverter))]
    public abstract class CIE : IIE, IClearable, IToStringable
    {
        private static Dictionary<Type, bool> HyperTypeRegisteredDictionary = new Dictionary<Type, bool>();

        private string _Name { get; set; }
        private byte _Version;
        byte[] IIE.IEHashBytes => m_HashBytes;
        private long m_HashNumber = 0;
        long IIE.IEHashNumber => m_HashNumber;
        private byte[] m_HashBytes = new byte[8];

        /// <summary>
        /// Reflects over the concrete type once per instance to build the member tables used by
        /// Encode, Decode, JSON and ToString. Order comes from reflection, and both sides must
        /// agree on it, because the binary form holds no member names.
        /// </summary>
        public CIE()
        {
            _Version = 1;
            var ThisType = GetType();

            // Only direct subclasses are registered with HyperTypeDescriptionProvider. The
            // dictionary and lock make sure each type is added once, even when instances are built
            // on several threads.
            if ((ThisType.BaseType == typeof(CIE)))
            {
                //	We want the Hyper TypeDescriptor to treat us like a custom type for the UI
                lock (HyperTypeRegisteredDictionary)
                {
                    if (!HyperTypeRegisteredDictionary.ContainsKey(ThisType))
                    {
                        HyperTypeRegisteredDictionary.Add(ThisType, true);
                        HyperTypeDescriptionProvider.Add(ThisType);
                    }
                }
            }

            //	Set up the fields in this IE
            m_cFieldList = new Dictionary<FieldInfo, bool>();
            m_cPropertyList = new Dictionary<PropertyDescriptor, bool>();
            m_cBackwardsCompatibleFieldList = new List<FieldInfo>();
            m_cBackwardsCompatiblePropertyList = new List<PropertyDescriptor>();
            foreach (var Fld in ThisType.GetFields())
            {

                // Only IField members and nested IEs take part in encoding; other public fields
                // are ignored.
                if ((typeof(IField).IsAssignableFrom(Fld.FieldType)) || (Fld.FieldType.BaseType == typeof(CIE)) || (typeof(IIE).IsAssignableFrom(Fld.FieldType)))
                {
                    //	Work out the maximum field name length
                    if (Fld.Name.Length > _MaxFieldNameLength)
                    {
                        _MaxFieldNameLength = Fld.Name.Length;
                    }
                    //	Does this field have the Backwards Compatible attribute on it?
                    if (Fld.GetCustomAttribute<BackwardsCompatibleAttribute>() != null)
                    {
                        // A single backwards compatible member switches the whole IE to version 0
                        // on the wire.
                        _Version = 0;
                        m_cFieldList.Add(Fld, true);
                        m_cBackwardsCompatibleFieldList.Add(Fld);
                    }
                    else
                    {
                        m_cFieldList.Add(Fld, false);
                    }
                }
            }

            foreach (PropertyDescriptor Prop in TypeDescriptor.GetProperties(ThisType))
            {
                var PDType = Prop.PropertyType;
                if (typeof(IField).IsAssignableFrom(PDType) || PDType.BaseType == typeof(CIE) || typeof(IIE).IsAssignableFrom(PDType))
                {
                    //	Work out the maximum field name length
                    if (Prop.Name.Length > _MaxFieldNameLength)
                    {
                        _MaxFieldNameLength = Prop.Name.Length;
                    }
                    //	Does this field have the Backwards Compatible attribute on it?
                    if (MessagingFunctions.GetAttribute<BackwardsCompatibleAttribute>(Prop) != null)
                    {
                        _Version = 0;
                        m_cPropertyList.Add(Prop, true);
                        m_cBackwardsCompatiblePropertyList.Add(Prop);
                    }
                    else
                    {
                        m_cPropertyList.Add(Prop, false);
                    }
                }
            }

            //	Fields and properties can't be combined as the way we encode by index number would not work.

            //	Can't mix and match
            if ((m_cFieldList.Count > 0) && (m_cPropertyList.Count > 0))
            {
                throw new Exception("All fields in an IE must all either be fields or properties. Combinations are not possible.");
            }

            _Name = this.GetType().Name;

            // The hash depends only on the class name, so renaming a class changes its identity
            // while moving it to another namespace does not. The bytes hold the same 64-bit value,
            // big-endian.
            var u = Md5Implementation.Instance.Get(_Name).UHash1;
            this.m_HashNumber = (long)u;
            this.m_HashBytes[0] = (byte)(u >> 56);
            this.m_HashBytes[1] = (byte)(u >> 48);
            this.m_HashBytes[2] = (byte)(u >> 40);
            this.m_HashBytes[3] = (byte)(u >> 32);
            this.m_HashBytes[4] = (byte)(u >> 24);
            this.m_HashBytes[5] = (byte)(u >> 16);
            this.m_HashBytes[6] = (byte)(u >> 8);
            this.m_HashBytes[7] = (byte)(u & 0xFF);

            // Don't create the fields as soon as we call the constructor. Creating here may not be what you would expect when using a Web Service, for example.
            this.Present = false;
        }
        /// <summary>
        /// Setting Present to true creates any missing members. Setting it to false leaves existing
        /// members and their values in place.
        /// </summary>
        public Boolean Present
        {
            get
            {
                return _Present;
            }
            set
            {
                if (value)
                {
                    CreateFieldsIfNotYetCreated();
                }
                _Present = value;
            }
        }

        private bool _Present;
        internal int _MaxFieldNameLength;
        //	Create any fields which have not yet been created.
        internal void CreateFieldsIfNotYetCreated()
        {
            if (_FieldsHaveBeenCreated)
            {
                return;
            }
            _FieldsHaveBeenCreated = true;
            foreach (FieldInfo Fld in m_cFieldList.Keys)
            {
                object vFld = Fld.GetValue(this);
                if (vFld is null)
                {
                    vFld = Activator.CreateInstance(Fld.FieldType);
                    Fld.SetValue(this, vFld);
                }
            }
            foreach (PropertyDescriptor Prop in m_cPropertyList.Keys)
            {
                object pProp = Prop.GetValue(this);
                if (pProp is null)
                {
                    pProp = Activator.CreateInstance(Prop.PropertyType);
                    Prop.SetValue(this, pProp);
                }
            }
        }
        private bool _FieldsHaveBeenCreated = false;

        public override string ToString()
        {
            return _Name;
        }
        /// <summary>
        /// Writes nothing when not present. Each member goes on its own line, with names padded to
        /// the longest member name so that the "=" signs line up.
        /// </summary>
        public void ToString(ref System.Text.StringBuilder sb, int? index = null)
        {
            if (!Present)
            {
                return;
            }
            sb.Append("\r\n").Append(ToStringIndenter1.Indent);
            sb.Append(_Name);
            if (index != null)
            {
                sb.Append("[").Append(index.Value).Append("]");
            }

            // Indentation is a shared static level, so every Push must be matched by the Pop
            // below. A nested call that throws leaves the level raised for later output.
            ToStringIndenter1.Push();
            foreach (FieldInfo Fld in m_cFieldList.Keys)
            {
                object vFld = Fld.GetValue(this);
                if (vFld != null)
                {
                    if (vFld is IToStringable tsFld)
                    {
                        tsFld.ToString(ref sb);
                    }
                    else
                    {
                        sb.Append("\r\n").Append(ToStringIndenter1.Indent);

                        if (vFld.GetType() == typeof(CStringField))
                        {
                            // Multi-line strings are split so that each extra line is indented
                            // past the name column. For example, with a maximum name length of 8,
                            // a second line starts 8 spaces after the current indent.
                            string[] stButton = Regex.Split(vFld.ToString(), "\r\n|\r|\n");
                            sb.Append(Fld.Name.PadRight(_MaxFieldNameLength)).Append("= ").Append(stButton[0]);

                            for (int i = 1, loopTo = stButton.Length - 1; i <= loopTo; i++)
                            {
                                sb.Append("\r\n").Append(ToStringIndenter1.Indent).Append(string.Empty.PadLeft(_MaxFieldNameLength)).Append(stButton[i]);
                            }
                        }
                        else
                        {
                            sb.Append(Fld.Name.PadRight(_MaxFieldNameLength)).Append("= ").Append(vFld);
                        }
                    }
                }
            }
            foreach (PropertyDescriptor Prop in m_cPropertyList.Keys)
            {
                object pProp = Prop.GetValue(this);
                if (pProp != null)
                {
                    if (pProp is IToStringable tsProp)
                    {
                        tsProp.ToString(ref sb);
                    }
                    else
                    {
                        sb.Append("\r\n").Append(ToStringIndenter1.Indent);

                        if (pProp.GetType() == typeof(CStringField))
                        {
                            string[] stButton = Regex.Split(pProp.ToString(), "\r\n|\r|\n");
                            sb.Append(Prop.Name.PadRight(_MaxFieldNameLength)).Append("= ").Append(stButton[0]);
                            for (int i = 1, loopTo1 = stButton.Length - 1; i <= loopTo1; i++)
                            {
                                sb.Append("\r\n").Append(ToStringIndenter1.Indent).Append(string.Empty.PadLeft(_MaxFieldNameLength)).Append(stButton[i]);
                            }
                        }
                        else
                        {
                            sb.Append(Prop.Name.PadRight(_MaxFieldNameLength)).Append("= ").Append(pProp);
                        }
                    }
                }
            }
            ToStringIndenter1.Pop();
        }
        void IToStringable.ToString(ref System.Text.StringBuilder sb)
        {
            this.ToString(ref sb, null);
        }
        /// <summary>
        /// Clears every clearable member, then marks the IE absent. An IE that is already absent is
        /// left as it is.
        /// </summary>
        public void Clear()
        {
            if (Present == false)
            {
                // If there's nothing to clear, don't bother.
                return;
            }
            foreach (FieldInfo Fld in m_cFieldList.Keys)
            {
                if (Fld.GetValue(this) is IClearable icFld)
                {
                    icFld.Clear();
                }
            }
            foreach (PropertyDescriptor Prop in m_cPropertyList.Keys)
            {
                if (Prop.GetValue(this) is IClearable icProp)
                {
                    icProp.Clear();
                }
            }
            Present = false;
        }

        private Dictionary<FieldInfo, bool> m_cFieldList;
        private Dictionary<PropertyDescriptor, bool> m_cPropertyList;
        private List<FieldInfo> m_cBackwardsCompatibleFieldList;
        private List<PropertyDescriptor> m_cBackwardsCompatiblePropertyList;

        bool IIE.Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            // Encoding returns false instead of throwing when the buffer is too small. The caller
            // must be ready to discard a partly written buffer, because earlier bytes are not
            // rolled back.
            if ((aBuffer.Length < iBufferPos + 1))
            {
                return false;
            }
            int StartPos = iBufferPos;
            aBuffer[iBufferPos++] = _Version;
            foreach (var kvp in m_cFieldList)
            {
                object FldVal = kvp.Key.GetValue(this);
                if (!(FldVal is null))
                {
                    IField FieldValue = FldVal as IField;
                    IIE IEValue = FldVal as IIE;
                    if (!(FieldValue is null))
                    {
                        // A member marked true carries BackwardsCompatibleAttribute, so it is
                        // written in the older layout here and again in the current layout after
                        // the main members. It must implement IBackwardsCompatibleField, or this
                        // cast throws.
                        if (kvp.Value == true)
                        {
                            if (!((IBackwardsCompatibleField)FieldValue).EncodeBackwardsCompatible(ref aBuffer, ref iBufferPos))
                            {
                                return false;
                            }
                        }
                        else if (!(FieldValue.Encode(ref aBuffer, ref iBufferPos)))
                        {
                            return false;
                        }
                    }
                    if (!(IEValue is null))
                    {
                        if ((aBuffer.Length < iBufferPos + 1))
                        {
                            return false;
                        }
                        // A nested IE is written as one presence byte (1 or 0), then a 4-byte
                        // big-endian length and its body only when present. Decode reads it back
                        // in the same order.
                        aBuffer[iBufferPos] = (byte)((IEValue.Present) ? 1 : 0);
                        iBufferPos += 1;
                        if (IEValue.Present)
                        {
                            if ((aBuffer.Length < iBufferPos + 4))
                            {
                                return false;
                            }
                            // Four bytes are reserved for the length before the nested IE is
                            // encoded, and filled in afterwards once its size is known. For
                            // example, a 300-byte body writes 00 00 01 2C.
                            int sbBookmark = iBufferPos;
                            iBufferPos += 4;
                            int StartIe = iBufferPos;
                            if (!(IEValue.Encode(ref aBuffer, ref iBufferPos)))
                            {
                                return false;
                            }
                            int Size = iBufferPos - StartIe;
                            System.Buffer.SetByte(aBuffer, sbBookmark, (byte)(Size >> 24));
                            System.Buffer.SetByte(aBuffer, sbBookmark + 1, (byte)(Size >> 16));
                            System.Buffer.SetByte(aBuffer, sbBookmark + 2, (byte)(Size >> 8));
                            System.Buffer.SetByte(aBuffer, sbBookmark + 3, (byte)Size);
                        }
                    }
                }
            }
            foreach (var kvp in m_cPropertyList)
            {
                object PropVal = kvp.Key.GetValue(this);
                if (!(PropVal is null))
                {
                    IField FieldValue = PropVal as IField;
                    IIE IEValue = PropVal as IIE;
                    if (!(FieldValue is null))
                    {
                        if (kvp.Value == true)
                        {
                            if (!((IBackwardsCompatibleField)FieldValue).EncodeBackwardsCompatible(ref aBuffer, ref iBufferPos))
                            {
                                return false;
                            }
                        }
                        else if (!(FieldValue.Encode(ref aBuffer, ref iBufferPos)))
                        {
                            return false;
                        }
                    }
                    if (!(IEValue is null))
                    {
                        if ((aBuffer.Length < iBufferPos + 1))
                        {
                            return false;
                        }
                        aBuffer[iBufferPos] = (byte)((IEValue.Present) ? 1 : 0);
                        iBufferPos += 1;
                        if (IEValue.Present)
                        {
                            if ((aBuffer.Length < iBufferPos + 4))
                            {
                                return false;
                            }
                            int sbBookmark = iBufferPos;
                            iBufferPos += 4;
                            int StartIe = iBufferPos;
                            if (!(IEValue.Encode(ref aBuffer, ref iBufferPos)))
                            {
                                return false;
                            }
                            int Size = iBufferPos - StartIe;
                            System.Buffer.SetByte(aBuffer, sbBookmark, (byte)(Size >> 24));
                            System.Buffer.SetByte(aBuffer, sbBookmark + 1, (byte)(Size >> 16));
                            System.Buffer.SetByte(aBuffer, sbBookmark + 2, (byte)(Size >> 8));
                            System.Buffer.SetByte(aBuffer, sbBookmark + 3, (byte)Size);
                        }
                    }
                }
            }

            // The recorded length covers everything written so far for this IE, including the
            // version byte. The decoder uses it to find where the older section ends. The same
            // members are then written again with the ordinary Encode layout after it.
            if (m_cBackwardsCompatibleFieldList.Count > 0)
            {
                var BackwardsCompatibleLength = iBufferPos - StartPos;
                foreach (FieldInfo mbr in m_cBackwardsCompatibleFieldList)
                {
                    object fld = mbr.GetValue(this);
                    if (!(fld is null))
                    {
                        IField vFld = fld as IField;
                        if (!(vFld is null) && (!(vFld.Encode(ref aBuffer, ref iBufferPos))))
                        {
                            return false;
                        }
                    }
                }

                //	Write the length of the backwards compatible section of the encoded IE
                if ((aBuffer.Length < iBufferPos + 4))
                {
                    return false;
                }
                // The length goes last, big-endian, so the decoder can find it at the block's end
                // without knowing member sizes. The decoder only looks for it when the version
                // byte is 0.
                aBuffer[iBufferPos++] = (byte)(BackwardsCompatibleLength >> 24);
                aBuffer[iBufferPos++] = (byte)(BackwardsCompatibleLength >> 16);
                aBuffer[iBufferPos++] = (byte)(BackwardsCompatibleLength >> 8);
                aBuffer[iBufferPos++] = (byte)(BackwardsCompatibleLength & 0xFF);
            }

            if (m_cBackwardsCompatiblePropertyList.Count > 0)
            {
                var BackwardsCompatibleLength = iBufferPos - StartPos;
                foreach (PropertyDescriptor mbr in m_cBackwardsCompatiblePropertyList)
                {
                    object prop = mbr.GetValue(this);
                    if (!(prop is null))
                    {
                        IField vProp = prop as IField;
                        if (!(vProp is null) && (!(vProp.Encode(ref aBuffer, ref iBufferPos))))
                        {
                            return false;
                        }
                    }
                }

                //	Write the length of the backwards compatible section of the encoded IE
                if ((aBuffer.Length < iBufferPos + 4))
                {
                    return false;
                }
                aBuffer[iBufferPos++] = (byte)(BackwardsCompatibleLength >> 24);
                aBuffer[iBufferPos++] = (byte)(BackwardsCompatibleLength >> 16);
                aBuffer[iBufferPos++] = (byte)(BackwardsCompatibleLength >> 8);
                aBuffer[iBufferPos++] = (byte)(BackwardsCompatibleLength & 0xFF);
            }
            return true;
        }
        bool IIE.Decode(ref byte[] pbBuffer, ref int iBufferPos, int iSize)
        {
            // Members are created first so that the reflected values below are not null when they
            // are decoded or cleared.
            CreateFieldsIfNotYetCreated();
            // The range check is written as iBufferPos > Length - iSize so that adding the two
            // cannot overflow. An empty block (iSize 0) is rejected, because the version byte is
            // always present.
            if (iSize < 1 || iBufferPos < 0 || iBufferPos > pbBuffer.Length - iSize)
            {
                return false;
            }
            int orig_BufferPos = iBufferPos;
            int endPos = iBufferPos + iSize;
            int bwsize = 0;
            // The first byte is the writer's version: 1 for the current layout, 0 when the
            // writer's type had backwards compatible members.
            int InVersion = pbBuffer[iBufferPos++];
            bool HasBackwardsCompatibleMembers = m_cBackwardsCompatibleFieldList.Count > 0 || m_cBackwardsCompatiblePropertyList.Count > 0;
            if (InVersion == 0L && HasBackwardsCompatibleMembers)
            {
                if (iSize < 5)
                {
                    return false;
                }
                // In version 0 the last four bytes of the block hold the length of the older
                // section, read big-endian. Because iBufferPos is already past the version byte,
                // the offsets are iSize - 5 to iSize - 2 rather than iSize - 4 to iSize - 1.
                bwsize += pbBuffer[iBufferPos + iSize - 5] << 24;
                bwsize += pbBuffer[iBufferPos + iSize - 4] << 16;
                bwsize += pbBuffer[iBufferPos + iSize - 3] << 8;
                bwsize += pbBuffer[iBufferPos + iSize - 2];

                if (bwsize < 0 || bwsize > iSize - 1)
                {
                    return false;
                }
                // Ordinary members are only read up to the end of the older section. For example,
                // with iSize 40 and bwsize 25, this covers the version byte plus 24 bytes, and the
                // rest holds the backwards compatible members and the 4-byte trailer.
                endPos = orig_BufferPos + bwsize;
            }
            foreach (var kvp in m_cFieldList)
            {
                object FldValue = kvp.Key.GetValue(this);
                // A member with no bytes left is treated as absent in an older or shorter layout
                // and is cleared instead of failing. The cast assumes every member implements
                // IClearable and was created by CreateFieldsIfNotYetCreated above.
                if (iBufferPos >= endPos)
                {
                    ((IClearable)FldValue).Clear();
                    continue;
                }

                IField FieldValue = FldValue as IField;
                IIE IEValue = FldValue as IIE;
                if (FieldValue is object)
                {
                    if (kvp.Value == true)
                    {
                        if (!(((IBackwardsCompatibleField)FieldValue).DecodeBackwardsCompatible(ref pbBuffer, ref iBufferPos)))
                        {
                            return false;
                        }
                    }
                    else if (!(FieldValue.Decode(ref pbBuffer, ref iBufferPos)))
                    {
                        return false;
                    }
                }
                if (IEValue is object)
                {
                    if (iBufferPos >= endPos)
                    {
                        return false;
                    }
                    // Only the byte value 1 counts as present; any other value is read as absent
                    // and no length or body follows.
                    bool Present = pbBuffer[iBufferPos] == 1;

                    //	It's possible that some duplicated code has left an IE in place even though it wasn't actually used in the code for
                    //	the object which we've inherited.
                    //	In this scenario, you might think that the presence field inside the IE would tell us whether we want to add the
                    //	IE into the object when decoding. However, in MSC-2 alone we have the problem where the base class (MESSAGE_MSC_C2_C4)
                    //	has a non-backwards-compatible ErrorHandler IE, while the inherited class (MESSAGE_MSC_C2) defines a backwards
                    //	compatible CauseDemodTest IE with the same field number. In order that the message be encoded properly, the data in
                    //	the CauseDemodTest IE must be encoded in the backwards compatible part of the message encoding, but the ErrorHandler
                    //	IE must not be sent when using backwards compatible encoding, simply because the decoding program will be expecting
                    //	CauseDemodTest data instead.
                    //	So we test whether the class is a CIE. If so, we set the Presence value. The presence value will be false if we are
                    //	decoding a backwards compatible member where the incorrect IE is present in the iBufferPos at the time the encoded
                    //	data was created.
                    if (IEValue is CIE cie)
                    {
                        // The nested IE's Present comes from the wire byte, so an IE left over
                        // from a base class is switched off when the writer did not send it.
                        cie.Present = Present;
                    }

                    iBufferPos += 1;
                    if (Present)
                    {
                        if (endPos - iBufferPos < 4)
                        {
                            return false;
                        }
                        int NestedSize = (pbBuffer[iBufferPos] << 24) +
                                         (pbBuffer[iBufferPos + 1] << 16) +
                                         (pbBuffer[iBufferPos + 2] << 8) + pbBuffer[iBufferPos + 3];
                        iBufferPos += 4;

                        // The length is built from four bytes with the top byte shifted by 24, so
                        // a top byte of 0x80 or more gives a negative int and is rejected here.
                        if (NestedSize < 0)
                        {
                            return false;
                        }
                        // A nested IE may not run past the enclosing limit, so corrupt lengths
                        // fail instead of reading into a sibling's bytes.
                        if (NestedSize > endPos - iBufferPos)
                        {
                            return false;
                        }
                        if (!(IEValue.Decode(ref pbBuffer, ref iBufferPos, NestedSize)))
                        {
                            return false;
                        }
                    }
                }
            }
            foreach (var kvp in m_cPropertyList)
            {
                object PropValue = kvp.Key.GetValue(this);
                if (iBufferPos >= endPos)
                {
                    ((IClearable)PropValue).Clear();
                    continue;
                }

                IField FieldValue = PropValue as IField;
                IIE IEValue = PropValue as IIE;
                if (FieldValue is object)
                {
                    if (kvp.Value == true)
                    {
                        if ((!((IBackwardsCompatibleField)FieldValue).DecodeBackwardsCompatible(ref pbBuffer, ref iBufferPos)))
                        {
                            return false;
                        }
                    }
                    else if (!(FieldValue.Decode(ref pbBuffer, ref iBufferPos)))
                    {
                        return false;
                    }
                }
                if (IEValue is object)
                {
                    if (iBufferPos >= endPos)
                    {
                        return false;
                    }
                    bool Present = pbBuffer[iBufferPos] == 1;

                    //	It's possible that some duplicated code has left an IE in place even though it wasn't actually used in the code for
                    //	the object which we've inherited.
                    //	In this scenario, you might think that the presence field inside the IE would tell us whether we want to add the
                    //	IE into the object when decoding. However, in MSC-2 alone we have the problem where the base class (MESSAGE_MSC_C2_C4)
                    //	has a non-backwards-compatible ErrorHandler IE, while the inherited class (MESSAGE_MSC_C2) defines a backwards
                    //	compatible CauseDemodTest IE with the same field number. In order that the message be encoded properly, the data in
                    //	the CauseDemodTest IE must be encoded in the backwards compatible part of the message encoding, but the ErrorHandler
                    //	IE must not be sent when using backwards compatible encoding, simply because the decoding program will be expecting
                    //	CauseDemodTest data instead.
                    //	So we test whether the class is a CIE. If so, we set the Presence value. The presence value will be false if we are
                    //	decoding a backwards compatible member where the incorrect IE is present in the iBufferPos at the time the encoded
                    //	data was created.
                    if (IEValue is CIE cie)
                    {
                        cie.Present = Present;
                    }

                    iBufferPos += 1;
                    if (Present)
                    {
                        if (endPos - iBufferPos < 4)
                        {
                            return false;
                        }
                        int NestedSize = (pbBuffer[iBufferPos] << 24) +
                                         (pbBuffer[iBufferPos + 1] << 16) +
                                         (pbBuffer[iBufferPos + 2] << 8) + pbBuffer[iBufferPos + 3];
                        iBufferPos += 4;

                        if (NestedSize < 0)
                        {
                            return false;
                        }
                        if (NestedSize > endPos - iBufferPos)
                        {
                            return false;
                        }
                        if (!(IEValue.Decode(ref pbBuffer, ref iBufferPos, NestedSize)))
                        {
                            return false;
                        }
                    }
                }
            }
            //	Handle any backwards compatible members
            if (InVersion == 0L && HasBackwardsCompatibleMembers)
            {
                // Backwards compatible members sit after the older section, so the limit goes back
                // to the full block. The trailing length word is skipped by the jump to endPos at
                // the end.
                endPos = orig_BufferPos + iSize;

                foreach (FieldInfo mbr in m_cBackwardsCompatibleFieldList)
                {
                    object FldValue = mbr.GetValue(this);
                    if (iBufferPos >= endPos)
                    {
                        ((IClearable)FldValue).Clear();
                        continue;
                    }

                    IField FieldValue = FldValue as IField;
                    if (FieldValue is object && (!(FieldValue.Decode(ref pbBuffer, ref iBufferPos))))
                    {
                        return false;
                    }
                }
                foreach (PropertyDescriptor mbr in m_cBackwardsCompatiblePropertyList)
                {
                    object PropValue = mbr.GetValue(this);
                    if (iBufferPos >= endPos)
                    {
                        ((IClearable)PropValue).Clear();
                        continue;
                    }

                    IField FieldValue = PropValue as IField;
                    if (FieldValue is object && !(FieldValue.Decode(ref pbBuffer, ref iBufferPos)))
                    {
                        return false;
                    }
                }
            }

            //	Skip anything that we don't know about at the end of the message.
            //	This is required to ensure future compatibility between different versions.
            if (iBufferPos < endPos)
            {
                iBufferPos = endPos;
            }
            return true;
        }

        string IIE.Name => _Name;

        void IIE.JsonEncode(string MemberName, ref JsonWriter writer)
        {
            // The System.Json.JsonValue class has been deprecated by Microsoft.
            // See https://github.com/zzzprojects/System.Json and http://forums.asp.net/t/1999339.aspx?System+Json+is+deprecated.
            // For improved performance, I'm changing it to a Newtonsoft.Json based encoder.
            if (MemberName != string.Empty) writer.WritePropertyName(MemberName);
            // Nested IEs are written only when present, while IField members are always passed to
            // their own encoder with the member's attributes.
            writer.WriteStartObject();

            foreach (FieldInfo Fld in m_cFieldList.Keys)
            {
                object vFld = Fld.GetValue(this);
                if (!(vFld is null))
                {
                    IField ifFld = vFld as IField;
                    IIE iiFld = vFld as IIE;
                    if (!(ifFld is null))
                    {
                        ifFld.JsonEncode(MessagingFunctions.FieldName(Fld), Fld.GetCustomAttributes(), ref writer);
                    }
                    else if (!(iiFld is null) && iiFld.Present)
                    {
                        iiFld.JsonEncode(MessagingFunctions.IeName(Fld), ref writer);
                    }
                }
            }
            foreach (PropertyDescriptor Prop in m_cPropertyList.Keys)
            {
                object pProp = Prop.GetValue(this);
                if (!(pProp is null))
                {
                    IField ifProp = pProp as IField;
                    IIE iiProp = pProp as IIE;
                    if (!(ifProp is null))
                    {
                        ifProp.JsonEncode(MessagingFunctions.FieldName(Prop), MessagingFunctions.GetAttributes<Attribute>(Prop), ref writer);
                    }
                    else if (!(iiProp is null) && iiProp.Present)
                    {
                        iiProp.JsonEncode(MessagingFunctions.IeName(Prop), ref writer);
                    }
                }
            }
            // Write the end of the node
            writer.WriteEndObject();
        }

        bool IIE.JsonDecode(JToken jToken)
        {
            CreateFieldsIfNotYetCreated();

            // The System.Json.JsonValue class has been deprecated by Microsoft.
            // See https://github.com/zzzprojects/System.Json and http://forums.asp.net/t/1999339.aspx?System+Json+is+deprecated.
            // For improved performance, I'm changing it to a Newtonsoft.Json based encoder.
            if (!(jToken is JObject jIE))
            {
                return false;     // IE data must be json object
            }

            foreach (FieldInfo Fld in m_cFieldList.Keys)
            {
                object vFld = Fld.GetValue(this);        // Variable field value
                IField ifFld = vFld as IField;      // If variable is an IField, this is a reference to it.
                IIE iiFld = vFld as IIE;            // Yes, you can have an extended IE within an extended IE.
                // Each member is looked up by its mapped JSON name first, then by its own name, so
                // both spellings are accepted. Members missing from the JSON keep their current
                // values.
                string fName = string.Empty;
                if (!(ifFld is null))
                {
                    fName = MessagingFunctions.FieldName(Fld);
                }
                if (!(iiFld is null))
                {
                    fName = MessagingFunctions.IeName(Fld);
                }
                if (jIE[fName] is null)
                {
                    fName = Fld.Name;
                }

                if (!(jIE[fName] is null))
                {
                    // Any matched member marks the whole IE present. An object with no matching
                    // keys leaves Present as it was.
                    Present = true;         // At least one CIE field has data in it, set this IE to present.
                    if (!(ifFld is null))
                    {
                        if (!(ifFld.JsonDecode(jIE[fName])))
                        {
                            return false;
                        }
                    }
                    if (!(iiFld is null))
                    {
                        if (!(iiFld.JsonDecode(jIE[fName])))
                        {
                            return false;
                        }
                    }
                }
            }
            foreach (PropertyDescriptor Prop in m_cPropertyList.Keys)
            {
                object pProp = Prop.GetValue(this);      // Property value
                IField ifProp = pProp as IField;     // If variable is an IField, this is a reference to it.
                IIE iiProp = pProp as IIE;           // Yes, you can have an extended IE within an extended IE.
                string pName = string.Empty;
                if (!(ifProp is null))
                {
                    pName = MessagingFunctions.FieldName(Prop);
                }
                if (!(iiProp is null))
                {
                    pName = MessagingFunctions.IeName(Prop);
                }
                if (jIE[pName] is null)
                {
                    pName = Prop.Name;
                }
                if (!(jIE[pName] is null))
                {
                    Present = true;         // At least one CIE field has data in it, set this IE to present.
                    if (!(ifProp is null))
                    {
                        if (!(ifProp.JsonDecode(jIE[pName])))
                        {
                            return false;
                        }
                    }
                    if (!(iiProp is null))
                    {
                        if (!(iiProp.JsonDecode(jIE[pName])))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A repeated IE. Encode writes a 4-byte count and then each element as a 4-byte size plus its
    /// body. Decode and JsonDecode build their elements in InnerList and then append them to the
    /// visible list.
    /// </summary>
    public class CIEArray<T> : List<T>, IIE, IToStringable, IClearable where T : CIE, new()
    {
        public string Name { get; private set; }
        List<T> InnerList = new List<T>();

        public CIEArray()
        {
            Name = string.Format("CIEArray<{0}>", typeof(T).Name);

            var ThisType = typeof(T);
            
            ulong u = 0;
            u = Md5Implementation.Instance.Get(ThisType.Name).UHash1;
            this.m_HashNumber = (long)u;
            this.m_HashBytes[0] = (byte)(u >> 56);
            this.m_HashBytes[1] = (byte)(u >> 48);
            this.m_HashBytes[2] = (byte)(u >> 40);
            this.m_HashBytes[3] = (byte)(u >> 32);
            this.m_HashBytes[4] = (byte)(u >> 24);
            this.m_HashBytes[5] = (byte)(u >> 16);
            this.m_HashBytes[6] = (byte)(u >> 8);
            this.m_HashBytes[7] = (byte)(u & 0xFF);

            this.Clear();
        }

        public bool Present
        {
            get
            {
                return Count > 0;
            }
        }

        public byte[] IEHashBytes => m_HashBytes;
        private long m_HashNumber = 0;
        public long IEHashNumber => m_HashNumber;
        private byte[] m_HashBytes = new byte[8];

        /// <summary>
        /// Reading or writing past the end grows the list with new elements, so an index never
        /// throws for being too high. A negative index still throws.
        /// </summary>
        public new T this[int index]
        {
            get
            {
                if ((index >= Count))
                {
                    while ((index >= Count))
                    {
                        base.Add(System.Activator.CreateInstance<T>());
                    }
                }
                return base[index];
            }

            set
            {
                if ((index >= Count))
                {
                    while ((index >= Count))
                    {
                        base.Add(System.Activator.CreateInstance<T>());
                    }
                }
                base[index] = value;
            }
        }

        public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
        {
            if ((aBuffer.Length < iBufferPos + 4))
            {
                return false;
            }
            var n = Count;
            System.Buffer.SetByte(aBuffer, iBufferPos, (byte)(n >> 24));
            System.Buffer.SetByte(aBuffer, iBufferPos + 1, (byte)(n >> 16));
            System.Buffer.SetByte(aBuffer, iBufferPos + 2, (byte)(n >> 8));
            System.Buffer.SetByte(aBuffer, iBufferPos + 3, (byte)n);
            iBufferPos += 4;

            foreach (CIE ie in this)
            {
                ie.CreateFieldsIfNotYetCreated();
                // Each element needs at least its 4-byte size and the version byte, which is where
                // 4 + 1 comes from.
                if ((aBuffer.Length < iBufferPos + 4 + 1))
                {
                    return false;
                }
                int Sizepos = iBufferPos;
                iBufferPos += 4;                   //	Will contain the size of the IE
                int StartIEPos = iBufferPos;        //	Starting position for the IE

                // Elements of a list are always encoded as present, so a decoded list keeps the
                // same count.
                ie.Present = true;                  //	Always encode the IE - it's contained in a list, so it must be marked as present
                if (!((IIE)ie).Encode(ref aBuffer, ref iBufferPos))
                {
                    return false;
                }

                //	Update the preallocated size field:
                int IESize = iBufferPos - StartIEPos;
                System.Buffer.SetByte(aBuffer, Sizepos, (byte)(IESize >> 24));
                System.Buffer.SetByte(aBuffer, Sizepos + 1, (byte)(IESize >> 16));
                System.Buffer.SetByte(aBuffer, Sizepos + 2, (byte)(IESize >> 8));
                System.Buffer.SetByte(aBuffer, Sizepos + 3, (byte)IESize);
            }
            return true;
        }

        public bool Decode(ref byte[] pbBuffer, ref int iBufferPos, int iSize)
        {
            if (iSize < 4 || iBufferPos < 0 || iBufferPos > pbBuffer.Length - iSize)
            {
                return false;
            }
            int endPos = iBufferPos + iSize;

            //	Get the number of IEs
            int i, n;
            n = (pbBuffer[iBufferPos] << 24) + (pbBuffer[iBufferPos + 1] << 16) + (pbBuffer[iBufferPos + 2] << 8) + pbBuffer[iBufferPos + 3];
            iBufferPos += 4;

            //	Every IE carries at least its 4-byte size
            if (n < 0 || n > (endPos - iBufferPos) / 4)
            {
                return false;
            }

            // Surplus elements are only trimmed while more than 100 are held, so up to 100 decoded
            // instances can be kept for reuse.
            while ((InnerList.Count > n) && (InnerList.Count > 100))
            {
                InnerList[InnerList.Count - 1].Clear();
                InnerList.RemoveAt(InnerList.Count - 1);
            }

            for (i = 0; i < n; i++)
            {
                // Get the size of the IE
                if (endPos - iBufferPos < 4)
                {
                    return false;
                }
                int IESize = (pbBuffer[iBufferPos] << 24) +
                             (pbBuffer[iBufferPos + 1] << 16) +
                             (pbBuffer[iBufferPos + 2] << 8) + pbBuffer[iBufferPos + 3];
                iBufferPos += 4;

                if (IESize < 0 || IESize > endPos - iBufferPos)
                {
                    return false;
                }

                if ((InnerList.Count <= i))
                {
                    InnerList.Add(Activator.CreateInstance<T>());
                }

                //  Decode this one
                if (!((IIE)InnerList[i]).Decode(ref pbBuffer, ref iBufferPos, IESize))
                {
                    return false;
                }

                //  Make it visible
                if (!(InnerList[i] is null))
                {
                    InnerList[i].Present = true;
                }
                // Elements are appended to the visible list without clearing it first, so decoding
                // into a list that already has items adds to them.
                base.Add(InnerList[i]);
            }
            return true;
        }

        void IIE.JsonEncode(string MemberName, ref JsonWriter writer)
        {
            // The System.Json.JsonValue class has been deprecated by Microsoft.
            // See https://github.com/zzzprojects/System.Json and http://forums.asp.net/t/1999339.aspx?System+Json+is+deprecated.
            // For improved performance, I'm changing it to a Newtonsoft.Json based encoder.
            if (Count >= 1)
            {
                writer.WritePropertyName(MemberName);
                writer.WriteStartArray();
                foreach (CIE ie in this)
                {
                    ((IIE)ie).JsonEncode(string.Empty, ref writer);
                }
                writer.WriteEndArray();
            }
        }

        bool IIE.JsonDecode(JToken jToken)
        {
            // The System.Json.JsonValue class has been deprecated by Microsoft.
            // See https://github.com/zzzprojects/System.Json and http://forums.asp.net/t/1999339.aspx?System+Json+is+deprecated.
            // For improved performance, I'm changing it to a Newtonsoft.Json based encoder.
            JArray CieArray = jToken as JArray;
            // A single JSON object is accepted as an array of one element.
            if (CieArray is null && jToken is JObject jObject)
            {
                //	jToken is a single object, not an array.
                //	Put it in an array and see if that works?
                CieArray = new JArray(jObject);
            }

            if (!(CieArray is null))
            {
                while ((InnerList.Count > CieArray.Count))
                {
                    InnerList[InnerList.Count - 1].Clear();
                    InnerList.RemoveAt(InnerList.Count - 1);
                }

                for (int i = 0; i < CieArray.Count; i++)
                {
                    if ((InnerList.Count <= i))
                    {
                        InnerList.Add(Activator.CreateInstance<T>());
                    }

                    //  Decode this one
                    ((IIE)InnerList[i]).JsonDecode(CieArray[i]);

                    //  Make it visible
                    base.Add(InnerList[i]);
                }
            }

            // Succeeds whenever the token is an array or an object; the elements' own decode
            // results are not checked.
            return !(CieArray is null);
        }

        public void ToString(ref System.Text.StringBuilder sb)
        {
            if (!Present)
            {
                return;
            }

            sb.Append("\r\n" + ToStringIndenter1.Indent);
            sb.Append(Name);
            ToStringIndenter1.Push();
            int i = 0;
            foreach (T item in this)
            {
                if (!(item is null))
                {
                    // Printing marks each element present, which creates its members as a side
                    // effect.
                    item.Present = true;
                    ((CIE)item).ToString(ref sb, i);
                }
                i += 1;
            }
            ToStringIndenter1.Pop();
        }

        /// <summary>
        /// Each element is cleared before the list is emptied. InnerList keeps its references for
        /// reuse by later decodes.
        /// </summary>
        public void Clear()
        {
            foreach (CIE ie in this)
            {
                ie.Clear();
            }
            base.Clear();
        }
    }
    /// <summary>
    /// A single static indent level is shared by all threads, so concurrent ToString calls can
    /// interleave their indentation.
    /// </summary>
    static class ToStringIndenter1
    {
        static int _Level;

        public static void Push()
        {
            Push(2);
        }
        public static void Push(int Count)
        {
            _Level += Count;
        }

        public static void Pop()
        {
            Pop(2);
        }
        public static void Pop(int Count)
        {
            _Level -= Count;
        }

        public static string Indent
        {
            get
            {
                return new string(' ', _Level);
            }
        }

        public static int Level
        {
            get
            {
                return _Level;
            }
        }
    }
}
