/*
 * Turns a received byte block into an object with BinaryFormatter and reports the outcome through
 * ObjectReceived. Each Parse call raises the event with a new ObjectResult that holds either the
 * decoded object or the exception, and passes the caller's SendingObject as sender instead of the
 * parser.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Cynotor.Sockets.Parsers
{
    /// <summary>
    /// object that contains the result of an object deserialization (not just to be
    /// used with ObjectParser
    /// </summary>
    public class ObjectResult : EventArgs
    {
        private Object decodedObject;

        private Exception exception;

        public ObjectResult()
        {
            decodedObject = null;
            exception = null;
        }

        /// <summary>
        /// object to return to receiver
        /// </summary>
        public Object oResult
        {
            get { return decodedObject; }
            set { decodedObject = value; }
        }

        /// <summary>
        /// Exception that occured
        /// </summary>
        public Exception DecodeException
        {
            get { return exception; }
            set { exception = value; }
        }
    }




    public class ObjectParser
    {
        public event EventHandler<ObjectResult> ObjectReceived;

        public ObjectParser()
        {

        }

        #region public methods
        /// <summary>
        /// Return object in args.objResult
        /// </summary>
        public void Parse(Byte[] buf, Int32 iSize, Object SendingObject)
        {
            try
            {
                // Only the first iSize bytes of buf are read; the stream wraps the array rather
                // than copying it.
                using (MemoryStream stream = new MemoryStream(buf, 0, iSize))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    ObjectResult args = new ObjectResult();
                    args.oResult = formatter.Deserialize(stream);

                    if (ObjectReceived != null)
                        ObjectReceived(SendingObject, args);
                }
            }
            catch (Exception e)
            {
                // Any failure, including one thrown by an ObjectReceived handler inside the try
                // block, lands here and is delivered as DecodeException with oResult left null.
                ObjectResult args = new ObjectResult();
                args.DecodeException = e;

                if (ObjectReceived != null)
                    ObjectReceived(SendingObject, args);
            }
        }
        #endregion
    }
}
