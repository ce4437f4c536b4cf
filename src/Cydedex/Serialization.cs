/*
 * Turns values into text and back. Primitives and strings go through invariant-culture conversion,
 * and other types through DataContractJsonSerializer. ToJson may then apply an HTML, URL or GZip
 * encoder, and FromJson undoes that same encoder before it parses.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using Cydedex;

namespace Cydedex
{

    public static class Serialization
    {
        public static string ToJson<T>(T obj)
        {
            return ToJson(obj, Encoder.None, false);
        }

        public static string ToJson<T>(T obj, Encoder encoder, bool serializePrimitives)
        {
            if (obj == null) return null;
            string json;
            Type type = typeof(T);
            // A string stays raw unless serializePrimitives is set, so "abc" gives abc and not
            // "\"abc\"". FromJson must be called with the matching flag to read the value back.
            if (!serializePrimitives && (type.IsPrimitive || type.Name == "String"))
            {
                json = Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                MemoryStream stream = new MemoryStream();
                serializer.WriteObject(stream, obj);
                // The stream is rewound here because WriteObject leaves the position at the end,
                // where ReadToEnd would return nothing.
                stream.Position = 0;
                StreamReader sr = new StreamReader(stream);
                json = sr.ReadToEnd();
            }
            switch (encoder)
            {
                case Encoder.Html: return HttpUtility.HtmlEncode(json);
                case Encoder.Url: return HttpUtility.UrlEncode(json);
                case Encoder.GZipUtf8: return Compression.ZipToUtf8(json);
            }
            return json;
        }

        public static T FromJson<T>(string jsonText)
        {
            return FromJson<T>(jsonText, Encoder.None, false, default(T));
        }

        public static T FromJson<T>(string jsonText, Encoder encoder, bool deserializePrimitives)
        {
            return FromJson<T>(jsonText, encoder, deserializePrimitives, default(T));
        }

        public static T FromJson<T>(string jsonText, Encoder encoder, bool deserializePrimitives, T defaultValueOnError)
        {
            // Null input gives default(T), not defaultValueOnError.
            if (jsonText == null) return default(T);
            // Decoding happens before the try, so an exception thrown while decoding reaches the
            // caller instead of giving defaultValueOnError.
            switch (encoder)
            {
                case Encoder.Html: jsonText = HttpUtility.HtmlDecode(jsonText); break;
                case Encoder.Url: jsonText = HttpUtility.UrlDecode(jsonText); break;
                case Encoder.GZipUtf8: jsonText = Compression.UnzipFromUtf8(jsonText); break;
            }
            try
            {
                Type type = typeof(T);
                if (!deserializePrimitives && (type.IsPrimitive || type.Name == "String"))
                {
                    var t = FromInvariantString<T>(jsonText);
                    return t;
                }
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                return (T)ser.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(jsonText)));
            }
            catch (Exception)
            {
                // Any parse failure ends here, e.g. "abc" read as int returns defaultValueOnError.
                return defaultValueOnError;
            }
        }

        public static T FromInvariantString<T>(string value)
        {
            // The invariant culture makes "1.5" parse as the double 1.5 whatever the server
            // culture is.
            return (value != null) ? (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value) : default(T);
        }
    }
}
