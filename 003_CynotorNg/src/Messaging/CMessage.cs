using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using Cynotor.Ng;

using Hyper.ComponentModel;
using System.IO;

namespace Cynotor.Ng.Messaging
{

	/// <summary>
	/// Base class for all messages.
	/// Inherit to specify your messages.
	/// 
	/// A class must not inherit from this type if
	/// its name is identical with the name of a base
	/// class. Example: The class name is CMessageExample
	/// so a second class called CEvent must not inherit
	/// from CMessageExample!
	/// </summary>

	public class CMessage : IClearable, IToStringable
	{
        /// <summary>
        /// Records which derived types have already been given the Hyper description provider, so
        /// each type is registered once per process. Access is locked because constructors may run
        /// on several threads.
        /// </summary>
        private static System.Collections.Generic.Dictionary<System.Type, bool> HyperTypeRegisteredDictionary = new Dictionary<Type, bool>();
		internal static readonly string IndentStep = "  ";
        static StringBuilder ToStringBuilder = new StringBuilder();
		static byte[] s_pbSharedBuffer = new Byte[8000];
		System.Reflection.FieldInfo[] m_cFieldList;
		PropertyDescriptor[] m_cPropertyList;
		Byte[] m_pbBuffer;
		int m_uiEncodedMessageLength;
		Dictionary<long, IIE> m_cDecodeDictionary;
        protected List<Byte[]> m_lstUnknownIE = new List<Byte[]>();

		public CMessage()
		{
	    	//
			// Note: A few more steps are needed if this is a base class.
		    // Then the Hyper TypeDescriptionProvider must be added to all
		    // of the derived classes!
		    	
		   	Type cType = this.GetType();
		   	// Only direct subclasses of CMessage are registered here. Deeper hierarchies need the
		   	// provider added by hand, as the note above says.
		   	if (cType.BaseType == typeof(Cynotor.Ng.Messaging.CMessage))
		   	{
		   		lock (HyperTypeRegisteredDictionary)
		   		{
		   			if (!HyperTypeRegisteredDictionary.ContainsKey(cType))
		   			{
		   				HyperTypeRegisteredDictionary.Add(cType, true);
						HyperTypeDescriptionProvider.Add(cType);
		   			}
		   		}
		   	}
				
			int uiFieldCount = 0;
			// The list starts with 100 slots and grows by 100 at a time. It is trimmed to the
			// exact count at the end of the constructor.
			m_cFieldList = new FieldInfo[100];

			// By default every instance encodes into the same static 8000-byte buffer.
			// EncodedBuffer of one message is therefore overwritten by the next Encode on any
			// message, unless DisableSharedEncodeBuffer was set.
			m_pbBuffer = s_pbSharedBuffer;

			foreach (FieldInfo cFieldInfo in this.GetType().GetFields())
			{

				// Only public fields whose type implements IIE take part in encoding, decoding,
				// clearing and ToString.
				if (typeof(IIE).IsAssignableFrom(cFieldInfo.FieldType))
				{
					// Get the value of the field. If no object is created then create it
					// and set it in the field
					object oIE = cFieldInfo.GetValue(this);
					// Null IE members are filled with a default instance so that later loops can
					// call them without null checks. Clear and Decode2 rely on this.
					if (oIE == null)
					{
						oIE = Activator.CreateInstance(cFieldInfo.FieldType);
						cFieldInfo.SetValue(this, oIE);
					}

					// Check if the array size if too small. Then make it grow ...
					if (uiFieldCount >= m_cFieldList.Length)
					{
						System.Array.Resize(ref m_cFieldList, m_cFieldList.Length + 100);
					}

					m_cFieldList[uiFieldCount++] = cFieldInfo;
				}
			}

			// Properties are read through TypeDescriptor rather than plain reflection, so the
			// Hyper provider registered above supplies them.
			PropertyDescriptorCollection cPropertyDescriptorColl = TypeDescriptor.GetProperties(cType);

			m_cPropertyList = new PropertyDescriptor[100];
			int uiPropertyCount = 0;
			foreach (PropertyDescriptor cPropertyDescriptor in cPropertyDescriptorColl)
			{
				if (typeof(IIE).IsAssignableFrom(cPropertyDescriptor.PropertyType))
				{

					// Get the value of the field. If no object is created then create it
					// and set it in the field
					object oIE = cPropertyDescriptor.GetValue(this);
					if (oIE == null)
					{
						oIE = Activator.CreateInstance(cPropertyDescriptor.PropertyType);
						cPropertyDescriptor.SetValue(this, oIE);
					}

					// Check if the array size if too small. Then make it grow ...
					if (uiPropertyCount >= m_cPropertyList.Length)
					{
						System.Array.Resize(ref m_cPropertyList, m_cPropertyList.Length + 100);
					}

					m_cPropertyList[uiPropertyCount++] = cPropertyDescriptor;
				}
			}
			System.Array.Resize(ref m_cFieldList, uiFieldCount);
			System.Array.Resize(ref m_cPropertyList, uiPropertyCount);

			// Capacity is the total IE count, since Decode2 adds every field and property IE to
			// this dictionary.
			m_cDecodeDictionary = new Dictionary<long, IIE>(uiFieldCount + uiPropertyCount);
		}

		/// <summary>
		/// Copies the state of another message by encoding it and decoding its bytes into this one.
		/// Unknown IEs are carried across as well.
		/// </summary>
		public void Clone(CMessage message)
		{
			message.Encode();
			this.Decode(message.EncodedBuffer, message.EncodedBufferSize);
		}

		/// <summary>
		/// Decodes into a new instance of T. T may be a different message type, in which case IEs
		/// it does not know are kept as unknown.
		/// </summary>
		public CMessage Clone<T>() where T : CMessage, new()
		{
			Encode();
			T Message = new T();
			Message.Decode(this.m_pbBuffer, this.m_uiEncodedMessageLength);
			return Message;
		}
		
		/// <summary>
		/// Returns a string (with embedded CR) that describes the message.
		/// The message is indented according to its position in the message hierarchy.
		/// Overridden from Object.
		/// </summary>
		public override string ToString()
		{
            // Uses one static builder, so concurrent ToString calls on any messages share it.
            ToStringBuilder.Clear();
			((IToStringable)this).ToString(ref ToStringBuilder);
			return ToStringBuilder.ToString();
		}

		void IToStringable.ToString(ref StringBuilder sb)
		{
			
			sb.Append(this.GetType().Name);
			ToStringIndenter1.Push();
			foreach (FieldInfo cFieldInfo in m_cFieldList)
			{
				IToStringable cIToStringable = cFieldInfo.GetValue(this) as IToStringable;
				if (cIToStringable != null)
				{
					cIToStringable.ToString(ref sb);
				}
			}
			foreach (PropertyDescriptor cPropertyDescriptor in m_cPropertyList)
			{
				IToStringable cIToStringable = cPropertyDescriptor.GetValue(this) as IToStringable;
				if (cIToStringable != null)
				{
					cIToStringable.ToString(ref sb);
				}
			}
			// Unknown IEs are shown only by length, because their content cannot be interpreted.
			foreach (Byte[] aByte in m_lstUnknownIE)
			{
				sb.Append("\r\n").Append(ToStringIndenter1.Indent).Append("Unknown IE with length ").Append(aByte.Length);
			}
			ToStringIndenter1.Pop();
		}

		/// <summary>
		/// Assumes every IE member implements IClearable. A member that does not would throw here.
		/// </summary>
		public void Clear()
		{
			m_lstUnknownIE.Clear(); 
			foreach (FieldInfo cFieldInfo in m_cFieldList)
			{
				IClearable cIClearable = cFieldInfo.GetValue(this) as IClearable;
				cIClearable.Clear();
			}

			foreach (PropertyDescriptor cPropertyDescriptor in m_cPropertyList)
			{
				IClearable cIClearable = cPropertyDescriptor.GetValue(this) as IClearable;
				cIClearable.Clear();
			}
		}

		/// <summary>
		/// Encode a message. The message is encoded into an internal byte[] that follows the object
		/// It is accessible with the properties EncodedBuffer and EncodedBufferSize
		/// </summary>
		public void Encode()
		{
			// The hooks run only for this message, not for nested IEs.
			this.PreEncode();
			this.PrivateEncode();
			this.PostEncode();
		}


		/// <summary>
		/// This is called before the encoding is started.
		/// If you need to something, then this is the place.
		/// But have ALL the members ready for encoding.
		/// Also note, that this is for the specific
		/// message, not for all submessages!
		/// </summary>
		public virtual void PreEncode()
		{
		}

		/// <summary>
		/// This is called last when the message encoding is done.
		/// </summary>
		public virtual void PostEncode()
		{
		}


		void PrivateEncode()
		{
			//
			// Clear the length before starting ...
			// 
			m_uiEncodedMessageLength = 0;
			
			int iBufferPos = 0;
			this.Encode(ref m_pbBuffer, ref iBufferPos);

		}

		/// <summary>
		/// Wire format per IE: 8-byte hash, 4-byte big-endian content length, then content.
		/// Example: a 5-byte IE takes 17 bytes. Unknown IEs are appended last, already in this
		/// form.
		/// </summary>
		internal void Encode(ref Byte[] aBuffer, ref int iBufferPos)
		{
			int iBufferStartPos = iBufferPos;

			//
			// Encode all IE's that aren't nulll and tell us that they're present ...
			//
			foreach (FieldInfo cFieldInfo in m_cFieldList)
			{
				IIE cIE = cFieldInfo.GetValue(this) as IIE;
				if (cIE == null)
				{
					continue;
				}
				
				if (cIE.Present == false)
				{
					continue;
				}
				
				// 
				// Make sure that the buffer is long enough ...
				//
				if (aBuffer.Length < (iBufferPos + 8 + 4))
				{
					this.IncreaseBufferSize(ref aBuffer);
				}
				//
				// Copy the already created eight-byte IE hash into the message.
				//
				Buffer.BlockCopy(cIE.IEHashBytes, 0, aBuffer, iBufferPos, 8);
				iBufferPos += 8;
				
				// Get the position to write the length
				int iBufferPosLength = iBufferPos;
				
				// Get the position where the IE begins (to be able te re-encode it if the buffer is too small)
				iBufferPos += 4;
				int iBufferPosStartContent = iBufferPos;

				// A false return means the buffer was too small. The write position is rewound to
				// the content start and the IE is encoded again into a doubled buffer.
				while (!cIE.Encode(ref aBuffer, ref iBufferPos))
				{
					iBufferPos = iBufferPosStartContent;
					this.IncreaseBufferSize(ref aBuffer);
				}

				// Get the lenght and write it in the right place ...
				int uiIELength = iBufferPos - iBufferPosStartContent;
				// The length is written after the content, into the 4 bytes reserved before it,
				// most significant byte first. Example: 300 becomes 00 00 01 2C.
				Buffer.SetByte(aBuffer, iBufferPosLength, (byte)(uiIELength >> 24));
				Buffer.SetByte(aBuffer, iBufferPosLength + 1, (byte)(uiIELength >> 16));
				Buffer.SetByte(aBuffer, iBufferPosLength + 2, (byte)(uiIELength >> 8));
				Buffer.SetByte(aBuffer, iBufferPosLength + 3, (byte)(uiIELength >> 0));

				// Calculate the content length of this message
				m_uiEncodedMessageLength = iBufferPos - iBufferStartPos;
			}
			//
			// Encode all IE's that aren't nulll and tell us that they're present ...
			//
			foreach (PropertyDescriptor cPropertyDescriptor in m_cPropertyList)
			{
				IIE cIE = cPropertyDescriptor.GetValue(this) as IIE;
				if (cIE == null)
				{
					continue;
				}
				
				if (cIE.Present == false)
				{
					continue;
				}
				
				// 
				// Make sure that the buffer is long enough ...
				//
				if (aBuffer.Length < (iBufferPos + 8 + 4))
				{
					this.IncreaseBufferSize(ref aBuffer);
				}
				//
				// Copy the already created eight-byte IE hash into the message.
				//
				Buffer.BlockCopy(cIE.IEHashBytes, 0, aBuffer, iBufferPos, 8);
				iBufferPos += 8;
				
				// Get the position to write the length
				int iBufferPosLength = iBufferPos;
				
				// Get the position where the IE begins (to be able te re-encode it if the buffer is too small)
				iBufferPos += 4;
				int iBufferPosStartContent = iBufferPos;

				while (!cIE.Encode(ref aBuffer, ref iBufferPos))
				{
					iBufferPos = iBufferPosStartContent;
					this.IncreaseBufferSize(ref aBuffer);
				}

				// Get the lenght and write it in the right place ...
				int uiIELength = iBufferPos - iBufferPosStartContent;
				Buffer.SetByte(aBuffer, iBufferPosLength, (byte)(uiIELength >> 24));
				Buffer.SetByte(aBuffer, iBufferPosLength + 1, (byte)(uiIELength >> 16));
				Buffer.SetByte(aBuffer, iBufferPosLength + 2, (byte)(uiIELength >> 8));
				Buffer.SetByte(aBuffer, iBufferPosLength + 3, (byte)(uiIELength >> 0));

				// Calculate the content length of this message
				m_uiEncodedMessageLength = iBufferPos - iBufferStartPos;
			}
			
			// This is a loop because a single doubling may not fit a large unknown IE.
			foreach (Byte[] aByte in m_lstUnknownIE)
			{
				// 
				// Make sure that the buffer is long enough ...
				//
				while (aBuffer.Length < (iBufferPos + aByte.Length))
				{
					this.IncreaseBufferSize(ref aBuffer);
				}
				Buffer.BlockCopy(aByte, 0, aBuffer, iBufferPos, aByte.Length);
				iBufferPos += aByte.Length;
				// The unknown IEs count towards the encoded length, so they really are sent on.
				m_uiEncodedMessageLength = iBufferPos - iBufferStartPos;
			}			
		}

        /// <summary>
        /// A null field is reported as a failed decode rather than an exception.
        /// </summary>
        public bool Decode(CBinaryField cField)
        {
            if (cField == null) return false;
            return Decode(cField.Value, cField.BufferLength);
        }

		/// <summary>
		/// Decode a message. The message is decoded from the pbBuffer with length Length.
		/// The pbBuffer should not contain messageID or message length.
		/// 
		/// This methods calls PreDecode then Decode2. At last, PostDecode() is called. 
		/// </summary>
		/// <param name="pbBuffer">A pointer to the encoded message</param>
		/// <param name="Length">The length of the encoded message</param>
		/// <returns>TRUE if the message is decoded, FALSE if not.</returns>
		public bool Decode(byte[] pbBuffer, int Length)
		{
			// A false result from PreDecode aborts before any IE is cleared. A false result from
			// Decode2 skips PostDecode.
			if (this.PreDecode() == false) return false;
			int iOffset = 0;
			if (Decode2(ref pbBuffer, ref iOffset, Length) == false) return false;
			return this.PostDecode();
		}

        /// <summary>
        /// Decode a message. The message is decoded from the pbBuffer starting at offset with length Length.
        /// The pbBuffer should not contain messageID or message length.
        /// 
        /// PreDecode and PostDecode are not called by this method.
        /// </summary>
        /// <param name="pbBuffer">A pointer to the encoded message</param>
        /// <param name="offset">The position in pbBuffer where the encoded message starts</param>
        /// <param name="Length">The length of the encoded message</param>
        /// <returns>TRUE if the message is decoded, FALSE if not.</returns>
        public bool Decode(byte[] pbBuffer, int offset, int Length)
        {
            // Decode2 takes an end position, not a length, so the offset is added to the length.
            return this.Decode2(ref pbBuffer, ref offset, Length + offset);
        }

        /// <summary>
        /// This is called first after decoding has begun.
        /// If you need to something, then this is the place
        /// </summary>
        /// <returns></returns>
        public virtual bool PreDecode()
        {
            return true;
        }

		/// <summary>
		/// This is called last when the message decoding is done.
		/// If you need to something, then this is the place.
		/// </summary>
		/// <returns>True to indicate success. False to indicate failure</returns>
		public virtual bool PostDecode()
		{
			return true;
		}


	
		/// <summary>
		/// Decode a message. The message is decoded from the pbBuffer, starting at offset and ending at Length.
		/// The pbBuffer should not contain messageID or message length. 
		/// </summary>
		/// <param name="pbBuffer">A pointer to the encoded message</param>
		/// <param name="offset">The position where decoding starts</param>
		/// <param name="Length">The position where the encoded message ends</param>
		/// <returns>TRUE if the message is decoded, FALSE if not.</returns>
		internal bool Decode2(ref Byte[] pbBuffer, ref int offset, int Length)
		{
			//
			// If the message is empty then all IE's should be cleared ...
			//			
			if (Length == 0)
			{
				// A zero length clears the unknown list and all known IEs.
				this.Clear();
				this.m_cDecodeDictionary.Clear();
				return true;
			}
			
			//
			// This is the smallest size that a message can have, except for 0 length. Then
			// it only has pre-add and post-add message parts
			//
			if (Length < 12) return false;

			//
			// Clear all IE's and put them into a decoding dictionary ..
			//
			m_lstUnknownIE.Clear();
			this.m_cDecodeDictionary.Clear();

			foreach (FieldInfo cFieldInfo in m_cFieldList)
			{
				IIE cIE = cFieldInfo.GetValue(this) as IIE;
				IClearable cClearable = cIE as IClearable;
				if (cClearable != null) cClearable.Clear();
				// Two members with the same hash would make decoding ambiguous, so the whole
				// decode is rejected. Any IEs already cleared stay cleared.
				if (m_cDecodeDictionary.ContainsKey(cIE.IEHashNumber))
				{
					// Configuration error. Duplicate IE IDs ..
					return false;
				}
				m_cDecodeDictionary.Add(cIE.IEHashNumber, cIE);
			}
			foreach (PropertyDescriptor cPropertyDescriptor in m_cPropertyList)
			{

				IIE cIE = cPropertyDescriptor.GetValue(this) as IIE;
				IClearable cClearable = cIE as IClearable;
				if (cClearable != null) cClearable.Clear();
				if (m_cDecodeDictionary.ContainsKey(cIE.IEHashNumber))
				{
					// Configuration error. Duplicate IE IDs ..
					return false;
				}
				m_cDecodeDictionary.Add(cIE.IEHashNumber, cIE);
			}

			//
			// Start decoding ...
			//			
			int iIECounter = 0;

			// The condition includes equality, so an IE of exactly 12 bytes, with no content, at
			// the very end is still read.
			while (offset <= (Length - 12))
			{
				// Get the position of the IE (incl messageID and length) for if the
				// message is unknown ...
				int iIEOffset =  offset;

				// Decode the IE Hash Number (binary id)
				long lNumber =	((long)pbBuffer[offset++] 	<< 56) +
								((long)pbBuffer[offset++] 	<< 48) +
								((long)pbBuffer[offset++] 	<< 40) +
								((long)pbBuffer[offset++] 	<< 32) +
								((long)pbBuffer[offset++] 	<< 24) +
								((long)pbBuffer[offset++] 	<< 16) +
								((long)pbBuffer[offset++] 	<< 8) +
								((long)pbBuffer[offset++]);

				// Decode the length of IE
				int iIELength = (pbBuffer[offset] << 24) +
								(pbBuffer[offset + 1] << 16) +
								(pbBuffer[offset + 2] << 8) +
								pbBuffer[offset + 3];
				offset += 4;
			
				// A faulty message ??
				if (offset + iIELength > Length) return false;
				// A length with the top bit set reads as negative and is rejected. The bounds
				// check above it does not catch such a length.
				if (iIELength < 0) return false;

				// 
				// Find wether the IE is know or unknown ...
				// 
				bool bKnown = false;
                
                IIE cIE;
                // Each hash is removed once matched, so a repeated hash later in the buffer falls
                // through and is kept as unknown.
                if (m_cDecodeDictionary.TryGetValue(lNumber, out cIE))
                {
                    // Found the correct IE. Decode it ..
                    CIE cCIE = cIE as CIE;
                    if (cCIE != null) cCIE.CreateFieldsIfNotYetCreated();
                    // If the IE fails to decode it is still stored as unknown, with its offset
                    // advanced past it, and it is still marked present.
                    if (cIE.Decode(ref pbBuffer, ref offset, iIELength))
                    {
                        bKnown = true;
                    }
                    if (cCIE != null) cCIE.Present = true;
                    this.m_cDecodeDictionary.Remove(lNumber);
                }

				if (bKnown == false)
				{
					// Don't know this IE ...
					// Keep the IE (incl hash number and length) as unknown ...
					// A failed decode may have stopped anywhere inside the IE, so the skip starts
					// from its content.
					offset = iIEOffset + 12;
					offset += iIELength;
					
					// The stored copy includes the 12-byte header, so Encode can write it back
					// verbatim.
					Byte[] aUnknownIE = new byte[iIELength + 12];
					System.Buffer.BlockCopy(pbBuffer, iIEOffset, aUnknownIE, 0, aUnknownIE.Length);
					m_lstUnknownIE.Add(aUnknownIE);
				}
				
				iIECounter++;
			}

			return true;
		}

        #region Json encoding /decoding

        /// <summary>
        /// Used for encoding messages into a json string.
        /// </summary>
        /// <returns></returns>
        public string JsonEncode()
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            Newtonsoft.Json.JsonWriter writer = new Newtonsoft.Json.JsonTextWriter(sw);
            JsonEncode(ref writer, true);
            writer.Close();
            sw.Close();
            return sb.ToString();
        }
        /// <summary>
        /// json encoding available for developers of messages and parameters. 
        /// When writing the method you can use a CJsonWriter object
        /// to add the values that you want to save in the message.
        /// Set startEnd to false if you need to add values before or after 
        /// the object properties that is returned from this function
        /// 
        /// E. g. the message have a property called Estimated of the ValueDouble 
        /// type. The message developer might write an encode method that looks like this :
        /// 
        /// public virtual void JsonEncode(ref CJsonWriter writer, bool startEnd = true)
        /// {
        ///    writer.Write("Answer", this.Estimated.Value+42E-43);
        ///    base.JsonEncode(ref writer, false);
        /// }
        /// 
        /// The result in the exported message would be : 
        /// {"Answer":42.004,"Estimated":34.8}
        /// if the the message when it was encoded was (for some reason) 
        /// {
        ///    Estimated : 34.8
        /// }
        /// 
        /// </summary>
        /// <param name="writer">The writer to write the values to.</param>
        /// <param name="startEnd">Should the writer write 'begin object' and 'end object'. Set to false if you need more control</param>
        public void JsonEncode(ref Newtonsoft.Json.JsonWriter writer, bool startEnd = true)
        {
            if (startEnd) writer.WriteStartObject();
            foreach (FieldInfo cFieldInfo in m_cFieldList)
            {
                IIE cIE = cFieldInfo.GetValue(this) as IIE;
                if (cIE == null) continue;
                if (cIE.Present == false) continue;
                // The JSON key comes from MessagingFunctions.IeName, which may reflect
                // CynotorFieldInfoAttribute. Absent IEs are omitted.
                cIE.JsonEncode(MessagingFunctions.IeName(cFieldInfo), ref writer);
            }

            foreach (PropertyDescriptor cPropertyDescriptor in m_cPropertyList)
            {
                IIE cIE = cPropertyDescriptor.GetValue(this) as IIE;
                if (cIE == null) continue;
                if (cIE.Present == false) continue;
                cIE.JsonEncode(MessagingFunctions.IeName(cPropertyDescriptor), ref writer);
            }
            if (startEnd) writer.WriteEndObject();
        }
        /// <summary>
        /// This decode json in messages.
        /// </summary>
        /// <param name="JsonString">a json string containing the message</param>
        /// <returns>true for success. false for failure</returns>
        public bool JsonDecode(string JsonString)
        {
            // Any parse or decode exception is turned into a false result.
            try
            {
                Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(JsonString);
                return this.JsonDecode(o);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Can be used to decode json in messages.
        /// </summary>
        /// <param name="jObject">A Newtonsoft.Json.Linq.JObject class</param>
        /// <returns>True for success, false for failure</returns>
        public bool JsonDecode(Newtonsoft.Json.Linq.JObject jObject)
        {
            foreach (FieldInfo cFieldInfo in m_cFieldList)
            {
                IIE cIE = cFieldInfo.GetValue(this) as IIE;
                IClearable cIClearable = cIE as IClearable;
                if (cIClearable != null) cIClearable.Clear();
                string name = MessagingFunctions.IeName(cFieldInfo);
                // The IeName key is tried first, then the IE's own Name, so both spellings are
                // accepted. IEs missing from the JSON are left cleared.
                if (jObject[name] == null) name = cIE.Name;
                if (jObject[name] != null) cIE.JsonDecode(jObject[name]);
            }

            foreach (PropertyDescriptor cPropertyDescriptor in m_cPropertyList)
            {
                IIE cIE = cPropertyDescriptor.GetValue(this) as IIE;
                IClearable cIClearable = cIE as IClearable;
                if (cIClearable != null) cIClearable.Clear();
                string name = MessagingFunctions.IeName(cPropertyDescriptor);
                if (jObject[name] == null) name = cIE.Name;
                if (jObject[name] != null) cIE.JsonDecode(jObject[name]);
            }
            return true;
        }
        #endregion

        public Byte[] EncodedBuffer
		{
			get
			{
				return m_pbBuffer;
			}
		}

		
		public int EncodedBufferSize
		{
			get
			{
				return m_uiEncodedMessageLength;
			}
		}

		
		/// <summary>
		/// Any value written, true or false, gives this instance its own 8000-byte buffer.
		/// </summary>
		public bool DisableSharedEncodeBuffer
		{
			set
			{
				m_pbBuffer = new byte[8000];
			}
		}
		
		/// <summary>
		/// Doubling keeps the number of regrowths logarithmic. Example: 8000 grows to 16000.
		/// </summary>
		protected internal void IncreaseBufferSize(ref byte[] aBuffer)
		{
			int iLength = aBuffer.Length;
			System.Array.Resize(ref aBuffer, iLength * 2);
		}

	}

}
