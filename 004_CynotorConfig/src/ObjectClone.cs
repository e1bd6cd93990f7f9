using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Cynotor.Config
{
    public static class ObjectClone
    {
        /// <summary>
        /// Perform a deep Copy of the object, using Binary Serialization to make a "deep copy". 
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="RealObject">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Clone<T>(T RealObject)
        {
            // The type and everything it references must be serializable for BinaryFormatter,
            // which is why Node carries [Serializable].
            T result;

            if (RealObject != null)
            {
                using (Stream objectStream = new MemoryStream())
                {
                    //Create a stream for the object
                    IFormatter formatter = new BinaryFormatter();
                    //Use BinaryFormatter to serialize and deserialize
                    formatter.Serialize(objectStream, RealObject);
                    // Rewinds so deserialization reads from the start of what was just written.
                    objectStream.Seek(0, SeekOrigin.Begin);
                    result = (T)formatter.Deserialize(objectStream);
                }
            }
            else
            {
                return default(T);
            }

            return result;
        }
    }
}
