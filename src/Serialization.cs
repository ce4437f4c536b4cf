/*
 * Converts objects to and from text, either as JSON through DataContractJsonSerializer or, for
 * primitives and strings when the flag is false, as invariant-culture plain text, and can then
 * HTML- or URL-encode the result. FromJson reverses the steps, decoding first and parsing second,
 * so callers must pass the same Encoder and flag used with ToJson.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;

public enum Encoder { None, Html, Url }

public static class Serialization
{
    /// <summary>
    /// A null object yields null rather than the JSON text null, whichever encoder is chosen.
    /// </summary>
    public static string ToJson<T>(T obj, Encoder encoder, bool serializePrimitives)
    {
        if (obj == null) return null;

        string jsonText;
        System.Type type = typeof(T);

        // With serializePrimitives false, primitives and strings are written as invariant text, so
        // a string comes out without JSON quotes and a double as FromJson reads it back with the
        // invariant culture.
        if (!serializePrimitives && (type.IsPrimitive || type.Name == "String"))
        {
            jsonText = System.Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            DataContractJsonSerializer d = new DataContractJsonSerializer(typeof(T));
            var stream = new MemoryStream();
            d.WriteObject(stream, obj);
            // Rewinds after writing; otherwise the reader would start at the end and return an
            // empty string.
            stream.Position = 0;
            jsonText = new StreamReader(stream).ReadToEnd();
        }

        // Encoding is applied last, to the finished text of either format.
        switch (encoder)
        {
            case Encoder.Html: return HttpUtility.HtmlEncode(jsonText);
            case Encoder.Url: return HttpUtility.UrlEncode(jsonText);
            default: return jsonText;
        }

    }

    public static T FromJson<T>(string jsonText, Encoder encoder, bool deserializePrimitives)
    {
        // Falls back to default(T), so bad input gives 0 for int and null for a reference type.
        return FromJson<T>(jsonText, encoder, deserializePrimitives, default(T));
    }

    public static T FromJson<T>(string jsonText, Encoder encoder, 
        bool deserializePrimitives, T defaultValueOnError)
    {
        // Decoding runs before the try, so only parsing and conversion failures become
        // defaultValueOnError.
        switch (encoder)
        {
            case Encoder.Html: jsonText = HttpUtility.HtmlDecode(jsonText); break;
            case Encoder.Url: jsonText = HttpUtility.UrlDecode(jsonText); break;
        }

        try
        {
            System.Type type = typeof(T);

            if (!deserializePrimitives && (type.IsPrimitive || type.Name == "String"))
            {
                return FromInvariantString<T>(jsonText);
            }

            DataContractJsonSerializer d = new DataContractJsonSerializer(typeof(T));
            return (T)d.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(jsonText)));
        }
        catch (Exception)
        {
            return defaultValueOnError;
        }
    }

    public static T FromInvariantString<T>(string value)
    {
        // Null gives default(T); otherwise the type's converter parses with the invariant culture,
        // so "3.5" becomes 3.5 for double under any current culture.
        return value == null
            ? default(T)
            : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
    }
}
