/*
 * Turns objects and lists into JSON strings and back with DataContractJsonSerializer, always going
 * through UTF-8 bytes in a memory stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Utility
{
    /// <summary>
    /// JSON 序列化，日期为 "\/Date(ms+zzzz)\/"
    /// </summary>
    public static class JSONHelper
    {
        public static string Serialize<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// A List&lt;T&gt; argument binds to the generic T overload, and only an argument typed as
        /// IList&lt;T&gt; lands here. Copying it into a List&lt;T&gt; fixes the serializer's
        /// declared type whatever the runtime list type is.
        /// </summary>
        public static string Serialize<T>(IList<T> list)
        {
            return Serialize<List<T>>(new List<T>(list));
        }

        public static T Deserialize<T>(string json)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                // Malformed JSON or JSON of another shape makes ReadObject throw rather than
                // return a default.
                return (T)serializer.ReadObject(ms);
            }
        }

        public static IList<T> Deserializes<T>(string json)
        {
            return Deserialize<List<T>>(json);
        }
    }
}
