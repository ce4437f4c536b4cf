using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web.Security;
using System.Web.UI;
using System.Web.Caching;
using System.Web.SessionState;

namespace System.Web
{
    public class LocalBase
        {
        #region Page level
        #region Properties
        protected static HttpContext _ctx { get { return HttpContext.Current; } }
        public static TimeSpan DefaultSessionLifeTime
        {
            get { return TimeSpan.FromMinutes(_ctx.Session.Timeout); }
            set { _ctx.Session.Timeout = (int)value.TotalMinutes; }
        }
        #endregion
        #endregion



        #region cookies

        /// <summary>
        /// Univars uses this character as a seprator between cookie key groups, eg: "key_value"
        /// </summary>
        public static char KeyDelimiter = '_';

        /// <summary>
        /// Indicator as to whether the browser accepts cookies or not
        /// </summary>
        public static bool CookiesSupported { get { return _ctx.Request.Browser.Cookies; } }

        /// <summary>
        /// The default lifetime for a cookie, equals 100 days
        /// </summary>
        public static TimeSpan DefaultCookieLifeTime = TimeSpan.FromDays(100);

        /// <summary>
        /// Generates a cookie with the given (explicit or implicit) lifetime and no compression
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static bool SetCookie<T>(string key, T value)
        {
            return SetCookie(key, value, DefaultCookieLifeTime, false, null, null, null, null);
        }
        /// <summary>
        /// Generates a cookie with the given (explicit or implicit) lifetime and optional compression
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="compressValue"></param>
        public static bool SetCookie<T>(string key, T value, bool compressValue)
        {
            return SetCookie(key, value, DefaultCookieLifeTime, compressValue, null, null, null, null);
        }

        /// <summary>
        /// Generates a cookie with the given lifetime and optional compression
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="lifeTime"></param>
        /// <param name="compressValue"></param>
        /// <returns></returns>
        public static bool SetCookie<T>(string key, T value, TimeSpan lifeTime, bool compressValue)
        {
            return SetCookie(key, value, lifeTime, compressValue, null, null, null, null);
        }

        /// <summary>
        /// Generates a cookie with the given lifetime, optional compression and additional cookie settings
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="lifeTime"></param>
        /// <param name="compressValue"></param>
        /// <param name="path"></param>
        /// <param name="domain"></param>
        /// <param name="httpOnly"></param>
        /// <param name="secure"></param>
        /// <returns></returns>
        public static bool SetCookie<T>(string key, T value, TimeSpan lifeTime, bool compressValue, string path, string domain, bool? httpOnly, bool? secure)
        {
            // Convert to JSON
            string strValue = Serialization.ToJson<T>(value);

            if (compressValue)
                return SetCookie(key, Cydedex.Compressor.CompressToBase64(strValue), lifeTime, false, path, domain, httpOnly, secure);
            else
                return SetCookie(key, strValue, lifeTime, false, path, domain, httpOnly, secure);
        }

        /// <summary>
        /// Sets a cookie with no compression
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SetCookie(string key, string value)
        {
            return SetCookie(key, value, DefaultCookieLifeTime, false, null, null, null, null);
        }

        /// <summary>
        /// Sets a cookie with optional compression
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="compressValue"></param>
        /// <returns></returns>
        public static bool SetCookie(string key, string value, bool compressValue)
        {
            return SetCookie(key, value, DefaultCookieLifeTime, compressValue, null, null, null, null);
        }
        /// <summary>
        /// Sets a cookie with the given lifetime and no compression
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="lifeTime"></param>
        /// <returns></returns>
        public static bool SetCookie(string key, string value, TimeSpan lifeTime)
        {
            return SetCookie(key, value, lifeTime, false, null, null, null, null);
        }

        /// <summary>
        /// Sets a cookie with the given lifetime and optional compression
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="lifeTime"></param>
        /// <param name="compressValue"></param>
        /// <returns></returns>
        public static bool SetCookie(string key, string value, TimeSpan lifeTime, bool compressValue)
        {
            return SetCookie(key, value, lifeTime, compressValue, null, null, null, null);
        }

        /// <summary>
        /// Sets a cookie with the given lifetime, optional compression, plus some additional cookie settings.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="lifeTime"></param>
        /// <param name="compressValue"></param>
        /// <param name="path"></param>
        /// <param name="domain"></param>
        /// <param name="httpOnly"></param>
        /// <param name="secure"></param>
        /// <returns></returns>
        public static bool SetCookie(string key, string value, TimeSpan lifeTime, bool compressValue, string path, string domain, bool? httpOnly, bool? secure)
        {


            HttpCookie cookie;

            if (!CookiesSupported)
                return false;


            // The key might contain a group seprator (Univars uses "_" by default)
            HttpResponse response = _ctx.Response;
            HttpRequest request = _ctx.Request;
            try
            {
                // Compress?
                if (compressValue)
                    value = Cydedex.Compressor.CompressToBase64(value);

                string[] cookieKeys = key.Split(new char[] { KeyDelimiter }, 2);
                bool isMultiValueCookieKey = cookieKeys.Length > 1;

                if (!isMultiValueCookieKey)
                {
                    cookie = response.Cookies[key];
                    cookie.Value = value;

                    // Also add it the request cookie collection to keep it synchronized, because sometimes code might be depending
                    // on the new cookie's existance by looking for it in the request collection.
                    request.Cookies.Set(cookie);
                }
                else
                {
                    // Start from the cookie the browser sent, so its other sub-values are kept
                    if (Array.IndexOf(response.Cookies.AllKeys, cookieKeys[0]) < 0 && request.Cookies[cookieKeys[0]] != null)
                        response.Cookies.Add(new HttpCookie(cookieKeys[0], request.Cookies[cookieKeys[0]].Value));
                    cookie = response.Cookies[cookieKeys[0]];
                    cookie[cookieKeys[1]] = value;
                    // A null sub-value is removed alone, and the cookie keeps the others
                    if (value == null)
                        cookie.Values.Remove(cookieKeys[1]);
                    request.Cookies.Set(cookie);
                }

                // Set cookie options
                if (value == null && !isMultiValueCookieKey)
                {
                    // Set cookie expiry in the past so it gets deleted by the browser
                    cookie.Expires = DateTime.Now.AddDays(-1);
                }
                else
                {
                    // Set cookie expiry in the future
                    cookie.Expires = DateTime.Now.Add(lifeTime);
                }
                if (path != null)
                    cookie.Path = path;
                if (domain != null)
                    cookie.Domain = domain;
                if (httpOnly != null)
                    cookie.HttpOnly = httpOnly.Value;
                if (secure != null)
                    cookie.Secure = secure.Value;

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Gets the value of a cookie identified by the given key, and deserializes it from JSON to the given type parameter.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetCookie<T>(string key)
        {
            return GetCookie<T>(key, false);
        }
        /// <summary>
        /// Gets the value of a cookie identified by the given key, and deserializes it from JSON to the given type parameter.
        /// Also decompresses the value if it was compressed.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetCookie<T>(string key, bool decompress)
        {
            return Serialization.FromJson<T>(GetCookie(key, decompress));
        }

        /// <summary>
        /// Gets the value of a cookie identified by the given key.
        /// If the cookie is not found, or is expired it return null.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetCookie(string key)
        {


            return GetCookie(key, false);
        }
        /// <summary>
        /// Gets the value of a cookie identified by the given key.
        /// If the cookie is not found, or is expired it return null.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetCookie(string key, bool decompress)
        {

            if (!CookiesSupported)
                return null;

            string ret = null;

            // The key might contain a group seprator (Univars uses "_" by default)
            string[] cookieKeys = key.Split(new char[] { KeyDelimiter }, 2);

            HttpCookie cookie = null;
            try
            {
                cookie = _ctx.Request.Cookies[cookieKeys[0]];
            }
            catch (HttpRequestValidationException exp)
            {
                _ctx.Response.Cookies.Clear();
                _ctx.Request.Cookies.Clear();
                throw new HttpRequestValidationException(exp.Message + "\n This error occured because some HTML like characters were found in the cookie.\n Please note that as a security measure Cydedex clears all cookies when this happens.", exp.InnerException);
            }
            catch (Exception e)
            {
                throw new ArgumentException(e.Message, e);
            }
            if (cookie != null)
            {
                if (cookieKeys.Length < 2)
                    ret = cookie.Value;
                else
                    ret = cookie[cookieKeys[1]];
            }


            if (decompress)
                ret = Cydedex.Compressor.UncompressFromBase64(ret, true);

            return ret;
        }

        /// <summary>
        /// Sets a cookie from the value's JSON, with optional compression and encryption, through Cydedex.Storage.Cookie.
        /// </summary>
        public static bool SetCookie<T>(string key, T value, TimeSpan lifeTime, bool compressValue, bool encryptValue, string path, string domain, bool? httpOnly, bool? secure)
        {
            return Cydedex.Storage.Cookie.Set(key, Serialization.ToJson<T>(value), lifeTime, compressValue, encryptValue, path, domain, httpOnly, secure);
        }

        /// <summary>
        /// Gets the value of a cookie, decompressed and decrypted as asked, through Cydedex.Storage.Cookie.
        /// </summary>
        public static string GetCookie(string key, bool decompress, bool decrypt)
        {
            return Cydedex.Storage.Cookie.Get(key, decompress, decrypt, true);
        }

        #endregion

        #region session
        /// <summary>
        /// Gets or sets the session timeout for the currently logged in user
        /// </summary>
        public static int SessionTimeOut
        {
            get { return _ctx.Session.Timeout; }
            set { _ctx.Session.Timeout = value; }
        }
        /// <summary>
        /// Gets a session item identified by a given key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetSession(string key)
        {
            return GetSession<string>(key);
        }
        /// <summary>
        /// Gets a session item identified by a given key, and deserializes it to the given generic type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetSession<T>(string key)
        {
            if (_ctx.Session == null)
                throw new InvalidOperationException("The session state cannot be accessed before the PreInit event of the page.");

            object value = _ctx.Session[key];
            if (value != null)
                return (T)value;
            else
                return default(T);
        }
        /// <summary>
        /// Stores an untyped (dynamic) object in session variable identified by a certain key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetSession(string key, object value)
        {
            SetSession<object>(key, value);
        }
        /// <summary>
        /// Stores a typed object in session variable identified by a certain key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetSession<T>(string key, T value)
        {
            if (value != null)
                _ctx.Session[key] = value;
            else
                _ctx.Session.Remove(key);
        }
        #endregion

        #region query string
        private static NameValueCollection GetEditableCopy(NameValueCollection originalQueryString)
        {
            NameValueCollection queryString = new NameValueCollection();
            if (originalQueryString != null)
                queryString.Add(originalQueryString);
            return queryString;
        }

        public static string GetQueryString()
        {
            return _ctx.Request.Url.Query;
        }
        /// <summary>
        /// Gets a query string value and De-serializes it to the strongly typed parameter T.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetQueryString<T>(string key)
        {
            return GetQueryString<T>(key, false);
        }

        /// <summary>
        /// Gets a query string value (optionally uncompressed) and De-serializes it to the strongly typed parameter T.
        /// Use this method to retrieve a value that was possibly stored using the implicit compresion flag in the other query string editing methods
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetQueryString<T>(string key, bool uncompress)
        {
            return Serialization.FromJson<T>(GetQueryString(key, uncompress));
        }
        /// <summary>
        /// Gets a compress query string value and De-serializes it to a string.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetQueryString(string key)
        {
            return GetQueryString(key, false);
        }
        /// <summary>
        /// Gets a compress query string value and De-serializes it to a string.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetQueryString(string key, bool uncompress)
        {
            string value = _ctx.Request.QueryString[key];

            if (uncompress)
                return HttpUtility.UrlDecode(Cydedex.Compressor.UncompressFromBase64(value, true), System.Text.Encoding.UTF8);
            else
                return value;
        }

        /// <summary>
        /// Gets a query string value, uncompressed and decrypted as asked, through Cydedex.Storage.QueryString.
        /// </summary>
        public static string GetQueryString(string key, bool uncompress, bool decrypt)
        {
            return Cydedex.Storage.QueryString.Get(key, uncompress, decrypt);
        }

        /// <summary>
        /// Modifies the value an item in the Query string collection and causes the page to refresh using the query string collection.
        /// This is a destructive method and will remove existing items in the query string that have not been explicitly addeed or updated.
        /// To preserve the current query string values, use the overload that takes the originalQueryString parameter. 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static NameValueCollection SetQueryString(string key, string value)
        {
            return SetQueryString<string>(key, value, false);
        }
        /// <summary>
        /// Modifies the value an item in the Query string collection (optinally) stopping the page from refreshing.
        /// When skipRefresh is set to true, and no other query values are changed in other method calls, the calling page will need to request a 
        /// postback in order to persist the updated query string values.
        /// This is a destructive method and will remove existing items in the query string that have not been explicitly addeed or updated.
        /// To preserve the current query string values, use the overload that takes the originalQueryString parameter. 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static NameValueCollection SetQueryString(string key, string value, bool skipRefresh)
        {
            return SetQueryString<string>(key, value, false, skipRefresh);
        }
        /// <summary>
        /// Modifies the value an item in the Query string collection (optinally) stopping the page from refreshing.
        /// When skipRefresh is set to true, and no other query values are changed in other method calls, the calling page will need to request a 
        /// postback in order to persist the updated query string values.
        /// This method gives you the option to not clear the existing query string, by setting replaceOriginal to false.
        /// Setting replaceOriginal to false will cause the method to not clear the existing query string and include prior set values and the value passed into the method 
        /// to be preserved.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="replaceOriginal"></param>
        /// <param name="skipRefresh"></param>
        public static NameValueCollection SetQueryString(string key, string value, bool replaceOriginal, bool skipRefresh)
        {
            return SetQueryString<string>(key, value, replaceOriginal, false, skipRefresh);
        }

        public static NameValueCollection SetQueryString(NameValueCollection originalQueryString, string key, string value, bool compressValue, bool skipRefresh)
        {
            return SetQueryString<string>(originalQueryString, key, value, compressValue, skipRefresh);
        }

        /// <summary>
        /// Modifies the value an item in the Query string collection and causes the page to refresh using the query string collection.
        /// This is a destructive method and will remove existing items in the query string that have not been explicitly addeed or updated.
        /// To preserve the current query string values, use the overload that takes the originalQueryString parameter. 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static NameValueCollection SetQueryString<T>(string key, T value)
        {
            return SetQueryString<T>(_ctx.Request.QueryString, key, value, false, false);
        }
        /// <summary>
        /// Modifies the value an item in the Query string collection (optionally using compression) and causes the page to refresh using the query string collection.
        /// This is a destructive method and will remove existing items in the query string that have not been explicitly addeed or updated.
        /// To preserve the current query string values, use the overload that takes the originalQueryString parameter. 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static NameValueCollection SetQueryString<T>(string key, T value, bool compressValue)
        {
            return SetQueryString<T>(_ctx.Request.QueryString, key, value, compressValue, false);
        }
        /// <summary>
        /// Modifies the value an item in the Query string collection (optionally using compression) and selectively refreshes the page using the query string collection.
        /// When skipRefresh is set to true, and no other query values are changed in other method calls, the calling page will need to request a 
        /// postback in order to persist the updated query string values.
        /// This is a destructive method and will remove existing items in the query string that have not been explicitly addeed or updated.
        /// To preserve the current query string values, use the overload that takes the originalQueryString parameter. 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static NameValueCollection SetQueryString<T>(string key, T value, bool compressValue, bool skipRefresh)
        {
            return SetQueryString<T>(_ctx.Request.QueryString, key, value, compressValue, skipRefresh);
        }
        /// <summary>
        /// Modifies the value an item in the Query string collection (optionally using compression) and selectively refreshes the page using the query string collection.
        /// This method give you the option to not clear the existing query string, by setting replaceOriginal to false.
        /// Setting replaceOriginal to false will cause the method to not clear the existing query string and include prior set values and the value passed into the method 
        /// to be preserved.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="replaceOriginal"></param>
        public static NameValueCollection SetQueryString<T>(string key, T value, bool replaceOriginal, bool compressValue, bool skipRefresh)
        {
            return SetQueryString<T>(replaceOriginal ? null : _ctx.Request.QueryString, key, value, compressValue, skipRefresh);
        }
        /// <summary>
        ///  Modifies the value an item in the Query string collection (optionally using compression) and selectively refreshes the page using the query string collection.
        ///  This method add the possibility to pass in the original current querystring collection using the originalQueryString parameter.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="compressValue"></param>
        /// <param name="skipRefresh"></param>
        /// <param name="originalQueryString"></param>
        public static NameValueCollection SetQueryString<T>(NameValueCollection originalQueryString, string key, T value, bool compressValue, bool skipRefresh)
        {
            NameValueCollection queryString = GetEditableCopy(originalQueryString);
            // ToQueryText URL-encodes the value; compressed text is URL-encoded before it is compressed too
            string strValue = Serialization.ToJson<T>(value, compressValue ? Encoder.Url : Encoder.None, false);
            if (compressValue)
                strValue = Cydedex.Compressor.CompressToBase64(strValue);

            if (value != null)
            {
                if (queryString[key] == null)
                    queryString.Add(key, strValue);
                else
                    queryString[key] = strValue;
            }
            else
            {
                queryString.Remove(key);

            }

            if (!skipRefresh)
                _ctx.Response.Redirect(_ctx.Request.Url.AbsolutePath + "?" + ToQueryText(queryString));
            return queryString;
        }

        /// <summary>
        /// Converts a NameValueCollection to query text, each key and value URL-encoded.
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public static string ToQueryText(NameValueCollection queryString)
        {
            string queryText = "";
            for (int i = 0; i < queryString.Count; i++)
            {
                queryText += string.Format("{0}{1}={2}", i == 0 ? "" : "&", HttpUtility.UrlEncode(queryString.Keys[i]), HttpUtility.UrlEncode(queryString[i]));
            }
            if (queryText.Length > 2048)
                throw new ArgumentOutOfRangeException("queryString", "The size of the query string has reached " + queryText.Length + "(Maximum allowed is 2048).");

            return queryText;
        }

        /// <summary>
        /// Generates a query string text formatted as key1=value&key2=value2
        /// </summary>
        /// <param name="keyValuePairs">Pass in an arrey of key-value pairs that will be used to contsruct the querystring. Since the value is an object, the method will use it's ToString method</param>
        /// <returns></returns>
        public static string ToQueryText(bool clearActualQueryString, params object[] keyValuePairs)
        {
            NameValueCollection queryString = GetEditableCopy(clearActualQueryString ? null : _ctx.Request.QueryString);
            if (keyValuePairs != null)
                for (int i = 0; i < keyValuePairs.Length; i += 2)
                {
                    if (keyValuePairs[i + 1] != null)
                    {
                        if (queryString[keyValuePairs[i].ToString()] == null)
                            queryString.Add(keyValuePairs[i].ToString(), keyValuePairs[i + 1].ToString());
                        else
                            queryString[keyValuePairs[i].ToString()] = keyValuePairs[i + 1].ToString();
                    }
                }

            return ToQueryText(queryString);
        }


        /// <summary>
        /// Copies all values in the current Query String to the SESSION variable, keeping the url as is.
        /// </summary>
        /// <param name="clearQueryString"></param>
        public static void CopyQueryStringToSession(bool clearQueryString)
        {
            NameValueCollection queryString = _ctx.Request.QueryString;
            foreach (string key in queryString)
            {
                SetSession<string>(key, queryString[key]);
            }

            if (clearQueryString)
                ClearAnchorAndQueryString();
        }

        /// <summary>
        /// Copies all values in the current Query String to a cookie pool that will expire according to the lifetime parameter, keeping the url clean.
        /// </summary>
        /// <param name="lifetime"></param>
        /// <param name="clearQueryString"></param>
        public static void CopyQueryStringToCookie(TimeSpan lifetime, bool clearQueryString)
        {
            NameValueCollection queryString = _ctx.Request.QueryString;
            foreach (string key in queryString)
            {
                SetCookie(key, queryString[key], lifetime);
            }

            if (clearQueryString)
                ClearAnchorAndQueryString();
        }

        public static void ClearAnchorAndQueryString()
        {
            _ctx.Response.Redirect(_ctx.Request.Url.AbsolutePath);
        }
        #endregion

        #region Navigation
        public static string GetAnchor(string url)
        {
            string[] val = url.Split('#');

            return val.Length > 1 ? val[1] : null;
        }
        public static void SetAnchor(Control control)
        {
            LocalBase.RedirectTo(_ctx.Request.Url.PathAndQuery, "", control.ClientID);
        }
        public static void SetAnchor(string anchor)
        {
            LocalBase.RedirectTo(_ctx.Request.Url.PathAndQuery, "", anchor);
        }
        public static void RedirectTo(string url, string queryString)
        {

            RedirectTo(url, queryString, null);
        }

        public static void RedirectTo(string url, string queryString, string anchor)
        {

            _ctx.Response.Redirect(CreateUrl(url, queryString, anchor));

        }

        public static string CreateUrl(string baseUrl, string queryString, string anchor)
        {

            if (!string.IsNullOrEmpty(queryString))
                baseUrl = baseUrl.TrimEnd('?') + "?" + queryString.TrimStart('?');

            if (!string.IsNullOrEmpty(anchor))
                baseUrl = baseUrl.TrimEnd('#') + "#" + anchor.TrimStart('#');

            return baseUrl;
        }

        public static void RefreshPage()
        {
            _ctx.Response.Redirect(_ctx.Request.Url.PathAndQuery, true);
        }

        #endregion

        #region caching

        public static TimeSpan DefaultCacheLifeTime = TimeSpan.FromMinutes(20);

        /// <summary>
        /// Inserts an object into the threaded cache. If the object already exists, it is overwritten. The object will apply for the current user's session only.
        /// Each session has it's own version of the cached object.
        /// </summary>
        /// <param name="key">A key by which the object in the cache will be identified for later retrieval</param>
        /// <param name="value">The object to cache</param>
        public static void SetCache(string key, object value)
        {
            SetCache<object>(key, value, DefaultCacheLifeTime, null, CacheItemPriority.Normal, null);
        }
        /// <summary>
        /// Inserts an object into the threaded cache. If the object already exists, it is overwritten. The object will apply for the current user's session only.
        /// Each session has it's own version of the cached object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">A key by which the object in the cache will be identified for later retrieval</param>
        /// <param name="value">The object to cache</param>
        public static void SetCache<T>(string key, T value)
        {
            SetCache<T>(key, value, DefaultCacheLifeTime, null, CacheItemPriority.Normal, null);
        }
        /// <summary>
        /// Inserts an object instance into the threaded cache with the specified key, a lifetime. If the object already exists, it is overwritten. The object will apply for the current user's session only.
        /// Each session has it's own version of the cached object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">A key by which the object in the cache will be identified for later retrieval</param>
        /// <param name="value">The object to cache</param>
        /// <param name="lifeTime"></param>
        public static void SetCache<T>(string key, T value, TimeSpan lifeTime)
        {
            SetCache<T>(key, value, lifeTime, null, CacheItemPriority.Normal, null);
        }
        public static void SetCache<T>(string key, T value, TimeSpan lifeTime, CacheDependency cacheDependency, CacheItemPriority cacheItemPriority, CacheItemRemovedCallback cacheItemRemovedCallback)
        {
            SetSharedCache<T>(_ctx.Session.SessionID + KeyDelimiter + key, value, lifeTime, cacheDependency, cacheItemPriority, cacheItemRemovedCallback);
        }
        /// <summary>
        /// Gets a cached object identified by the given key. If the object doesn't exist or has expired, NULL is returned
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetCache(string key)
        {
            return GetCache<string>(key);
        }
        /// <summary>
        /// Gets a cached object identified by the given key. If the object doesn't exist or has expired, NULL is returned
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetCache<T>(string key)
        {
            return GetSharedCache<T>(_ctx.Session.SessionID + KeyDelimiter + key);
        }

        /// <summary>
        /// Inserts an object into the threaded cache. If the object already exists, it is overwritten. The object will apply for all sessions.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetSharedCache(string key, object value)
        {
            SetSharedCache<object>(key, value, DefaultCacheLifeTime, null, CacheItemPriority.Normal, null);
        }

        /// <summary>
        /// Inserts an object into the threaded cache. If the object already exists, it is overwritten. The object will apply for all sessions.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetSharedCache<T>(string key, T value)
        {
            SetSharedCache<T>(key, value, DefaultCacheLifeTime, null, CacheItemPriority.Normal, null);
        }
        /// <summary>
        /// Inserts an object into the threaded cache with the specified cache key and a lifetime. If the object already exists, it is overwritten. The object will apply for all sessions.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="lifeTime"></param>
        public static void SetSharedCache<T>(string key, T value, TimeSpan lifeTime)
        {
            SetSharedCache<T>(key, value, lifeTime, null, CacheItemPriority.Normal, null);
        }
        /// <summary>
        /// Inserts an object into the threaded cache with the specified cache key, dependencies and a lifetime. If the object already exists, it is overwritten. The object will apply for all sessions.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="lifeTime"></param>
        /// <param name="cacheDependencies"></param>
        /// <param name="cacheItemPriority"></param>
        /// <param name="cacheItemRemovedCallback"></param>
        public static void SetSharedCache<T>(string key, T value, TimeSpan lifeTime, CacheDependency cacheDependencies, CacheItemPriority cacheItemPriority, CacheItemRemovedCallback cacheItemRemovedCallback)
        {
            if (value != null)
                HttpRuntime.Cache.Insert(key, value, cacheDependencies, DateTime.Now.Add(lifeTime), Cache.NoSlidingExpiration, cacheItemPriority, cacheItemRemovedCallback);
            else
                HttpRuntime.Cache.Remove(key);
        }
        /// <summary>
        /// Gets a cached object identified by the given key. If the object doesn't exist or has expired, NULL is returned
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetSharedCache(string key)
        {
            return GetSharedCache<string>(key);
        }
        /// <summary>
        /// Gets a cached object identified by the given key. If the object doesn't exist or has expired, NULL is returned
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetSharedCache<T>(string key)
        {
            object value = _ctx.Cache[key];
            return value != null ? (T)value : default(T);
        }
        #endregion

        #region server cookies

        /// <summary>
        /// The default lifetime of a server cookie, the file cache's default.
        /// </summary>
        public static TimeSpan DefaultServerCookieLifeTime = Cydedex.Storage.InFileCache.DefaultLifeTime;

        /// <summary>
        /// Gets the JSON text of a server cookie: an entry of Cydedex.Storage.InFileCache.
        /// </summary>
        public static string GetServerCookie(string path, string key)
        {
            return Cydedex.Storage.InFileCache.Get(path, key, false);
        }

        /// <summary>
        /// Stores the value's JSON as a server cookie: an entry of Cydedex.Storage.InFileCache. Null removes it.
        /// </summary>
        public static void SetServerCookie<T>(string path, string key, T value, TimeSpan? lifeTime)
        {
            Cydedex.Storage.InFileCache.Set(path, key, Serialization.ToJson<T>(value), lifeTime, false, true);
        }
        #endregion

        #region user Information

        public static bool UserIsAuthenticated()
        {
            return _ctx.User != null && _ctx.User.Identity != null && !string.IsNullOrEmpty(_ctx.User.Identity.Name);
        }

        public static string UserName
        {
            get
            {
                if (_ctx.User.Identity.IsAuthenticated)
                    return _ctx.User.Identity.Name;
                else
                {
                    if (!string.IsNullOrEmpty(GetCookie("Userkey")))
                        return GetCookie("Userkey");
                    else
                        return _ctx.Profile.UserName;


                }
            }
            set
            {
                SetCookie("Userkey", value, DefaultCookieLifeTime);
            }
        }
        #endregion
    }
}
