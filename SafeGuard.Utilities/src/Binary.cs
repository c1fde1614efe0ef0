using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SafeGuard.Utilities
{
    /// <summary>
    /// Binary helpers. A class rather than a namespace, so that callers with
    /// "using SafeGuard.Utilities;" can write Binary.Serialize.
    /// </summary>
    public static class Binary
    {
        /// <summary>
        /// Turns serializable objects into bytes and back with the BinaryFormatter.
        /// </summary>
        public class Serialize
        {
            /// <summary>
            /// The object's bytes.
            /// </summary>
            public byte[] ToArray(object value)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, value);
                    return stream.ToArray();
                }
            }

            /// <summary>
            /// The object made from the bytes, or null when they do not hold one.
            /// </summary>
            public object FromArray(byte[] data)
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        return new BinaryFormatter().Deserialize(stream);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
