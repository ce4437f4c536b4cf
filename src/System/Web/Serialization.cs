using System;
using System.Web;
using System.Text;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using System.IO;
using System.Runtime.Serialization.Json;

namespace System.Web
{
    public enum Encoder
    {
        None,
        Html,
        Url,
        GZipUtf8
    }

    public static class Serialization
    {
        public static string ToJson<T>(T obj) { return ToJson<T>(obj, Encoder.None, false); }

        public static string ToJson<T>(T obj, Encoder encoder, bool serializePrimitives)
        {
            string jsonTxt;

            if (obj == null) return null;

            //get the type 
            var type = typeof(T);

            //first check if we are serializing primitive types 
            //and the argument to serialize them is false 
            if (!serializePrimitives && (type.IsPrimitive || type.Name == "String"))
            {
                //just encode the object to string and return the object 
                jsonTxt = Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                var serializer = new
                   System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
                var stream = new System.IO.MemoryStream();
                serializer.WriteObject(stream, obj);
                stream.Position = 0;
                jsonTxt = new System.IO.StreamReader(stream).ReadToEnd();
            }

            //we will encode and compress it as per necessity 
            switch (encoder)
            {
                //compress and encode 
                case Encoder.Html:
                    return HttpUtility.HtmlEncode(jsonTxt);
                case Encoder.Url:
                    return HttpUtility.UrlEncode(jsonTxt);
               case Encoder.GZipUtf8:
                    return Cydedex.Compressor.CompressToBase64(jsonTxt);
                default:
                    return jsonTxt;
            }
        }





        public static T FromJson<T>(string jsonText) { return FromJson<T>(jsonText, Encoder.None, false, default(T)); }

        public static T FromJson<T>(string jsonText, Encoder encoder, bool deserializePrimitives) { return FromJson<T>(jsonText, encoder, deserializePrimitives, default(T)); }

        public static T FromJson<T>(string jsonText, Encoder encoder, bool deserializePrimitives, T defaultValueOnError)
        {
            if (jsonText == null) return default(T);

            //HtmlDecode if necesary
            switch (encoder)
            {
                case Encoder.Html:
                    jsonText = HttpUtility.HtmlDecode(jsonText);
                    break;
                case Encoder.Url:
                    jsonText = HttpUtility.UrlDecode(jsonText);
                    break;
                case Encoder.GZipUtf8:
                    jsonText = Cydedex.Compressor.UncompressFromBase64(jsonText, true);
                    break;
            }

            try
            {
                

                //get the type 
                var type = typeof(T);

                //first check if we are deserializing primitive types 
                //and the argument to deserialize them is false 
                if (!deserializePrimitives && (type.IsPrimitive || type.Name == "String"))
                {
                    //just convert the string to the object and return it 
                    return FromInvariantString<T>(jsonText);
                }

                var serializer =
                   new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));

                System.IO.Stream stream = new System.IO.MemoryStream(
                                       System.Text.Encoding.UTF8.GetBytes(jsonText));

                return (T)(serializer.ReadObject(stream));
            }
            catch (Exception)
            {
                return defaultValueOnError;
            }
        }

        public static T FromInvariantString<T>(string value)
        {
            return (T)(value == null ? default(T)
                : TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value));
        }

        //Compress An Object Into Binary And Encode/Decode into/From a Base64 String
        public static string SerializeAndCompress(Object obj, DateTime expirationDate)
        {
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();

                //serialize the object into stream
                formatter.Serialize(stream, obj);

                //get the binary value into a array to further zip it up
                byte[] values = stream.ToArray();

                //create the output memory stream which will hold the zipped values
                MemoryStream zipoutstream = new MemoryStream();

                //create object of Deflate Stream and set it to Compress, 
                DeflateStream zipStream = new DeflateStream(zipoutstream, CompressionMode.Compress);

                //write the binary ToArray into the Zip Stream which outputs the comprssed content.
                zipStream.Write(values, 0, values.Length);

                zipStream.Flush();
                zipStream.Close();

                //dont forget to close the stream – else .Net complains that 
                //the Zip format is wrong.

                //dump the zipped Array into a new Array 
                //which will now hold the Zipped Content
                byte[] zipvalues = zipoutstream.ToArray();

                //dont forget to convert the zipped stream to 
                //ToBase64String which will include all extra charcters 
                //not allowed in URL which are also generated while zipping
                return Convert.ToBase64String(zipvalues);

            }
            catch
            {
                throw;
            }
        }


        public static Object DecompressAndUnSerialize(string text)
        {
            Object obj = null;
            try
            {
                byte[] compressedBytes = Convert.FromBase64String(text);

                //create the input stream
                MemoryStream input = new MemoryStream(compressedBytes);
                input.Seek(0, SeekOrigin.Begin);

                //create the unzipped MemoryStream
                DeflateStream sourceStream = new DeflateStream(input, CompressionMode.Decompress, true);

                //return byte[] values read from stream
                byte[] bytes = ReadFullStream(sourceStream);

                sourceStream.Flush();
                sourceStream.Close();

                //read the unzipped bytestream into another memory stream
                //and Deserialize the memory stream into the object
                MemoryStream output = new MemoryStream(bytes);

                output.Seek(0, SeekOrigin.Begin);

                BinaryFormatter formatter = new BinaryFormatter();

                obj = formatter.Deserialize(output);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return obj;
        }


        /// <summary>
        /// Reads a byte array from the stream
        /// </summary>
        private static byte[] ReadFullStream(Stream stream)
        {
            //create a 32k buffer default is 32k
            byte[] buffer = new byte[32768];

            //get the binary data into the stream
            MemoryStream ms = new MemoryStream();

            try
            {
                while (true)
                {
                    //read the data given the length of the buffer
                    int read = stream.Read(buffer, 0, buffer.Length);

                    //if the read value is 0 return the byte[] array 
                    if (read <= 0)
                        return ms.ToArray();

                    //read the buffers and write to the Memorystream.
                    ms.Write(buffer, 0, read);
                }
            }
            finally
            {
                ms.Dispose();
            }
        }

    }
}
