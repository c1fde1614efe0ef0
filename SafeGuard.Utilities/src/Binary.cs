using System;
using System.IO;
using System.Runtime.Serialization;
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
            /// The object made from the bytes, or null when they do not hold one made only of the
            /// given types (strings and numbers need not be given).
            /// </summary>
            public object FromArray(byte[] data, params Type[] types)
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new KnownTypesBinder(types);
                        return formatter.Deserialize(stream);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// Refuses every type that is not one of the given ones.
            /// </summary>
            private class KnownTypesBinder : SerializationBinder
            {
                private readonly Type[] _types;

                public KnownTypesBinder(Type[] types)
                {
                    _types = types;
                }

                public override Type BindToType(string assembly_name, string type_name)
                {
                    Type type = Type.GetType(type_name + ", " + assembly_name);
                    if (Array.IndexOf(_types, type) < 0)
                    {
                        throw new SerializationException("Not an expected type: " + type_name);
                    }
                    return type;
                }
            }
        }
    }
}
