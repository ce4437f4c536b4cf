/*
 * Turns values into text and back for storage. Primitives and strings become plain
 * invariant-culture text, and anything else goes through Json.NET. Null, or failing input when
 * throwOnError is false, gives null or default(T). The overloads without an encoding pass
 * JsonEncoding.None.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Cydedex.Helpers
{
    public enum JsonEncoding
    {
        None
    }

    /// <summary>
    /// Primitives and strings are written as plain invariant text, other values as JSON.
    /// </summary>
    public static class Serializer
    {
        public static string Serialize<T>(T value, bool throwOnError)
        {
            return Serialize<T>(value, JsonEncoding.None, throwOnError);
        }

        /// <summary>
        /// The choice uses the static type T, not the runtime type, so Serialize&lt;object&gt;(5)
        /// goes through JSON. Decimal, DateTime, nullable and enum types are not primitive, so they
        /// become JSON too.
        /// </summary>
        public static string Serialize<T>(T value, JsonEncoding encoding, bool throwOnError)
        {
            if (value == null) return null;
            try
            {
                // Invariant culture writes 2.5 as "2.5" whatever the thread culture, so a reader
                // in another culture gets the same text.
                if (IsPlain(typeof(T)))
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                return JsonConvert.SerializeObject(value);
            }
            catch (Exception)
            {
                if (throwOnError) throw;
                return null;
            }
        }

        public static T Deserialize<T>(string text, bool throwOnError)
        {
            return Deserialize<T>(text, JsonEncoding.None, throwOnError);
        }

        /// <summary>
        /// Null text gives default(T); so does bad text unless throwOnError is set.
        /// </summary>
        public static T Deserialize<T>(string text, JsonEncoding encoding, bool throwOnError)
        {
            if (text == null) return default(T);
            try
            {
                if (IsPlain(typeof(T)))
                    return System.Web.Serialization.FromInvariantString<T>(text);
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (Exception)
            {
                if (throwOnError) throw;
                return default(T);
            }
        }

        /// <summary>
        /// Only the IsPrimitive types and string count as plain, and both directions use this same
        /// test.
        /// </summary>
        private static bool IsPlain(Type type)
        {
            return type.IsPrimitive || type == typeof(string);
        }
    }
}
