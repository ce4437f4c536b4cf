using System;
using System.Web;
using System.Web.UI;
using System.Collections.Specialized;
using Cydedex;

namespace Cydedex
{
    // These types are used for compressing cydedex's across server requests
    public struct CompressTypes
    {
        public static readonly int None = 0;
        public static readonly int Cookie = 2;
    }

    public class LocalBase
    {
        #region Cydedex functions
        protected static HttpContext ctx { get { return HttpContext.Current; } }

        public static char KeyDelimiter = '_';
        public static TimeSpan DefaultCookieLifeTime = TimeSpan.FromDays(100);
        public static TimeSpan DefaultCacheLifeTime = TimeSpan.FromMinutes(20);

        // get variable from any source, when multiple sources given, order of retrieval = order of input 
        public static T Get<T>(string key, params Sources[] sourceTypes)
        {
            return Get<T>(key, CompressTypes.None, sourceTypes);
        }

        // get variable from any source, when multiple sources given, order of retrieval = order of input 
        public static T Get<T>(string key, int compressedTypes, params Sources[] sourceTypes)
        {
            bool exists;
            return Get<T>(key, out exists, compressedTypes, sourceTypes);
        }

        // same as get, but also returns the bool if value exists (useful when using wrapper functions that return default values)
        public static T Get<T>(string key, out bool exists, params Sources[] sourceTypes)
        {
            return Get<T>(key, out exists, CompressTypes.None, sourceTypes);
        }

        // same as get, but also returns the bool if value exists (useful when using wrapper functions that return default values)
        public static T Get<T>(string key, out bool exists, int compressedTypes, params Sources[] sourceTypes)
        {
            object obj = null;
            exists = true;
            foreach (Sources sourceType in sourceTypes)
            {
                switch (sourceType)
                {
                    case Sources.Cookie: obj = GetCookie<T>(key, (compressedTypes & CompressTypes.Cookie) != 0); break;
                    case Sources.Session: obj = GetSession(key); break;
                    case Sources.Query: obj = GetQuery<T>(key); break;
                    case Sources.Cache: obj = GetCache(key); break;
                    case Sources.SharedCache: obj = GetSharedCache(key); break;
                }
                if (obj != null)
                    return (T)obj;
            }
            exists = false;
            return default(T);
        }

        // Sets a certain value to all types of cydedex
        // Value can be anything that has a proper type converter
        public static void Set<T>(string key, T value, int targetFlags)
        {
            Set<T>(key, value, targetFlags, DefaultCookieLifeTime, DefaultCacheLifeTime, CompressTypes.None);
        }

        public static void Set<T>(string key, T value, int targetFlags, TimeSpan cookieLifeTime, TimeSpan cacheLifeTime, int compressTypes)
        {
            if ((targetFlags & Targets.Cookie) != 0)
                SetCookie<T>(key, value, cookieLifeTime, (compressTypes & CompressTypes.Cookie) != 0);
            if ((targetFlags & Targets.Session) != 0)
                SetSession<T>(key, value);
            if ((targetFlags & Targets.Query) != 0)
                SetQuery<T>(key, value);
            if ((targetFlags & Targets.Cache) != 0)
                SetCache<T>(key, value, cacheLifeTime);
            if ((targetFlags & Targets.SharedCache) != 0)
                SetSharedCache<T>(key, value, cacheLifeTime);
            if ((targetFlags & Targets.Anchor) != 0)
                SetAnchor(ToQueryText(true, key, value).ToString());
        }

        // check if browser can save our cookies
        public static bool CookiesSupported { get { return ctx.Request.Browser.Cookies; } }

        // Sets a certain value to cookie. Value can be anything that has a proper type converter
        // use key_key2 notation to save a key_value pair to the cookie
        public static void SetCookie<T>(string key, T value)
        {
            SetCookie<T>(key, value, false);
        }

        // Sets a certain value to cookie. Value can be anything that has a proper type converter
        // use key_key2 notation to save a key_value pair to the cookie
        public static void SetCookie<T>(string key, T value, bool compress)
        {
            SetCookie<T>(key, value, DefaultCookieLifeTime, compress);
        }

        // Sets a certain value to cookie. Value can be anything that has a proper type converter
        // use key_key2 notation to save a key_value pair to the cookie
        public static void SetCookie<T>(string key, T value, TimeSpan lifeTime, bool compress)
        {
            if (compress)
                SetCookie(key, Compression.ZipToUtf8(Serialization.ToJson(value)), lifeTime, false);
            else
                SetCookie(key, Serialization.ToJson(value), lifeTime, false);
        }

        public static void SetCookie(string key, string value)
        {
            SetCookie(key, value, DefaultCookieLifeTime, false);
        }

        public static void SetCookie(string key, string value, bool compress)
        {
            SetCookie(key, value, DefaultCookieLifeTime, compress);
        }

        // Sets a certain string value to cookie. Value can be anything that has a proper type converter
        public static void SetCookie(string key, string value, TimeSpan lifeTime)
        {
            SetCookie(key, value, lifeTime, false);
        }

        // Sets a certain string value to cookie. Value can be anything that has a proper type converter
        public static void SetCookie(string key, string value, TimeSpan lifeTime, bool compress)
        {
            if (!CookiesSupported) return;
            if(compress)
                value = Compression.ZipToUtf8(value);
            string[] subKeys;
            HttpCookie c;
            var response = ctx.Response;
            var request = ctx.Request;
            subKeys = key.Split(new [] { KeyDelimiter }, 2);
            bool hasSubs = subKeys.Length > 1;
            if (!hasSubs)
            {
                // No subkeys : single cookie
                if (response.Cookies[key] == null)
                {
                    // cookie does not exist already
                    if (value != null)
                    {
                        // create cookie
                        c = new HttpCookie(key, value);
                        // atache cookie to this response so that get commands on same pages will work
                        response.Cookies.Add(c);
                        // add to request cookies so that the current request process gets the latest data
                        request.Cookies.Add(c);
                    }
                    else
                        return;
                }
                else
                {
                    c = response.Cookies[key];
                    if (value != null)
                    {
                        c.Value = value;
                        request.Cookies[key].Value = value;
                    }
                    else
                    {
                        c.Value = null;
                        lifeTime = TimeSpan.FromDays(-1);
                    }
                }
            }
            else
            {
                if (value == null)
                {
                    response.Cookies[subKeys[0]][subKeys[1]] = null;
                }
                else
                {
                    response.Cookies[subKeys[0]][subKeys[1]] = value;
                    request.Cookies[subKeys[0]][subKeys[1]] = value;
                }
                c = response.Cookies[subKeys[0]];
            }
            c.Expires = DateTime.Now.Add(lifeTime);
        }

        // Gets a certain value from cookie. Value can be anything that has a proper type converter
        // use "key_key2" notation to get a key_value pair from the cookie
        public static T GetCookie<T>(string key)
        {
            return GetCookie<T>(key, false);
        }

        // Gets a certain value from cookie. Value can be anything that has a proper type converter
        // use "key_key2" notation to get a key_value pair from the cookie
        public static T GetCookie<T>(string key, bool decompress)
        {
            return Serialization.FromJson<T>(GetCookie(key, decompress));
        }

        public static string GetCookie(string key)
        {
            return GetCookie(key, false);
        }

        // Gets a certain string from cookie.
        // use "key_key2" notation to get a key_value pair from the cookie
        public static string GetCookie(string key, bool decompress)
        {
            if (!CookiesSupported) return null;
            string[] subKeys = key.Split(new [] { KeyDelimiter }, 2);
            HttpCookie c = ctx.Request.Cookies[subKeys[0]];
            string value = null;
            if (c != null)
            {
                if (subKeys.Length < 2)
                    value = c.Value;
                else
                    value = c[subKeys[1]];
            }
            if (decompress)
                return Compression.UnzipFromUtf8(value);
            return value;
        }

        // Gets a certain value from session. Value can be anything that has a proper type converter
        public static object GetSession(string key)
        {
            return ctx.Session[key];
        }

        // Gets a certain string from session. Value can be anything that has a proper type converter
        public static T GetSession<T>(string key)
        {
            object value = ctx.Session[key];
            if (value == null)
                value = default(T);
            return (T)value;
        }

        // Sets a certain string value to session. Value can be anything that has a proper type converter
        public static void SetSession<T>(string key, T value)
        {
            if (value != null)
                ctx.Session[key] = value;
            else
                ctx.Session.Remove(key);
        }

        // Gets a clone from the original
        private static NameValueCollection GetEditableCopy(NameValueCollection originalQueryString)
        { 
            NameValueCollection newQueryString = new NameValueCollection();
            if (originalQueryString != null)
                newQueryString.Add(originalQueryString);
            return newQueryString;
        }

        // Gets a query here and now
        public static string GetQuery()
        {
            return ctx.Request.Url.Query;
        }

        // Gets a certain value from query string. Value can be anything that has a proper type converter.
        public static T GetQuery<T>(string key)
        {
            return GetQuery<T>(key, false);
        }

        // Gets a certain value from query string. Value can be anything that has a proper type converter.
        public static T GetQuery<T>(string key, bool uncompress)
        {
            return Serialization.FromJson<T>(GetQuery(key, uncompress));
        }

        // Gets a certain string from query string. 
        public static string GetQuery(string key)
        {
            return GetQuery(key, false);
        }

        // Gets a certain string from query string. 
        public static string GetQuery(string key, bool uncompress)
        {
            if (uncompress)
                return HttpUtility.UrlDecode(Compression.UnzipFromUtf8(ctx.Request.QueryString[key]), System.Text.Encoding.UTF8);
            else
                return ctx.Request.QueryString[key];
        }

        // Sets a certain string value to query string. Redirects the browser instantly after setting the query.
        public static NameValueCollection SetQuery(string key, string value)
        {
            return SetQuery<string>(key, value, false);
        }

        // Sets a certain string value to query string. Redirects the browser instantly after setting the query.
        public static NameValueCollection SetQuery(string key, string value, bool skipRefresh)
        {
            return SetQuery<string>(key, value, false, skipRefresh);
        }

        // Sets a certain string value to query string.
        public static NameValueCollection SetQuery(string key, string value, bool replaceOriginal, bool skipRefresh)
        {
            return SetQuery<string>(key, value, replaceOriginal, false, skipRefresh);
        }

        // Sets a certain string value to query string.
        public static NameValueCollection SetQuery(NameValueCollection originalQueryString, string key, string value, bool compress, bool skipRefresh)
        {
            return SetQuery<string>(originalQueryString, key, value, compress, skipRefresh);
        }

        // Sets a certain value to query string. Value can be anything that has a proper type converter
        public static NameValueCollection SetQuery<T>(string key, T value)
        {
            return SetQuery(ctx.Request.QueryString, key, value, false, false);
        }

        // Sets a certain value to query string. Value can be anything that has a proper type converter
        public static NameValueCollection SetQuery<T>(string key, T value, bool compress)
        {
            return SetQuery(ctx.Request.QueryString, key, value, compress, false);
        }

        // Sets a certain value to query string. Value can be anything that has a proper type converter
        public static NameValueCollection SetQuery<T>(string key, T value, bool compress, bool skipRefresh)
        {
            return SetQuery(ctx.Request.QueryString, key, value, compress, skipRefresh);
        }

        // Sets a certain value to query string. Value can be anything that has a proper type converter
        public static NameValueCollection SetQuery<T>(string key, T value, bool replaceOriginal, bool compress, bool skipRefresh)
        {
            return SetQuery(replaceOriginal ? null : ctx.Request.QueryString, key, value, compress, skipRefresh);
        }

        // Sets a certain value to query string. Value can be anything that has a proper type converter
        public static NameValueCollection SetQuery<T>(NameValueCollection originalQueryString, string key, T value, bool compress, bool skipRefresh)
        {
            NameValueCollection collection = GetEditableCopy(originalQueryString);

            // ToQueryText URL-encodes the value; compressed text is URL-encoded before it is zipped too
            string encodedValue = Serialization.ToJson(value, compress ? Encoder.Url : Encoder.None, false);
            if (compress)
            {
                encodedValue = Compression.ZipToUtf8(encodedValue);
            }
            
            if (value != null)
            {
                if (collection[key] == null)
                    collection.Add(key, encodedValue);
                else
                    collection[key] = encodedValue;
            }
            else
                collection.Remove(key);
            if(!skipRefresh)
                ctx.Response.Redirect(ctx.Request.Url.AbsolutePath + "?" + ToQueryText(collection));
            return collection;
        }

        // Converts a query string to string value (without the preceding ?)
        public static string ToQueryText(NameValueCollection queryString)
        {
            string queryText = "";
            for (int i = 0; i < queryString.Count; i++)
            {
                queryText += string.Format("{0}{1}={2}", i == 0 ? "" : "&", HttpUtility.UrlEncode(queryString.Keys[i]), HttpUtility.UrlEncode(queryString[i]));
            }
            if (queryText.Length > 2048)
            {
                throw new ArgumentOutOfRangeException("The size of the query string has reached " + queryText.Length + "(Maximum allowed is 2048).");
            }
            return queryText;
        }

        /// <summary>
        /// Builds query text from the current query string (or an empty one when cleared), adding or replacing the given key/value pairs that are not null
        /// </summary>
        public static string ToQueryText(bool clearActualQueryString, params object[] keyValuePairs)
        {
            var queryString = GetEditableCopy(clearActualQueryString ? null : ctx.Request.QueryString);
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
        /// Removes both query and anchor
        /// </summary>
        public static void ClearAnchorAndQuery()
        {
            ctx.Response.Redirect(ctx.Request.Url.AbsolutePath);
        }
        #region Anchor functions

        //gets the anchor part of the given url, or null when there is none
        public static string GetAnchor(string url)
        {
            var parts = url.Split('#');
            return parts.Length > 1 ? parts[1] : null;
        }

        //sets the anchor value by redirecting to the current page and appending the anchor value after the page query value(of any)
        public static void SetAnchor(Control control)
        {
            RedirectTo(ctx.Request.Url.PathAndQuery, "", control.ClientID);   
        }
        
        //sets the anchor value by redirecting to the current page and appending the anchor value after the page query value(of any)
        public static void SetAnchor(string anchor)
        {
            RedirectTo(ctx.Request.Url.PathAndQuery, "", anchor);
        }

        //redirects the page to a url(opt query and anchor), merging any given parts
        public static void RedirectTo(string url, string queryString)
        {
            RedirectTo(url, queryString, null);
        }

        //redirects the page to a url(opt query and anchor), merging any given parts
        public static void RedirectTo(string url, string queryString, string anchor)
        {
            ctx.Response.Redirect(JoinUrl(url, queryString.ToString(), anchor));
        }

        //merge extra query and anchor to an url
        public static string JoinUrl(string url, string queryString, string anchor)
        {
            if (!String.IsNullOrEmpty(queryString)) url = url.TrimEnd('?') + "?" + queryString.TrimStart('?');
            if (!String.IsNullOrEmpty(anchor)) url = url.TrimEnd('#') + "#" + anchor.TrimStart('#');
            return url;
        }
        #endregion

        //refreshed the page. No need to provode an url
        public static void RefreshPage()
        {
            ctx.Response.Redirect(ctx.Request.Url.PathAndQuery, true);
        }

        // Sets a certain value to cache existing only in the current unique sessionID. Value can be anything that has a proper type converter
        public static void SetCache<T>(string key, T value)
        {
            SetCache(key, value, DefaultCacheLifeTime);
        }

        // Sets a certain value to cache existing only in the current unique sessionID. Value can be anything that has a proper type converter
        public static void SetCache<T>(string key, T value, TimeSpan lifeTime)
        {
            SetSharedCache(ctx.Session.SessionID + KeyDelimiter + key, value, lifeTime);
        }

        // Gets a certain value from cache existing only in the current unique sessionID. Value can be anything that has a proper type converter
        public static T GetCache<T>(string key)
        {
            object value = GetSharedCache(ctx.Session.SessionID + KeyDelimiter + key);
            if (value == null)
                value = default(T);
            return (T)value;
        }

        // Gets a certain value from cache existsing only in the current unique sessionID. Value can be anything that has a proper type converter
        public static object GetCache(string key)
        {
            return GetSharedCache(ctx.Session.SessionID + KeyDelimiter + key);
        }

        // Sets a certain value to cache. Value can be anything that has a proper type converter
        public static void SetSharedCache<T>(string key, T value)
        {
            SetSharedCache(key, value, DefaultCacheLifeTime);
        }

        // Sets a certain value to cache. Value can be anything that has a proper type converter
        public static void SetSharedCache<T>(string key, T value, TimeSpan lifeTime)
        {
            if (value != null)
                ctx.Cache.Insert(key, value, null, DateTime.Now.Add(lifeTime), System.Web.Caching.Cache.NoSlidingExpiration);
            else
                ctx.Cache.Remove(key);
        }

        // Gets a certain value from cache. Value can be anything that has a proper type converter
        public static T GetSharedCache<T>(string key)
        {
            object value = GetSharedCache(key);
            if (value == null)
                value = default(T);
            return (T)value;
        }

        // Gets a certain value from cache. Value can be anything that has a proper type converter
        public static object GetSharedCache(string key)
        {
            return ctx.Cache[key];
        }

        // Copies values from query string to session
        public static void DumpQueryToSession()
        {
            var queryString = ctx.Request.QueryString;
            foreach (string key in queryString)
                SetSession(key, queryString[key]);
        }

        // Copies values from query string to cookies
        public static void DumpQueryToCookie(TimeSpan lifetime)
        {
            var queryString = ctx.Request.QueryString;
            foreach (string key in queryString)
                SetCookie(key, queryString[key], lifetime);
        }

        public static bool UserIsAuthenticated()
        {
            return ctx.User != null && ctx.User.Identity != null && !String.IsNullOrEmpty(ctx.User.Identity.Name);
        }

        public static string UserName
        {
            get
            {
                if (ctx.User.Identity.IsAuthenticated)
                    return ctx.User.Identity.Name;
                var userNameCookie = GetCookie("Userkey");
                if (!String.IsNullOrEmpty(userNameCookie))
                    return userNameCookie;
                return ctx.Profile.UserName;
            }
            set
            {
                SetCookie("Userkey", value, DefaultCookieLifeTime);
            }
        }

        #endregion
    }
}
