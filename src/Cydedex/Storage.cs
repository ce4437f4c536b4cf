#region Using Directives

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Web.UI;
using Cydedex;
using Cydedex.Helpers;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Security;

#endregion 
namespace Cydedex
{
    public static class Storage
    {
        #region QueryString Class

        /// <summary>
        /// This class manages everything related to the actual query string. That is creating it, getting it and so on.
        /// </summary>
        public static class QueryString
        {
            public static int GetSize()
            {
                // This is the length of the decoded query, without the '?'. For example, "a=%20"
                // counts as 3 characters ("a= ") and not 5.
                return HttpUtility.UrlDecode(StorageUser.Context.Request.QueryString.ToString()).Length;
            }

            /// <summary>
            /// Gets the collection of the passed query string parameters
            /// </summary>
            /// <returns>Returns a NameValueCollection that can be used to get parameters by keys</returns>
            public static NameValueCollection GetCollection()
            {
                return GetCollection(false);
            }

        /// <summary>
        /// Gets the collection of the passed query string parameters
        /// </summary>
        /// <returns>Returns a NameValueCollection that can be used to get parameters by keys. If cloneForEditing is set to true, the query string collection will be cloned so if you changed it it wont change the original query string.</returns>
        public static NameValueCollection GetCollection(bool cloneForEditing)
        {
            // The clone can be changed freely. Request.QueryString itself is read-only at run
            // time.
            if (cloneForEditing)
                return new QueryStringBuilder(true).Clone();
            else
                return StorageUser.Context.Request.QueryString;
        }

        /// <summary>
        /// Gets the current QueryString passed to the page, including the leading '?'.
        /// </summary>
        /// <returns>The current query string</returns>
        public static string Get()
            {
                // The leading '?' is included here, and the result is empty when the URL has no
                // query.
                return StorageUser.Context.Request.Url.Query;
            }


            /// <summary>
            /// Gets a Type instance from the Query String.
            /// </summary>
            /// <typeparam name="T">Type to convert to</typeparam>
            /// <param name="key">key in the query string</param>
            /// <returns>Type that results from the converted</returns>
            public static T Get<T>(string key)
            {
                return Get<T>(key, false, false, false);
            }


            /// <summary>
            /// Gets a Type instance from the Query String.
            /// </summary>
            /// <typeparam name="T">Type to convert to</typeparam>
            /// <param name="key">key in the query string</param>
            /// <param name="uncompress">true if the returned value was a compressed value</param>
            /// <param name="decrypt">true if the returned value was an encrypted value</param>
            /// <param name="throwExceptionOnDeserializationError">true if exceptions are allowed to be thrown at deserialization error</param>
            /// <returns>Type that results from the converted</returns>
            public static T Get<T>(string key, bool uncompress, bool decrypt, bool throwExceptionOnDeserializationError)
            {
                // The raw string is read first, then deserialized to T.
                return Cydedex.Helpers.Serializer.Deserialize<T>(Get(key, uncompress, decrypt), throwExceptionOnDeserializationError);
            }

            /// <summary>
            /// Gets a value representing of the query string that is passed in the query string with the specified key.
            /// </summary>
            /// <param name="key">key in query string</param>
            /// <returns>value of the passed querystring as it previously was set</returns>
            public static string Get(string key)
            {
                return Get(key, false, false);
            }

            /// <summary>
            /// Gets a value representing of the query string that is passed in the query string with the specified key.
            /// </summary>
            /// <param name="key">key in query string</param>
            /// <param name="uncompress">true if the returned value was a compressed value</param>
            /// <param name="decrypt">true if the returned value was an encrypted value</param>
            /// <returns>value of the passed querystring as it previously was set</returns>
            public static string Get(string key, bool uncompress, bool decrypt)
            {
                string value = StorageUser.Context.Request.QueryString[key];
                if (value == null) return null;
                // ASP.NET has already URL-decoded a plain value, so it is returned as it is.
                if (!decrypt && !uncompress) return value;

                // ASP.NET decodes '+' in the query string to a space, but Base64 output from
                // encryption or compression uses '+'. Restoring the '+' before decrypting keeps
                // the Base64 text intact.
                value = value.Replace(" ", "+");
                // Decryption runs before decompression here. A value that was both compressed and
                // encrypted must have been compressed first and encrypted second.
                if (decrypt) value = CookieEncryptor.Decrypt(value, true);
                if (uncompress) value = Compressor.UncompressFromBase64(value, true);
                // URL decoding runs last, so decryption and decompression see the raw text: it
                // undoes the URL-encoding that QueryStringBuilder.Append applies before it
                // compresses or encrypts.
                return HttpUtility.UrlDecode(value);
            }

            /// <summary>
            /// Changes the query string by the specified collection.
            /// This method will always clear the current query string and include the one passed.
            /// </summary>
            /// <param name="queryStringCollection">the method will clear the current query string and pass these passed values with a "?" appended.</param>
            public static void Set(NameValueCollection queryStringCollection)
            {
                Set(true, queryStringCollection);
            }

            /// <summary>
            /// Sets a query string key by passing a string that will be set. this string should not prefixed with "?"
            /// and it should be url-encoded.
            /// This method will clear the current query string.
            /// </summary>
            /// <param name="value">Value of the query string that should be set.</param>
            public static void Set(string value)
            {
                // The whole query is replaced by the value while the current path is kept. No
                // anchor is added, and the response is not ended.
                RedirectTo(StorageUser.Context.Request.Url.AbsolutePath, value, null, false);
            }


            /// <summary>
            /// Sets a key and a value to the query string.
            /// This method clears the current query string parameters.
            /// </summary>
            /// <param name="key">Query String Key</param>
            /// <param name="value">Query String Value</param>
            public static void Set(string key, string value)
            {
                Set(true, key, value, false, false);
            }

            /// <summary>
            /// Sets a query string key/value pair.
            /// This method clears the current query string parameters.
            /// </summary>
            /// <param name="key">Query String Key</param>
            /// <param name="value">Query String Value</param>
            public static void Set(string key, string value, bool compress, bool encrypt)
            {
                Set(true, key, value, compress, encrypt);
            }

            /// <summary>
            /// Sets a key and a value to the query string.
            /// This method clears the current query string parameters.
            /// </summary>
            /// <param name="key">Query String Key</param>
            /// <param name="value">Query String Value</param>
            /// <typeparam name="T">Type of the value to set.</typeparam>
            public static void Set<T>(string key, T value)
            {
                Set(true, key, value, false, false);
            }

            /// <summary>
            /// Sets a query string key/value pair.
            /// This method clears the current query string parameters.
            /// </summary>
            /// <param name="key">Query String Key</param>
            /// <param name="value">Query String Value</param>
            /// <typeparam name="T">Type of the value to set.</typeparam>
            public static void Set<T>(string key, T value, bool compress, bool encrypt)
            {
                Set(true, key, value, compress, encrypt);
            }
            /// <summary>
            /// Sets the query string by the specified collection.
            /// </summary>
            /// <param name="clearCurrentParams">true to clear the current query string and include the ones passed in queryStringCollection</param>
            /// <param name="queryStringCollection">the method will clear the current query string and pass these passed values with a "?" appended.</param>
            public static void Set(bool clearCurrentParams, NameValueCollection queryStringCollection)
            {
                // The clear flag is inverted before it is passed on. When clearCurrentParams is
                // false, the builder is asked to start from the current query, and the passed
                // pairs are added to it.
                string newQueryString = new QueryStringBuilder(!clearCurrentParams, queryStringCollection).ToString();

                // The redirect happens only when the rebuilt query differs from the current one.
                // Setting the same values on the redirected request therefore ends the cycle
                // instead of looping.
                if(newQueryString != StorageUser.Context.Request.QueryString.ToString())
                    StorageUser.Context.Response.Redirect(StorageUser.Context.Request.Url.AbsolutePath + "?" + newQueryString, false);
            }

            /// <summary>
            /// Sets a query string key/value pair.
            /// This method clears the current QueryString of the Page and creates a new 
            /// QueryString with the parameter passed.
            /// </summary>
            /// <param name="clearCurrentParams">determines whether the current query string parameter should be cleared</param>
            /// <param name="key">Query String Key</param>
            /// <param name="value">Query String Value</param>
            /// <typeparam name="T">Type of the value to set.</typeparam>
            public static void Set<T>(bool clearCurrentParams, string key, T value)
            {
                Set<T>(clearCurrentParams, key, value, false, false);
            }

            /// <summary>
            /// Sets a query string key/value pair.
            /// This method clears the current QueryString of the Page and creates a new 
            /// QueryString with the parameter passed.
            /// </summary>
            /// <param name="clearCurrentParams">determines whether the current query string parameter should be cleared</param>
            /// <param name="key">Query String Key</param>
            /// <param name="value">Query String Value</param>
            /// <typeparam name="T">Type of the value to set.</typeparam>
            public static void Set<T>(bool clearCurrentParams, string key, T value, bool compress, bool encrypt)
            {
                // The collection holds only this one pair. Whether the current parameters are kept
                // is decided by the Set call below.
                NameValueCollection queryStringCollection = new QueryStringBuilder().Append(key, value, compress, encrypt, true);

                Set(clearCurrentParams, queryStringCollection);
            }
            
            /// <summary>
            /// Copies the query string values to their corresponding storage.Session.
            /// </summary>
            /// <param name="clearQueryString">true to clear the query string after copying the values to session</param>
            public static void CopyQueryStringToSession(bool clearQueryString)
            {
                NameValueCollection queryStrings = StorageUser.Context.Request.QueryString;
                // Each value is copied as the raw decoded string, with no decryption or
                // decompression applied.
                foreach (string key in queryStrings)
                    Storage.Session.Set(key, queryStrings[key]);

                // Clear(false) redirects to the path without its query and does not end the
                // response. Cookie or session changes made earlier in this request are therefore
                // still sent.
                if (clearQueryString) Clear(false);
            }

            /// <summary>
            /// Copies the query string values to their corresponding storage.Cookie.
            /// </summary>
            /// <param name="clearQueryString">true to clear the query string after copying the values to cookies</param>
            public static void CopyQueryStringToCookie(TimeSpan lifetime, bool clearQueryString)
            {
                NameValueCollection queryStrings = StorageUser.Context.Request.QueryString;
                // Each key becomes its own cookie, and all of them share the same lifetime.
                foreach (string key in queryStrings)
                    Storage.Cookie.Set(key, queryStrings[key], lifetime);

                if (clearQueryString) Clear(false);
            }

            /// <summary>
            /// Clears the query string
            /// </summary>
            /// <param name="endResponse">true to end the response after clearing the query string</param>
            public static void Clear(bool endResponse)
            {
                // AbsolutePath leaves out both the query and the anchor.
                StorageUser.Context.Response.Redirect(StorageUser.Context.Request.Url.AbsolutePath, endResponse);
            }

            #region RedirectTo URL Creations

            /// <summary>
            /// Returns the Anchor (#) part of of a url.
            /// </summary>
            /// <param name="url">a url with possibly some anchor within it</param>
            /// <returns>an anchor string that is the trailing part of the URL starting at the '#' mark or null if not found</returns>
            public static string GetAnchor(string url)
            {
                // Only the text between the first and second '#' is returned. For example, "a#b#c"
                // gives "b", and a URL without '#' gives null.
                string[] parts = url.Split('#');
                return parts.Length > 1 ? parts[1] : null;
            }

            /// <summary>
            /// Sets an anchor which will might point to a control.
            /// </summary>
            /// <param name="control">a control that will have the the anchor set</param>
            public static void SetAnchor(Control control)
            {
                // The control's ClientID is used as the anchor. PathAndQuery keeps the current
                // query.
                RedirectTo(StorageUser.Context.Request.Url.PathAndQuery, "", control.ClientID,false /*endresponse*/);
            }


            /// <summary>
            /// Sets an anchor which will point to a control by using the specified literal name.
            /// Since this will be used in the Anchor link ...#control-name, it should be exactly as the control ID.
            /// </summary>
            /// <param name="anchor"></param>
            /// <param name="endResponse">End the response after redirect. Normally you should set it to false.</param>
            public static void SetAnchor(string anchor, bool endResponse)
            {
                RedirectTo(StorageUser.Context.Request.Url.PathAndQuery, "", anchor, endResponse);
            }


            /// <summary>
            /// Overloads a redirect that allows you to specify a base URL and a Query String to redirect to.
            /// </summary>
            /// <param name="url">The base URL without any Query string.</param>
            /// <param name="queryString">Query String without "?" to append. </param>
            /// <param name="endResponse">ends the response and Request.Redirect</param>
            /// <example>this.Response.RedirectTo(strURL,"id=01239087D") Should return /path/script.aspx?id=10987654321</example>
            public static void RedirectTo(string url, string queryString, bool endResponse)
            {
                RedirectTo(url, queryString, null, endResponse);
            }



            /// <summary>
            /// Overloads a redirect that allows you to specify a base URL and a Query String to redirect to.
            /// </summary>
            /// <param name="url">The base URL without any Query string. ex: path/script.aspx or http://www.web.com/path/script.aspx. don't pass anchors to it.</param>
            /// <param name="queryString">Query String. you can but you don't have to include "?".</param>
            /// <param name="anchor">Anchor to include with the full URL. ex: #somecontrol. you can but you don't have to include "#".</param>
            /// <param name="endResponse">true to end the response after the redirect. Normally you should set this to false.</param>
            /// <example>this.Response.RedirectTo(MyURL,"id=01239087D") Should return something like: /path/script.aspx?id=10987654321</example>
            public static void RedirectTo(string url, string queryString, string anchor, bool endResponse)
            {
                StorageUser.Context.Response.Redirect(CreateUrl(url, queryString, anchor), endResponse);
            }

            /// <summary>
            /// Appends a querystring and an anchor to a URL.
            /// If the url already has a "?" in it, the querystring will be added by appending querystring instead of the "?"
            /// If the url already has a "#" in it, the anchor will be added by appending anchor instead of the "#"
            /// </summary>
            /// <param name="baseUrl">The URL that is to be appended to with no "#" or "?"</param>
            /// <param name="queryString">The querystring to be added at the end of baseUrl with th "?" delimiter. Both "?key=value" and "key=value" are allowed</param>
            /// <param name="anchor">The anchor to be addeed at the end of baseUrl with th "#" delimiter. Both "#control" and "control" are allowed</param>
            /// <returns></returns>
            public static string CreateUrl(string baseUrl, string queryString, string anchor)
            {
                // Only a trailing '?' on the base URL and a leading '?' on the query are trimmed.
                // For example, ("/p.aspx?", "?id=5", "#top") gives "/p.aspx?id=5#top". A base URL
                // that already has parameters gets a second '?' added.
                if (!string.IsNullOrEmpty(queryString))
                    baseUrl = baseUrl.TrimEnd('?') + "?" + queryString.TrimStart('?');

                // The anchor always goes last, after the query, because browsers treat everything
                // after '#' as the fragment.
                if (!string.IsNullOrEmpty(anchor))
                    baseUrl = baseUrl.TrimEnd('#') + "#" + anchor.TrimStart('#');

                return baseUrl;
            }
            
            /// <summary>
            /// Redirects to the same URL to refresh the.
            /// </summary>
            public static void RefreshPage()
            {
                // PathAndQuery keeps the query but not the anchor, and the response is not ended.
                StorageUser.Context.Response.Redirect(StorageUser.Context.Request.Url.PathAndQuery, false);
            }
            #endregion
        }

        #endregion
        #region Cache Class

        /// <summary>
        /// Represents the caching objects that uses HttpRuntime.Cache for storage
        /// This class provides methods to set and get objects to/from the ASP.NET
        /// </summary>
        public static class Cache
        {
            /// <summary>
            /// Default life time of an cache object.
            /// </summary>
            public static TimeSpan DefaultLifeTime = TimeSpan.FromMinutes(20);

            /// <summary>
            /// Gets a cache value of type string from the ASP.NET Cache object.
            /// This method could potentially return null if not value is found.
            /// </summary>
            /// <param name="key">cache key to check</param>
            /// <returns>The string if the key is found in the cache, otherwise, null</returns>
            public static string Get(string key)
            {
                return Get<string>(key, null);
            }


            /// <summary>
            /// Gets a cache value of the Type T from the ASP.NET Cache object.
            /// This method could potentially return null if not value is found.
            /// </summary>
            /// <typeparam name="T">The Type value to cast i the return to, if the object is found in the cache. You should specify proper InsertTypes for this to work</typeparam>
            /// <param name="key">cache key to check</param>
            /// <returns>The object of T if the key is found in the cache, otherwise, null</returns>
            public static T Get<T>(string key)
            {
                return Get<T>(key, null);
            }


            /// <summary>
            /// Gets a cache value of the Type T from the ASP.NET Cache object.
            /// This method could potentially return null if not value is found.
            /// </summary>
            /// <typeparam name="T">The Type value to cast i the return to, if the object is found in the cache. You should specify proper InsertTypes for this to work</typeparam>
            /// <param name="key">cache key to check</param>
            /// <param name="page">the calling context. Its cache is used only when HttpRuntime.Cache is not available.</param>
            /// <returns>The object of T if the key is found in the cache, otherwise, null</returns>
            public static T Get<T>(string key, HttpContext page)
            {
                // The stored object is cast to T directly, with no conversion. A wrong T throws
                // InvalidCastException, and a missing key returns default(T), for example 0 for
                // int.
                object value = (HttpRuntime.Cache ?? page.Cache)[key];
                if (value != null)
                    return (T)value;
                return default(T);
            }


            /// <summary>
            /// Sets a cache value as a string that will be cached (this will be stored in
            /// ASP.NET Cache object for which you need not worry about manually persisting/deleting
            /// when the program ends.
            /// </summary>
            /// <param name="key">cache key string. Use this to retrieve the data.</param>
            /// <param name="value">Value to set.</param>
            public static void Set(string key, object value)
            {
                Set(key, value, null, DefaultLifeTime, null, CacheItemPriority.Normal, null);
            }


            /// <summary>
            /// Sets a cache value that will be cached (this will be stored in
            /// ASP.NET Cache object for which you need not worry about manually persisting/deleting
            /// when the program ends.
            /// </summary>
            /// <param name="key">cache key string. Use this to retrieve the data.</param>
            /// <param name="value">Value to set.</param>
            /// <typeparam name="T">Type of the value to set.</typeparam>
            public static void Set<T>(string key, T value)
            {
                Set(key, value, null, DefaultLifeTime, null, CacheItemPriority.Normal, null);
            }


            /// <summary>
            /// Sets a cache value that will be cached (this will be stored in
            /// ASP.NET Cache object for which you need not worry about manually persisting/deleting
            /// when the program ends.
            /// This method sets the dependencies and duration of caching.
            /// </summary>
            /// <param name="key">cache key string. Use this to retrieve the data.</param>
            /// <typeparam name="T">Type of the value to set.</typeparam>
            /// <param name="value">Value to set.</param>
            /// <param name="page">the calling context. Its cache is used only when HttpRuntime.Cache is not available.</param>
            /// <param name="lifeTime">the life time in which this cache will expire by.</param>
            /// <param name="cacheDependencies"></param>
            /// <param name="cacheItemPriority"></param>
            /// <param name="cacheItemRemovedCallback"></param>
            public static void Set<T>(string key, T value, HttpContext page, TimeSpan lifeTime,
                               CacheDependency cacheDependencies, CacheItemPriority cacheItemPriority,
                               CacheItemRemovedCallback cacheItemRemovedCallback)
            {
                // Expiration is absolute, counted from now with no sliding. For example, with the
                // 20 minute default, an item set at 10:00 expires at 10:20 however often it is
                // read. Insert replaces any existing item with the same key. A null value removes
                // the key from HttpRuntime.Cache.
                if (value != null)
                    (HttpRuntime.Cache ?? page.Cache).Insert(key, value,
                                            cacheDependencies, DateTime.Now.Add(lifeTime),
                                            System.Web.Caching.Cache.NoSlidingExpiration, cacheItemPriority, cacheItemRemovedCallback);
                else
                    HttpRuntime.Cache.Remove(key);
            }
        }

        #endregion

        #region Cookie

        /// <summary>
        /// This class provides methods for manipulating cookie data similar to Session but with persistance across browser sessions.
        /// </summary>
        public static class Cookie
        {
            /// <summary>
            /// Default cookie lifetime if the lifetime parameter was not passed.
            /// </summary>
            public static TimeSpan DefaultLifeTime = TimeSpan.FromDays(100);

            /// <summary>
            /// Indicates whether if the current browser session supports cookies.
            /// </summary>
            public static bool IsSupported
            {
                get
                {
                    // The HTTP context is checked first because every other member of this class
                    // reads it.
                    if (StorageUser.Context == null) return false;// for thread execution, there is no context accessible.

                    return StorageUser.Context.Request.Browser.Cookies;
                }
            }

            /// <summary>
            /// Gets a cookie value by converting it to a specified type.
            /// To get the string value of the cookie, you need to specify string as the type.
            /// </summary>
            /// <typeparam name="T">The type to convert the value to</typeparam>
            /// <param name="key">Cookie key</param>
            /// <returns>A type instance of the specified type</returns>
            public static T Get<T>(string key)
            {
                return Get<T>(key, false, false, false);
            }

            /// <summary>
            /// Gets a cookie value by converting it to a specified type.
            /// To get the string value of the cookie, you need to specify string as the type.
            /// </summary>
            /// <typeparam name="T">The type to convert the value to</typeparam>
            /// <param name="key">Cookie key</param>
            /// <param name="uncompress">true indicates if the value is a compressed value</param>
            /// <param name="decrypt">true indicates if the value is an encrypted value</param>
            /// <param name="throwExceptionOnDeserializationError">true to throw the exception that has occured while deserializing the value.</param>
            /// <returns>A type instance of the specified type</returns>
            public static T Get<T>(string key, bool uncompress, bool decrypt, bool throwExceptionOnDeserializationError)
            {
                // Decryption errors are always thrown here, because true is passed for
                // throwExceptionOnDecryptionError.
                return Cydedex.Helpers.Serializer.Deserialize<T>(Get(key,uncompress,decrypt,true), throwExceptionOnDeserializationError);
            }

            /// <summary>
            /// Returns the cookie by specified key
            /// </summary>
            /// <param name="key">Cookie key</param>
            /// <returns>string from the cookie</returns>
            public static string Get(string key)
            {
                return Get(key, false, false, true);
            }

            /// <summary>
            /// Returns the cookie by specified key
            /// </summary>
            /// <param name="key">Cookie key</param>
            /// <param name="uncompress">true indicates if the value is a compressed value</param>
            /// <param name="decrypt">true indicates if the value is an encrypted value</param>
            /// <param name="throwExceptionOnDecryptionError">true to throw the exception that has occured while decrypting the cookie</param>
            /// <returns>string from the cookie</returns>
            public static string Get(string key, bool uncompress, bool decrypt, bool throwExceptionOnDecryptionError)
            {
                if (!IsSupported)
                    return null;

                string cookieValue = null;
                // The key is split into at most two parts. The first part is the cookie name, and
                // the whole rest is the subkey inside that cookie's value collection, even if the
                // rest contains the delimiter again.
                string[] keyParts = key.Split(new[] { Global.KeyDelimiter }, 2);
                HttpCookie cookie;
                try
                {
                    cookie = StorageUser.Context.Request.Cookies[keyParts[0]];
                }
                catch(HttpRequestValidationException hrvex)
                {
                    // Request validation can reject cookie values that look like HTML. The
                    // exception is rethrown with a hint added to its message.
                    throw new HttpRequestValidationException(hrvex.Message + "\n This error occured because some HTML like characters were found in the cookie." + hrvex.InnerException);
                }

                catch (Exception ex)
                {
                    // Any other failure while reading the cookie is rethrown as an
                    // ArgumentException, with the original exception as its inner exception.
                    throw new ArgumentException(ex.Message, ex);
                }

                // When the cookie is missing, cookieValue stays null, and that null is passed on
                // to the decrypt and uncompress steps below.
                if (cookie != null)
                {
                    if (keyParts.Length < 2)
                    // regular cookie value
                        cookieValue = cookie.Value;
                    else
                    //  cookie with HashTable (i.e. a dictionary object)
                        cookieValue = cookie[keyParts[1]];
                }

                // This reverses the order used by Set, which compresses first and encrypts second,
                // so decryption must come first here.
                if (decrypt)
                    cookieValue = CookieEncryptor.Decrypt(cookieValue, throwExceptionOnDecryptionError);

                // Decompression errors are always thrown. throwExceptionOnDecryptionError only
                // applies to the decrypt step.
                if (uncompress)
                    cookieValue = Compressor.UncompressFromBase64(cookieValue, true);

                return cookieValue;
            }

            /// <summary>
            /// Sets a strongly typed value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <typeparam name="T">Type of the value to convert from</typeparam>
            /// <param name="key">Cookie key. This can be hash key like "key1.key2", new Cookie("key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A strong-typed value to store in the cookie</param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set<T>(string key, T value)
            {
                return Set<T>(key, value, DefaultLifeTime, false, false, null, null, null, null, true);
            }

            /// <summary>
            /// Sets a strongly typed value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <typeparam name="T">Type of the value to convert from</typeparam>
            /// <param name="key">Cookie key. This can be hash key like "Key1/Key2", new Cookie("Key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A strong-typed value to store in the cookie</param>
            /// <param name="compress">true indicates whether the value should be compressed before being stored in the cookie (allows storing more data into sinle cookie)</param>
            /// <param name="encrypt">true indicates whether the value should be encrypted before being stored in the cookie.</param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set<T>(string key, T value, bool compress, bool encrypt)
            {
                return Set<T>(key, value, DefaultLifeTime, compress, encrypt, null, null, null, null, true);
            }


            /// <summary>
            /// Sets a strongly typed value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <typeparam name="T">Type of the value to convert from</typeparam>
            /// <param name="key">Cookie key. This can be hash key like "Key1/Key2", new Cookie("Key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A strong-typed value to store in the cookie</param>
            /// <param name="lifeTime">Cookie expiration date. </param>
            /// <param name="compress">true indicates whether the value should be compressed before being stored in the cookie (allows storing more data into sinle cookie)</param>
            /// <param name="encrypt">true indicates whether the value should be encrypted before being stored in the cookie.</param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set<T>(string key, T value, TimeSpan lifeTime, bool compress, bool encrypt)
            {
                return Set<T>(key, value, lifeTime, compress, encrypt, true);
            }

            /// <summary>
            /// Sets a strongly typed value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <typeparam name="T">Type of the value to convert from</typeparam>
            /// <param name="key">Cookie key. This can be hash key like "Key1/Key2", new Cookie("Key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A strong-typed value to store in the cookie</param>
            /// <param name="lifeTime">Cookie expiration date. </param>
            /// <param name="compress">true indicates whether the value should be compressed before being stored in the cookie (allows storing more data into sinle cookie)</param>
            /// <param name="encrypt">true indicates whether the value should be encrypted before being stored in the cookie.</param>
            /// <param name="throwErrorOnSerializeError">true indicates whether an error should be thrown in case the value could not be serialized</param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set<T>(string key, T value, TimeSpan lifeTime, bool compress, bool encrypt, bool throwErrorOnSerializeError)
            {
                return Set<T>(key, value, lifeTime, compress, encrypt, null, null, null, null, throwErrorOnSerializeError);
            }

            /// <summary>
            /// Sets a strongly typed value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <typeparam name="T">Type of the value to convert from</typeparam>
            /// <param name="key">Cookie key. This can be hash key like "Key1/Key2", new Cookie("Key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A strong-typed value to store in the cookie</param>
            /// <param name="lifeTime">Cookie expiration date. </param>
            /// <param name="compress">true indicates whether the value should be compressed before being stored in the cookie (allows storing more data into sinle cookie)</param>
            /// <param name="encrypt">true indicates whether the value should be encrypted before being stored in the cookie.</param>
            /// <param name="path">A cookie path to set for the specified cookie</param>
            /// <param name="domain">The cookie domain to set</param>
            /// <param name="httpOnly">true to set the cookie as HttpOnly</param>
            /// <param name="secure">true to set the cookie as a secure cooke.</param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set<T>(string key, T value, TimeSpan? lifeTime, bool compress, bool encrypt, string path, string domain, bool? httpOnly, bool? secure, bool throwErrorOnSerializeError)
            {
                string strValue = Cydedex.Helpers.Serializer.Serialize<T>(value, throwErrorOnSerializeError);
                return Set(key, strValue, lifeTime, compress, encrypt, path, domain, httpOnly, secure);
            }

            /// <summary>
            /// Sets a string value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <param name="key">Cookie key. This can be hash key like "Key1/Key2", new Cookie("Key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A string value to store in the cookie</param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set(string key, string value)
            {
                return Set(key, value, DefaultLifeTime, false, false, null, null, null, null);
            }


            /// <summary>
            /// Sets a string value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <param name="key">Cookie key. This can be hash key like "Key1/Key2", new Cookie("Key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A string value to store in the cookie</param>
            /// <param name="compress">true indicates whether the value should be compressed before being stored in the cookie (allows storing more data into sinle cookie)</param>
            /// <param name="encrypt">true indicates whether the value should be encrypted before being stored in the cookie.</param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set(string key, string value, bool compress, bool encrypt)
            {
                return Set(key, value, DefaultLifeTime, compress, encrypt, null, null, null, null);
            }

            /// <summary>
            /// Sets a string value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <param name="key">Cookie key. This can be hash key like "Key1/Key2", new Cookie("Key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A string value to store in the cookie</param>
            /// <param name="lifeTime">Cookie expiration date. </param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set(string key, string value, TimeSpan? lifeTime)
            {
                return Set(key, value, lifeTime, false, false, null, null, null, null);
            }


            /// <summary>
            /// Sets a string value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <param name="key">Cookie key. This can be hash key like "Key1/Key2", new Cookie("Key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A string value to store in the cookie</param>
            /// <param name="lifeTime">Cookie expiration date. </param>
            /// <param name="compress">true indicates whether the value should be compressed before being stored in the cookie (allows storing more data into sinle cookie)</param>
            /// <param name="encrypt">true indicates whether the value should be encrypted before being stored in the cookie.</param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set(string key, string value, TimeSpan? lifeTime, bool compress, bool encrypt)
            {
                return Set(key, value, lifeTime, compress, encrypt, null, null, null, null);
            }

            /// <summary>
            /// Sets a string value into a cookie. Passing null or string.empty as the value will remove the cookie from the browser.
            /// </summary>
            /// <param name="key">Cookie key. This can be hash key like "Key1/Key2", new Cookie("Key1", value) will be created for the first cookie portion (key1) and the rest (key2) will be a key to store and retrieve values from its dictionary element.</param>
            /// <param name="value">A string value to store in the cookie</param>
            /// <param name="lifeTime">Cookie expiration date. </param>
            /// <param name="compress">true indicates whether the value should be compressed before being stored in the cookie (allows storing more data into sinle cookie)</param>
            /// <param name="encrypt">true indicates whether the value should be encrypted before being stored in the cookie.</param>
            /// <param name="path">A cookie path to set for the specified cookie</param>
            /// <param name="domain">The cookie domain to set</param>
            /// <param name="httpOnly">true to set the cookie as HttpOnly</param>
            /// <param name="secure">true to set the cookie as a secure cooke.</param>
            /// <returns>true if the operation was successfully accomplished</returns>
            public static bool Set(string key, string value, TimeSpan? lifeTime, bool compress, bool encrypt, string path, string domain, bool? httpOnly, bool? secure)
            {
                // Without an HTTP context or cookie support, nothing is written and false is
                // returned.
                if (!IsSupported)
                    return false;

                HttpResponse response = StorageUser.Context.Response;
                HttpRequest request = StorageUser.Context.Request;

                // Compression happens before encryption, which matches the decrypt-then-uncompress
                // order in Get.
                try
                {
                    // see whether we need to compress first
                    if (compress)
                        value = Compressor.CompressToBase64(value);
                    
                    // is this an encrypted cookie?
                    if (encrypt)
                        value = CookieEncryptor.Encrypt(value);

                    // look for more advanced cookie (with container)
                    var keyParts = key.Split(new[] { Global.KeyDelimiter }, 2);
                    bool moreThanKeyExists = keyParts.Length > 1;
                    if (!moreThanKeyExists)
                    {
                        // The value is written to the request cookies as well, so a later Get in
                        // the same request sees the new value before the browser sends it back.
                        response.Cookies[key].Value = value;
                        request.Cookies.Set(response.Cookies[key]);
                    }
                    else
                    {
                        // With a subkey, only that entry inside the named cookie's value
                        // collection changes. The other entries of that cookie are kept: a
                        // response cookie not yet set starts from the one the browser sent.
                        if (!response.Cookies.AllKeys.Contains(keyParts[0]) && request.Cookies[keyParts[0]] != null)
                            response.Cookies.Add(new HttpCookie(keyParts[0], request.Cookies[keyParts[0]].Value));
                        response.Cookies[keyParts[0]][keyParts[1]] = value;
                        if (value == null) response.Cookies[keyParts[0]].Values.Remove(keyParts[1]);
                        request.Cookies.Set(response.Cookies[keyParts[0]]);
                    }

                    HttpCookie coockie = moreThanKeyExists ? response.Cookies[keyParts[0]] : response.Cookies[key];
                    // Only a null value expires the cookie, by setting its expiry to yesterday so
                    // the browser drops it. A null subkey value clears that entry alone, and the
                    // cookie keeps its other entries.
                    if (value == null && !moreThanKeyExists)
                        coockie.Expires = DateTime.Now.AddDays(-1);
                    else
                        coockie.Expires = DateTime.Now.Add(lifeTime ?? DefaultLifeTime);

                    // A null path, domain, httpOnly or secure leaves the ASP.NET default for that
                    // setting unchanged.
                    if (path != null)
                        coockie.Path = path;
                    if (domain != null)
                        coockie.Domain = domain;

                    if (httpOnly != null)
                        coockie.HttpOnly = httpOnly.Value;
                    if (secure != null)
                        coockie.Secure = secure.Value;

                    return true;
                }
                catch (Exception)
                {
                    // Every failure, including compression or encryption errors, is reported as
                    // false and not thrown.
                    return false;
                }

            }
        }
        #endregion

        #region Session Class
        /// <summary>
        /// This class provides methods to get and set values in the ASP.NET session.
        /// </summary>
        public class Session
        {
            /// <summary>
            /// Gets or sets the session life time.
            /// </summary>
            public static TimeSpan DefaultSessionLifeTime
            {
                get
                {
                    // Session.Timeout is counted in minutes, so 20 becomes a 20 minute TimeSpan.
                    return TimeSpan.FromMinutes(StorageUser.Context.Session.Timeout);
                }

                set
                {
                    // The value is truncated to whole minutes, so 90 seconds becomes 1 minute and
                    // 30 seconds becomes 0.
                    StorageUser.Context.Session.Timeout = (int)value.TotalMinutes;
                }
            }

            /// <summary>
            /// Gets or sets the session timeout in minutes.
            /// </summary>
            public static int TimeOut
            {
                get
                {
                    return StorageUser.Context.Session.Timeout;
                }
                set
                {
                    StorageUser.Context.Session.Timeout = value;
                }
            }

            /// <summary>
            /// Return the Session Value as a string . 
            /// </summary>
            /// <param name="key">Identifier.</param>
            /// <returns>Value as string</returns>
            public static string Get(string key)
            {
                return Get<string>(key, null);
            }

            /// <summary>
            /// Return the Session Value as object of the intended type. 
            /// </summary>
            /// <param name="key">Identifier.</param>
            /// <typeparam name="T">Type of the value to return.</typeparam>
            /// <returns>Value converted to the specified InsertType</returns>
            public static T Get<T>(string key)
            {
                return Get<T>(key, null);
            }


            /// <summary>
            /// Return the Session Value as object of the intended type. 
            /// </summary>
            /// <param name="key">Identifier.</param>
            /// <param name="page">the current page object </param>
            /// <typeparam name="T">Type of the value to return.</typeparam>
            /// <returns>Value converted to the specified InsertType</returns>
            public static T Get<T>(string key, HttpContext page)
            {
                // A passed context takes priority over StorageUser.Context. The value is cast
                // directly, so a missing key returns default(T).
                object val = (page == null ? StorageUser.Context.Session : page.Session)[key];
                if(val != null)
                    return (T)val;
                else 
                    return default(T);
            }

            /// <summary>
            /// Sets a string value as a session.
            /// To remove the object, set the specfied key to null.
            /// </summary>
            /// <param name="key">Session Key</param>
            /// <param name="value">Value to set</param>
            public static void Set(string key, object value)
            {
                Set<object>(key, value, null);
            }
            /// <summary>
            /// Sets an object session of type T.
            /// To remove the object, set the specfied key to null.
            /// </summary>
            /// <param name="key">Session Key</param>
            /// <param name="value">Value to set</param>
            /// <typeparam name="T">Type of the value to set.</typeparam>
            public static void Set<T>(string key, T value)
            {
                Set(key, value, null);
            }

            /// <summary>
            /// Sets an object session of type T.This method allows to pass the page instance.
            /// To remove the object, set the specfied key to null.
            /// </summary>
            /// <param name="key">Session Key</param>
            /// <param name="value">Value to set</param>
            /// <param name="page">the current page instance. This property is required when using Session in asynchronous operations.</param>
            /// <typeparam name="T">Type of the value to set.</typeparam>
            public static void Set<T>(string key, T value, HttpContext page)
            {
                // This throws only when neither the current context's session nor a passed context
                // is available.
                if (StorageUser.Context.Session == null && page == null)
                    throw new ArgumentException("The session object is not accessible. This might happen during asynchronous operations. To get the page property must reference the page from which this method is being called.", "page");
                
                // A null value removes the key instead of storing null.
                if (value != null)
                    (page == null ? StorageUser.Context.Session : page.Session)[key] = value;
                else
                    (page == null ? StorageUser.Context.Session : page.Session).Remove(key);
            }
        }

        #endregion

        #region InFileCache Class

        /// <summary>
        /// Represetns a server-side hard-drive based caching mechanism.
        /// This is good in situations that multiple web farms operate on and access the same files. In a web garden configuration,
        /// you might also benefit from such a class because Session is not accessible from all workers of the wed garden.
        /// 
        /// This class uses a lock so multiple threads could attempt to write to the same file at the same time.
        /// </summary>
        public static class InFileCache
        {
            /// <summary>
            /// Holds the actual cache object.
            /// </summary>
            public struct InFileCacheData
            {
                /// <summary>
                /// A null ExpiryDate means the entry never expires.
                /// </summary>
                public DateTime? ExpiryDate;
                public string Data;
            }

            /// <summary>
            /// This single lock object guards writes to all cache files at once.
            /// </summary>
            private static object _lockKey = new object();

            /// <summary>
            /// Default Folder Path starting from the root of the IIS website.
            /// Setting path to ~\InFileCache by default.
            /// Use web.config -> configuration appSettings configuration to override this by specifying a key called: InFileCacheFolderPath.
            /// You can specify a different path for deployment by setting InFileCacheDeployedFolderPath configuration setting.
            /// </summary>
            public static string DefaultFolderPath
            {
                get
                {
                    // The deployed path is chosen when there is no HTTP context and a debugger is
                    // attached, or when the request has no SERVER_SOFTWARE variable. Every other
                    // case uses InFileCacheFolderPath, which defaults to "~\InFileCache".
                    if ((StorageUser.Context == null && Debugger.IsAttached) || 
                        (StorageUser.Context != null && string.IsNullOrEmpty(StorageUser.Context.Request.ServerVariables["SERVER_SOFTWARE"])))
                    {
                        return (ConfigurationManager.AppSettings.Get("InFileCacheDeployedFolderPath") ?? @"c:\InFileCache");
                    }
                    else
                        return (ConfigurationManager.AppSettings.Get("InFileCacheFolderPath") ?? @"~\InFileCache");
                }
            }

            /// <summary>
            /// 1024 * 1024 * 10 = 10,485,760 bytes.
            /// </summary>
            public static double MaximumFileSize = 1024*1024*10; // represents 10 MB

            /// <summary>
            /// Default lifetime for each object.
            /// </summary>
            public static TimeSpan DefaultLifeTime = TimeSpan.FromDays(100);

            /// <summary>
            /// Gets an object by its file name key and shared type of class T.
            /// 
            /// Automatically checks to see if the file exists and deserializes its JSON content to a strong type of T that is passed in.
            /// Like the ASP.NET Session object, it converts null to the actual type. For example, when it tries to convert to string, but there is not value set, null is return. Or when it is tried to convert to an int, it returns 0.
            /// </summary>
            /// <typeparam name="T">indicates the Type to return.</typeparam>
            /// <param name="key">File Name</param>
            /// <returns>A value of T, using Newtonsoft.JSON. If the value cannot be serialized, the underlying exception is thrown would be thrown by the deserialization.</returns>
            public static T Get<T>(string key)
            {
                return Cydedex.Helpers.Serializer.Deserialize<T>(Get(null,key,false), Cydedex.Helpers.JsonEncoding.None, true);
            }


            /// <summary>
            /// Gets an object by its file name key and shared type of class T.
            /// 
            /// Automatically checks to see if the file exists and deserializes its JSON content to a strong type of T that is passed in.
            /// Like the ASP.NET Session object, it converts null to the actual type. For example, when it tries to convert to string, but there is not value set, null is return. Or when it is tried to convert to an int, it returns 0.
            /// </summary>
            /// <typeparam name="T">indicates the Type to return.</typeparam>
            /// <param name="key">File Name</param>
            /// <returns>A value of T, using Newtonsoft.JSON. If the value cannot be serialized, the underlying exception is thrown would be thrown by the deserialization.</returns>
            public static T Get<T>(string key, bool decrypt)
            {
                return Cydedex.Helpers.Serializer.Deserialize<T>(Get(null, key, decrypt), Cydedex.Helpers.JsonEncoding.None, true);
            }


            /// <summary>
            /// Gets an object by its file name key and shared type of class T.
            /// 
            /// Automatically checks to see if the file exists and deserializes its JSON content to a strong type of T that is passed in.
            /// Like the ASP.NET Session object, it converts null to the actual type. For example, when it tries to convert to string, but there is not value set, null is return. Or when it is tried to convert to an int, it returns 0.
            /// </summary>
            /// <param name="folderPath">the path of the</param>
            /// <typeparam name="T">indicates the Type to return.</typeparam>
            /// <param name="key">File Name</param>
            /// <returns>A value of T, using Newtonsoft.JSON. If the value cannot be serialized, the underlying exception is thrown would be thrown by the deserialization.</returns>
            public static T Get<T>(string folderPath, string fileName, string key, bool decrypt)
            {
                return Cydedex.Helpers.Serializer.Deserialize<T>(Get(folderPath, fileName, key, decrypt), Cydedex.Helpers.JsonEncoding.None, true);
            }


            /// <summary>
            /// Gets a string object by its file name and shared type of it.
            /// 
            /// Automatically checks to see if the file exists and deserializes its JSON content to a strong string that is passed in.
            /// </summary>
            /// <param name="key">File Name</param>
            /// <returns>A string if the file exits and the JSON value could be deserialzed to string.</returns>
            public static string Get(string key)
            {
                return Get(null, key, false);
            }

            /// <summary>
            /// Gets a string object by its file name and shared type of it.
            /// 
            /// Automatically checks to see if the file exists and deserializes its JSON content to a strong string that is passed in.
            /// </summary>
            /// <param name="key">File Name</param>
            /// <param name="decrypt">Indicates whether the value is encrypted or not</param>
            /// <returns>A string if the file exits and the JSON value could be deserialzed to string.</returns>
            public static string Get(string key, bool decrypt)
            {
                return Get(null, key, key, decrypt);
            }

            /// <summary>
            /// Gets a string object by its file name and shared type of it.
            /// 
            /// Automatically checks to see if the file exists and deserializes its JSON content to a strong string that is passed in.
            /// </summary>
            /// <param name="folderPath">the path to the folder to get the value from</param>
            /// <param name="key">File Name</param>
            /// <param name="decrypt">Indicates whether the value is encrypted or not</param>
            /// <returns>A string if the file exits and the JSON value could be deserialzed to string.</returns>
            public static string Get(string folderPath, string key, bool decrypt)
            {
                return Get(folderPath, key, key, decrypt);
            }

            /// <summary>
            /// Gets a string object by its file name and shared type of it.
            /// 
            /// Automatically checks to see if the file exists and deserializes its JSON content to a strong string that is passed in.
            /// </summary>
            /// <param name="folderPath">the path to the folder to get the value from</param>
            /// <param name="fileName">the file to get the value from</param>
            /// <param name="key">key to find the data within the file</param>
            /// <param name="decrypt">Indicates whether the value is encrypted or not</param>
            /// <returns>A string if the file exits and the JSON value could be deserialzed to string.</returns>
            public static string Get(string folderPath, string fileName, string key, bool decrypt)
            {
                string filePath = GetFilePath(folderPath ?? DefaultFolderPath, fileName);
                if (!File.Exists(filePath)) return null;

                try
                {
                    // The whole file is one JSON dictionary mapping keys to entries, so every read
                    // loads and parses every entry in that file. This is why MaximumFileSize
                    // limits the file size.
                    // The file is read under the lock that Set writes it under, so a read never sees
                    // a file half written.
                    string text;
                    lock (_lockKey)
                        text = File.ReadAllText(filePath);
                    Dictionary<string, InFileCacheData> cacheItem = Cydedex.Helpers.Serializer.Deserialize<Dictionary<string, InFileCacheData>>(text, true);
                    if (cacheItem != null && cacheItem.Keys.Contains(key))
                    {
                        // An entry with no ExpiryDate is treated as expiring at DateTime.MaxValue,
                        // which means it never expires. An expired entry is removed by rewriting
                        // the file, and the method then falls through and returns null.
                        if (DateTime.Now > cacheItem[key].ExpiryDate.GetValueOrDefault(DateTime.MaxValue))
                            Set<object>(folderPath, fileName, key, null, null, false, true);
                        else
                            return decrypt ? CookieEncryptor.Decrypt(cacheItem[key].Data, true): cacheItem[key].Data;
                    }
                    

                }
                catch (Exception)
                {
                    // Any failure, whether a missing or corrupt file, bad JSON or a decryption
                    // error, is reported as null and not as an exception.
                    return null;
                }

                return null;
            }


            /// <summary>
            /// Sets a strongly typed value to the file with specified filename (key). This file will be searched for in the default deisgnated invisible folder (InFileCache) in the root of application.
            /// </summary>
            /// <typeparam name="T">Type of the value to persist</typeparam>
            /// <param name="key">key of the value, also used as the file name</param>
            /// <param name="value">cache value to store</param>
            public static void Set<T>(string key, T value)
            {
                Set(null, key, value, null, false, false);
            }
            /// <summary>
            /// Sets a strongly typed value to the file with specified filename (key). This file will be searched for in the default deisgnated invisible folder (InFileCache) in the root of application.
            /// </summary>
            /// <typeparam name="T">Type of the value to persist</typeparam>
            /// <param name="key">key of the value, also used as the file name</param>
            /// <param name="value">cache value to store</param>
            /// <param name="encrypt">true if the value should be encrypt before being stored.</param>
            public static void Set<T>(string key, T value, bool encrypt)
            {
                Set(null, key, value, null, encrypt, false);
            }

            /// <summary>
            /// Sets a strongly typed value to the file with specified filename (key). This file will be searched for in the default deisgnated invisible folder (InFileCache) in the root of application.
            /// </summary>
            /// <typeparam name="T">Type of the value to persist</typeparam>
            /// <param name="key">key of the value, also used as the file name</param>
            /// <param name="value">cache value to store</param>
            /// <param name="lifeTime">life time of an object before it gets invalidated</param>
            /// <param name="encrypt">true if the value should be encrypt before being stored.</param>
            public static void Set<T>(string key, T value, TimeSpan? lifeTime, bool encrypt)
            {
                Set(null, key, value, lifeTime, encrypt, false);
            }

            /// <summary>
            /// Sets a strongly typed value to the file with specified filename (key) in the folderPath.
            /// </summary>
            /// <typeparam name="T">Type of the value to persist</typeparam>
            /// <param name="folderPath">The folder path where cache folder is residing.</param>
            /// <param name="key">key of the value, also used as the file name</param>
            /// <param name="value">cache value to store</param>
            /// <param name="encrypt">true if the value should be encrypt before being stored.</param>
            /// <param name="lifeTime">life time of an object before it gets invalidated</param>
            /// <param name="throwExceptionOnSerializationError">true to throw exception when failed</param>
            public static void Set<T>(string folderPath, string key, T value, TimeSpan? lifeTime, bool encrypt, bool throwExceptionOnSerializationError)
            {
                Set(folderPath, key, key, value, lifeTime, encrypt, throwExceptionOnSerializationError);
            }


            /// <summary>
            /// Sets a strongly typed value to the file with specified filename (key) in the folderPath.
            /// </summary>
            /// <typeparam name="T">Type of the value to persist</typeparam>
            /// <param name="folderPath">The folder path where cache folder is residing.</param>
            /// <param name="fileName">Bytes content Holder JSON object filename (aka. key) const by the specific key</param>
            /// <param name="key">key of the cache value</param>
            /// <param name="value">cache value to store</param>
            /// <param name="lifeTime">life time of an object before it gets invalidated</param>
            /// <param name="encrypt">true if the value should be encrypt before being stored.</param>
            /// <param name="throwExceptionOnSerializationError">true to throw exception when failed</param>
            public static void Set<T>(string folderPath, string fileName, string key, T value, TimeSpan? lifeTime, bool encrypt, bool throwExceptionOnSerializationError) 
            {
                string filePath = GetFilePath(folderPath, fileName);
                if (filePath == null)
                    throw new FieldAccessException("session file could not be created under the path " + filePath);

                // One request at a time checks, reads, changes and writes the cache files, so two
                // requests that change the same file cannot each write their own copy and lose the
                // other's update.
                lock (_lockKey)
                {
                    // permits a maximum file size (since it gets loaded into memory, this must be watched for size)
                    if (!File.Exists(filePath))
                    {
                        // The empty file is created so that ReadAllText below succeeds. Its empty
                        // content deserializes to nothing, and a new dictionary is started below.
                        File.CreateText(filePath).Close();
                    }
                    else
                    {
                        // When the existing file is larger than MaximumFileSize, this key is removed
                        // first and the new value is written after that.
                        if (GetSize(true, folderPath, fileName) > MaximumFileSize)
                            Set<object>(folderPath, fileName, key, null, null, false, false); // remove the data if it has gone bigger
                    }

                    try
                    {
                        Dictionary<string, InFileCacheData> retrievedData = Cydedex.Helpers.Serializer.Deserialize<Dictionary<string, InFileCacheData>>(File.ReadAllText(filePath), throwExceptionOnSerializationError);
                        // A null result (empty file, or a parse error when errors are not thrown)
                        // starts an empty dictionary. Any existing entries the file held are then
                        // overwritten by the write below.
                        if (retrievedData == null) retrievedData = new Dictionary<string, InFileCacheData>();
                        // A null value removes the key. Removing a key that is not present does
                        // nothing.
                        if (value == null)
                        {
                            retrievedData.Remove(key);
                        }
                        else
                        {
                            InFileCacheData cacheObject = new InFileCacheData();
                            // A null lifetime leaves ExpiryDate unset, which means the entry never
                            // expires. Otherwise the expiry is absolute: for example, stored at 10:00
                            // with a 2 hour lifetime, it expires at 12:00.
                            if (lifeTime != null) cacheObject.ExpiryDate = DateTime.Now.Add(lifeTime.Value);
                            // The value is serialized to JSON and then stored as a string inside the
                            // outer JSON dictionary. Get returns this inner JSON text, and Get<T>
                            // deserializes it once more.
                            cacheObject.Data = Serializer.Serialize(value, JsonEncoding.None, throwExceptionOnSerializationError);
                            // Encryption is applied to the inner JSON text, so the keys and expiry
                            // dates stay readable in the file.
                            if (encrypt) cacheObject.Data = CookieEncryptor.Encrypt(cacheObject.Data);

                            // An existing entry for the key is replaced, so the new value and its
                            // expiry overwrite the old one.
                            if (retrievedData.Keys.Contains(key))
                                retrievedData[key] = cacheObject;
                            else
                                retrievedData.Add(key, cacheObject);
                        }

                        string serializedData = Cydedex.Helpers.Serializer.Serialize(retrievedData, JsonEncoding.None, throwExceptionOnSerializationError);

                         try
                         {
                             // The write runs under the lock taken above, which is shared by all
                             // files. Passing false as the second argument overwrites the file
                             // instead of appending to it. The text is written as UTF-8.
                             using (StreamWriter streamWriter = new StreamWriter(filePath, false, Encoding.UTF8))
                                 streamWriter.Write(serializedData.Replace("\r\n", Environment.NewLine));
                         }
                         catch (FieldAccessException fae)
                         {
                             throw fae;
                         }
                    
                    }
                    catch (Exception ex)
                    {
                        // The error message is written, HTML-encoded, into the current response, if
                        // there is one, before the exception is rethrown.
                        if (StorageUser.Context != null)
                            StorageUser.Context.Response.Write(HttpUtility.HtmlEncode(ex.Message));
                        throw ex;
                    }
                }
            }

            /// <summary>
            /// Removes a cache value from a file based on the key passed. This file will be searched for in the default deisgnated invisible folder
            /// (InFileCache) in the root of application
            /// </summary>
            /// <param name="key">The key to remove</param>
            public static void Remove(string key)
            {
                Set<object>(key, null);
            }


            /// <summary>
            /// Removes a cache value from a file based on the key passed. This file will be searched for in the default deisgnated invisible folder
            /// (InFileCache) in the root of application
            /// </summary>
            /// <param name="key">The key to remove</param>
            /// <param name="scope">Scope of the file in which it can represented as: session, user or global.</param>
            public static void Remove(string key, Scopes scope)
            {
                // The scoped key is used both as the file name and as the key inside that file.
                key = StorageUser.GetUserKeyByScope(key, scope, null, null);
                Set<object>(key, null);
            }

            /// <summary>
            /// Gets the full network path to a server file related to giving the correct scope of application
            /// </summary>
            /// <param name="userFileName">the key which is eventually a file name</param>
            /// <returns>returns the file path as a whole</returns>
            public static string GetFilePath(string userFileName)
            {
                return GetFilePath(null, userFileName);
            }

            /// <summary>
            /// Gets the full network path to a server file related to giving the correct scope of application
            /// </summary>
            /// <param name="folderPath">The folder path to the directory where the file is stored.</param>
            /// <param name="fileName">the key which is eventually a file name</param>
            /// <returns>returns the file path as a whole</returns>
            public static string GetFilePath(string folderPath, string fileName)
            {
                // A null or empty folderPath means DefaultFolderPath. The folder is created on
                // first use.
                folderPath = GetFolder(folderPath, true);
                // The file name is URL-encoded and ".txt" is appended, so characters such as '/'
                // or '\' cannot leave the cache folder. For example, "my key" becomes "my+key.txt"
                // and "a/b" becomes "a%2fb.txt".
                return Path.Combine(folderPath, HttpUtility.UrlEncode(fileName) + ".txt");
            }

            /// <summary>
            /// Gets the server folder path fille name with scope.
            /// </summary>
            /// <param name="createWhenNotFound">true indicates that the folder should be created if it does not exist</param>
            /// <returns>Server folder</returns>
            public static string GetFolder(bool createWhenNotFound)
            {
                return GetFolder(null, createWhenNotFound);
            }


            /// <summary>
            /// Gets the server folder path fille name with scope.
            /// </summary>
            /// <param name="folderPath">the root of the file cache. When empty, the default folder path is used.</param>
            /// <param name="createWhenNotFound">true indicates that the folder should be created if it does not exist</param>
            /// <returns>Server folder</returns>
            public static string GetFolder(string folderPath, bool createWhenNotFound)
            {
                if (string.IsNullOrEmpty(folderPath)) folderPath = DefaultFolderPath;
                // A path starting with "~" is mapped to a physical path through the hosting
                // environment. Other paths are used as they are.
                if (folderPath.StartsWith("~")) folderPath = HostingEnvironment.MapPath(folderPath);

                if (createWhenNotFound && !Directory.Exists(folderPath))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(folderPath);
                }
                return folderPath;

            }

            /// <summary>
            /// Gets the byte size of an item content.
            /// Returns -1 if the length could not be determined.
            /// </summary>
            /// <param name="shared">whether to get the size from the shared scope or the current user scope</param>
            /// <param name="key">similar to get() and set()</param>
            /// <returns>Returns the approximate size in bytes representing the file size from the cache on the server hard drive.</returns>
            public static long GetSize(bool shared, string key)
            {
                return GetSize(shared, null, key);
            }


            /// <summary>
            /// Gets the byte size of an item content.
            /// Returns -1 if the length could not be determined.
            /// </summary>
            /// <param name="shared">whether to get the size from the shared scope or the current user scope</param>
            /// <param name="folderPath">the folder of the cache files</param>
            /// <param name="key">similar to get() and set()</param>
            /// <returns>Returns the approximate size in bytes representing the file size from the cache on the server hard drive.</returns>
            public static long GetSize(bool shared, string folderPath, string key)
            {
                string uFileName;
                // With shared false the file name is null. HttpUtility.UrlEncode(null) returns
                // null, so the path ends in a file named only ".txt" in the cache folder.
                uFileName = shared ? key : null;

                string filePath = GetFilePath(folderPath, uFileName);
                FileInfo fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists) return fileInfo.Length;

                // -1 means the file is missing. Since -1 never exceeds MaximumFileSize, the size
                // check in Set does not remove anything for a missing file.
                return -1;
            }
        }


        #endregion

    }
}
