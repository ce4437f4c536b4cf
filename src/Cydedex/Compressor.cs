using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Cydedex
{
    /// <summary>
    /// Compresses text as GZip of its UTF-8 bytes, written as Base64. Null passes through.
    /// </summary>
    public static class Compressor
    {
        public static string CompressToBase64(string text)
        {
            if (text == null) return null;
            var output = new MemoryStream();
            using (var zip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                zip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }

        /// <summary>
        /// Text that is no compressed Base64 throws when throwOnError is set, else gives null.
        /// </summary>
        public static string UncompressFromBase64(string text, bool throwOnError)
        {
            if (text == null) return null;
            try
            {
                using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress))
                using (var reader = new StreamReader(zip, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (Exception)
            {
                if (throwOnError) throw;
                return null;
            }
        }
    }
}
