using System;
using System.IO;
using System.Messaging;

namespace Cynotor.Ng.Connections.MsMQ
{
  /// <summary>
  /// Formatter for raw byte bodies. Write also accepts a CMessage subclass and sends its encoded
  /// bytes. Read always returns a byte array.
  /// </summary>
  public class MQByteBufferFormatter : IMessageFormatter, ICloneable
  {
    // Constructors.
    public MQByteBufferFormatter()
    {
    }


    // Writes the contents of the specified object
    // to the specified message.
    public void Write(Message msg, Object obj)
    {
      Stream stream;
      // Only a type whose direct base is CMessage takes the encode path. A deeper subclass, or
      // anything else, falls to the byte[] cast. A null obj throws here.
      if (obj.GetType().BaseType == typeof(Cynotor.Ng.Messaging.CMessage))
      {
        Cynotor.Ng.Messaging.CMessage cObject = (obj as Cynotor.Ng.Messaging.CMessage);
        cObject.Encode();
        // Only the first EncodedBufferSize bytes of the encoded buffer become the message body.
        stream = new MemoryStream(cObject.EncodedBuffer, 0, cObject.EncodedBufferSize);
      }
      else
      {
          stream = new MemoryStream((byte[])obj);
      }

      msg.BodyStream = stream;
    }

    // Reads the contents from the specified message.
    public Object Read(Message msg)
    {
      Stream bodyStream = msg.BodyStream;
      BinaryReader reader = new BinaryReader(bodyStream);
      // The whole body is read into one array sized from the stream length cast to int.
      int count = (int)(bodyStream.Length);
      byte[] Buffer = new byte[count];

      reader.Read(Buffer, 0, count);

      reader.Close();
      bodyStream.Close();

      return Buffer;
    }

    // Determines whether the formatter can deserialize the contents of the message.
    public Boolean CanRead(Message msg)
    {
      // Every message is accepted, since Read never interprets the body.
      return true;
    }

    // Makes a deep copy of the formatter.
    public Object Clone()
    {
      return new MQByteBufferFormatter();
    }
  }
}
