/*
 * Converts objects to and from UTF-8 JSON text. The reading side turns every failure into a
 * default value, so empty or bad text gives null for a class type instead of an exception.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ToolHelper.Serializa
{
    /// <summary>
    /// JSON through DataContractJsonSerializer, so [DataContract]/[DataMember] names are the wire names.
    /// </summary>
    public class SerializerHelper
    {
        public static string SerializerObject(object obj)
        {
            if (obj == null)
            {
                // A null object gives null, not the JSON text "null".
                return null;
            }
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                // The serializer writes UTF-8 bytes, which are decoded back into the string.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Returns default(T) when the text is empty or can't be parsed as T.
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    return (T)serializer.ReadObject(stream);
                }
            }
            catch (Exception)
            {
                // Any failure, whether malformed JSON or a shape that does not fit T, lands here.
                // For a value type T such as int the result is 0, which looks the same as a real
                // 0.
                return default(T);
            }
        }
    }
}
