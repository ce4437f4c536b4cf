using System.Collections.Specialized;
using System.Web;
using Cydedex.Helpers;

namespace Cydedex
{
    /// <summary>
    /// Query string pairs, held as Request.QueryString shows them after the round trip.
    /// </summary>
    public class QueryStringBuilder : NameValueCollection
    {
        public QueryStringBuilder()
            : this(false, null)
        {
        }

        public QueryStringBuilder(bool includeCurrentQueryString)
            : this(includeCurrentQueryString, null)
        {
        }

        /// <summary>
        /// Starts from the current query when asked; the given pairs replace those of the same key.
        /// </summary>
        public QueryStringBuilder(bool includeCurrentQueryString, NameValueCollection pairs)
        {
            if (includeCurrentQueryString)
                Add(StorageUser.Context.Request.QueryString);
            if (pairs != null)
                foreach (string key in pairs)
                    Set(key, pairs[key]);
        }

        /// <summary>
        /// Adds one pair. The value is serialized, then URL-encoded, compressed and encrypted in
        /// that order, the reverse of Storage.QueryString.Get; a value neither compressed nor
        /// encrypted is URL-encoded by ToString alone, as ASP.NET decodes it once.
        /// </summary>
        public QueryStringBuilder Append<T>(string key, T value, bool compress, bool encrypt, bool urlEncode)
        {
            string text = Serializer.Serialize(value, true);
            if (urlEncode && (compress || encrypt)) text = HttpUtility.UrlEncode(text);
            if (compress) text = Compressor.CompressToBase64(text);
            if (encrypt) text = CookieEncryptor.Encrypt(text);
            Set(key, text);
            return this;
        }

        public QueryStringBuilder Clone()
        {
            return new QueryStringBuilder(false, this);
        }

        /// <summary>
        /// "k=v&amp;k2=v2" without "?", each key and value URL-encoded by LocalBase.ToQueryText.
        /// </summary>
        public override string ToString()
        {
            return LocalBase.ToQueryText(this);
        }
    }
}
