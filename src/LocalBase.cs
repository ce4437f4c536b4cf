/*
 * Reads and writes named values across six stores tied to the current ASP.NET request: cookies,
 * session, query string, per-session cache, shared cache and the URL fragment. Get walks a
 * caller-ordered list of sources and returns the first non-null value, while Set writes to each
 * store whose bit is on in a Targets mask. Cookie and query values pass through Serialization as
 * JSON, cookies with Html encoding. The per-session cache is the shared cache under a key prefixed
 * with the session ID and KeyDelimiter. Query and anchor setters finish with Response.Redirect,
 * which ends the current response.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.Web;
using System.ServiceModel.Web;
using System.Web.UI;

public class LocalBase
{
    /// <summary>
    /// Read anew on every use, so every member needs a live request; with no current HttpContext
    /// each access to it throws NullReferenceException.
    /// </summary>
    protected static HttpContext ctx { get { return HttpContext.Current; } }

    /// <summary>
    /// Splits cookie keys at the first occurrence into cookie name and subkey, e.g. "prefs_color"
    /// gives cookie "prefs", subkey "color"; it also joins session ID and key in the per-session
    /// cache, so changing it changes how stored keys are found.
    /// </summary>
    public static char KeyDelimiter = '_';
    /// <summary>
    /// Used as an absolute expiry offset for cookies, counted from the local time of the write.
    /// </summary>
    public static TimeSpan DefaultCookieLifeTime = TimeSpan.FromDays(100);
    /// <summary>
    /// Absolute expiry for cache entries; entries are not extended by reads.
    /// </summary>
    public static TimeSpan DefaultCacheLifeTime = TimeSpan.FromMinutes(20);

    /// <summary>
    /// Returns null, not JSON, when no source holds the key, so callers can tell a missing value
    /// from a stored default.
    /// </summary>
    public static string GetSerialized<T>(string key, Encoder encoder, bool serializePrimitives, params Sources[] sourceTypes)
    {
        bool exists;
        T result = Get<T>(key, out exists,sourceTypes);
        return !exists ? null : Serialization.ToJson<T>(result, encoder, serializePrimitives);
    }

    /// <summary>
    /// Возвращает первое корректное значение, удалось получиь из заданного списка источников. 
    /// Если значение не удалось получить из заданных источников, то возвращает default(typeof(T))
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <param name="sourceTypes"></param>
    /// <returns></returns>
    public static T Get<T>(string key, params Sources[] sourceTypes)
    {
        bool exists;
        return Get<T>(key, out exists, sourceTypes);
    }

    /// <summary>
    /// Возвращает первое корректное значение, удалось получить из заданного списка источников. 
    /// Если значение не удалось получить из заданных источников, то возвращает default(typeof(T))
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <param name="exists"></param>
    /// <param name="sourceTypes"></param>
    /// <returns></returns>
    public static T Get<T>(string key, out bool exists, params Sources[] sourceTypes)
    {
        object result = null;

        string strResult = null;
        // Stays true on every early return; it is cleared only when the loop runs out of sources.
        exists = true;

        // Sources are tried in the order given, and the first non-null hit wins, e.g.
        // (Sources.Query, Sources.Session) returns the query value even when the session also
        // holds one; an empty list yields default(T) with exists false.
        foreach (Sources sourceType in sourceTypes)
        {
            switch (sourceType)
            {
                case Sources.Cookie:
                    strResult = GetCookie(key);
                    // Cookie text is parsed as JSON with Html decoding, matching how SetCookie<T>
                    // writes it.
                    if (strResult != null) return Serialization.FromJson<T>(strResult, Encoder.Html, false);
                    break;

                case Sources.Session:
                    result = GetSession(key);
                    // Stored objects are cast, not converted, so a value stored under another type
                    // throws InvalidCastException here.
                    if (result != null) return (T)result;
                    break;

                case Sources.Query:
                    strResult = GetQuery(key);
                    if (strResult != null) return Serialization.FromJson<T>(strResult, Encoder.None, false);
                    break;

                case Sources.Cache:
                    result = GetCache(key);
                    if (result != null) return (T)result;
                    break;

                case Sources.SharedCache:
                    result = GetSharedCache(key);
                    if (result != null) return (T)result;
                    break;

                // Unrecognised source values are skipped rather than treated as a miss.
                default:
                    break;
            }
        }

        exists = false;
        return default(T);
    }

    public static void Set<T>(string key, T value, int targetFlags)
    {
        Set<T>(key, value, targetFlags, DefaultCookieLifeTime, DefaultCacheLifeTime);
    }

    /// <summary>
    /// targetFlags combines Targets values with |, e.g. Targets.Session | Targets.Cookie = 3 writes
    /// the session first, then the cookie. Query redirects and ends the response, so when it is
    /// set, the Cache, SharedCache and Anchor writes after it are not reached.
    /// </summary>
    public static void Set<T>(string key, T value, int targetFlags, TimeSpan cookieLifeTime, TimeSpan cacheLifeTime)
    {
        if ((targetFlags & Targets.Cookie) != 0) SetCookie<T>(key, value, cookieLifeTime);
        if ((targetFlags & Targets.Session) != 0) SetSession<T>(key, value);
        if ((targetFlags & Targets.Query) != 0) SetQuery<T>(key, value);
        if ((targetFlags & Targets.Cache) != 0) SetCache<T>(key, value, cacheLifeTime);
        if ((targetFlags & Targets.SharedCache) != 0) SetSharedCache<T>(key, value, cacheLifeTime);
        // The anchor text is the current query plus key=value, with value turned into text by
        // ToString rather than JSON, placed after '#'.
        if ((targetFlags & Targets.Anchor) != 0) SetAnchor(ToQueryText(true, key, value).ToString());
    }

    /// <summary>
    /// Возвращает true, если в браузере разрешено использование Cookie
    /// </summary>
    public static bool CookiesSupported { get { return ctx.Request.Browser.Cookies; } }

    public static void SetCookie<T>(string key, T value)
    {
        SetCookie<T>(key, value, DefaultCookieLifeTime);
    }

    public static void SetCookie<T>(string key, T value, TimeSpan lifeTime)
    {
        SetCookie(key, Serialization.ToJson<T>(value, Encoder.Html, false), lifeTime);
    }

    public static void SetCookie(string key, string value)
    {
        SetCookie(key, value, DefaultCookieLifeTime);
    }

    public static void SetCookie(string key, string value, TimeSpan lifeTime)
    {
        // Does nothing when the browser reports no cookie support.
        if (!CookiesSupported) return;
        HttpCookie cookie;
        HttpResponse response = ctx.Response;
        HttpRequest request = ctx.Request;
        // At most two parts, so the subkey keeps any later delimiters: "a_b_c" gives cookie "a",
        // subkey "b_c".
        string[] complexKey = key.Split(new char[] { KeyDelimiter }, 2);
        bool withChildKey = complexKey.Length > 1;
        if (!withChildKey)
        {
            if (response.Cookies[key] == null)
            {
                if (value != null)
                {
                    cookie = new HttpCookie(key, value);
                    response.Cookies.Add(cookie);
                    // Also added to the request collection so GetCookie later in the same request
                    // sees the new value.
                    request.Cookies.Add(cookie);
                }
                else return;
            }
            else
            {
                cookie = response.Cookies[key];
                if (value != null)
                {
                    cookie.Value = value;
                    request.Cookies[key].Value = value;
                }
                else
                {
                    cookie.Value = null;
                    // A null value empties the cookie and moves its expiry one day into the past
                    // so the browser drops it.
                    lifeTime = TimeSpan.FromDays(-1);
                }
            }
        }
        else
        {
            if (value == null)
            {
                // Clearing a subkey touches only the response copy; the request copy keeps its old
                // value for the rest of this request.
                response.Cookies[complexKey[0]][complexKey[1]] = null;
            }
            else
            {
                response.Cookies[complexKey[0]][complexKey[1]] = value;
                request.Cookies[complexKey[0]][complexKey[1]] = value;
            }
            cookie = response.Cookies[complexKey[0]];
        }

        // Applies to the whole cookie, so writing any subkey resets the lifetime of all its
        // siblings.
        cookie.Expires = DateTime.Now.Add(lifeTime);
    }

    public static T GetCookie<T>(string key)
    {
        return Serialization.FromJson<T>(GetCookie(key), Encoder.Html, false);
    }

    /// <summary>
    /// Reads request cookies, which include ones SetCookie added this request; returns null when
    /// cookies are unsupported, the cookie is missing or the subkey is absent.
    /// </summary>
    public static string GetCookie(string key)
    {
        if (!CookiesSupported) return null;
        string[] complexKey = key.Split(new char[] { KeyDelimiter }, 2);
        HttpCookie cookie = ctx.Request.Cookies[complexKey[0]];
        string result = null;
        if (cookie != null)
        {
            if (complexKey.Length < 2) result = cookie.Value; else result = cookie[complexKey[1]];
        }
        return result;
    }

    public static object GetSession(string key)
    {
        return ctx.Session[key];
    }

    public static T GetSession<T>(string key)
    {
        object result = ctx.Session[key];
        if (result == null)
        {
            // A missing key yields default(T), e.g. 0 for int, instead of failing the unboxing
            // cast below.
            result = default(T);
        }
        return (T)result;
    }

    public static void SetSession<T>(string key, T value)
    {
        // A null value removes the key rather than storing null, so later reads see it as never
        // set.
        if (value != null)
            ctx.Session[key] = value;
        else
            ctx.Session.Remove(key);
    }

    /// <summary>
    /// The request query collection is read-only, so edits go to a new copy; a null original gives
    /// an empty collection, which is how replaceOriginal and clearActualQueryString start a fresh
    /// query.
    /// </summary>
    private static NameValueCollection GetEditableCopy(NameValueCollection originalQueryString)
    {
        NameValueCollection queryString = new NameValueCollection();
        if (originalQueryString != null) queryString.Add(originalQueryString);
        return queryString;
    }

    public static string GetQuery()
    {
        // Includes the leading '?', unlike ToQueryText's output.
        return ctx.Request.Url.Query;
    }

    public static T GetQuery<T>(string key)
    {
        return Serialization.FromJson<T>(GetQuery(key), Encoder.None, false);
    }

    public static string GetQuery(string key) { return ctx.Request.QueryString[key]; }

    /// <summary>
    /// Добавляет к строке адреса поле key со значением value в виде строки
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static NameValueCollection SetQuery(string key, string value)
    {
        return SetQuery<string>(key, value, false);
    }

    /// <summary>
    /// Добавляет к строке адреса поле key со значением value в виде строки.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <param name="skipRefresh">Указывает будет ли страница перерисована после изменения query</param>
    public static NameValueCollection SetQuery(string key, string value, bool skipRefresh)
    {
        return SetQuery<string>(key, value, skipRefresh);
    }

    /// <summary>
    /// Добавляет существующую строку аддресса поле key со значением value в виде строки
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <param name="replaceOriginal">Если true, то существующая строка адреса будет заменена</param>
    public static NameValueCollection SetQuery(string key, string value, bool replaceOriginal, bool skipRefresh)
    {
        return SetQuery<string>(key, value, replaceOriginal, skipRefresh);
    }

    public static NameValueCollection SetQuery(NameValueCollection originalQueryString, string key, string value, bool skipRefresh)
    {
        return SetQuery<string>(originalQueryString, key, value, skipRefresh);
    }

    public static NameValueCollection SetQuery<T>(string key, T value)
    {
        return SetQuery<T>(ctx.Request.QueryString, key, value, false);
    }

    public static NameValueCollection SetQuery<T>(string key, T value, bool skipRefresh)
    {
        return SetQuery<T>(ctx.Request.QueryString, key, value, skipRefresh);
    }

    public static NameValueCollection SetQuery<T>(string key, T value, bool replaceOriginal, bool skipRefresh)
    {
        // replaceOriginal passes null so the new query holds only this key.
        return SetQuery<T>(replaceOriginal ? null : ctx.Request.QueryString, key, value, skipRefresh);
    }

    public static NameValueCollection SetQuery<T>(NameValueCollection originalQueryString, string key, T value, bool skipRefresh)
    {
        NameValueCollection queryString = GetEditableCopy(originalQueryString);

        if (value != null)
        {
            // Values are stored as JSON without encoding; an existing key is overwritten, not
            // duplicated.
            if (queryString[key] == null) queryString.Add(key, Serialization.ToJson(value, Encoder.None, false));
            else queryString[key] = Serialization.ToJson(value, Encoder.None, false);
        }
        else queryString.Remove(key);

        // Unless skipRefresh, redirects to the same path with the new query, dropping any
        // fragment; the return below is then never reached.
        if (!skipRefresh) ctx.Response.Redirect(ctx.Request.Url.AbsolutePath + "?" + ToQueryText(queryString));

        return queryString;
    }

    public static string ToQueryText(NameValueCollection queryString)
    {
        string textQueryString = "";
        // Keys and values are URL-encoded and joined by '&' with no leading '?', e.g. {a:"x y",
        // b:"1"} gives "a=x+y&b=1"; a key holding several values yields them comma-joined.
        for (int i = 0; i < queryString.Count; i++) textQueryString += string.Format("{0}{1}={2}", i == 0 ? "" : "&", HttpUtility.UrlEncode(queryString.Keys[i]), HttpUtility.UrlEncode(queryString[i]));
        return textQueryString;
    }

    /// <summary>
    /// Конвертирует объекты в строку адреса
    /// </summary>
    /// <param name="clearActualQueryString">Если true, то текущая строка адреса будет проигнорирована и сформируется новая</param>
    /// <param name="keyValuePairs"></param>
    /// <returns></returns>
    public static string ToQueryText(bool clearActualQueryString, params object[] keyValuePairs)
    {
        NameValueCollection queryString = GetEditableCopy(clearActualQueryString ? null : ctx.Request.QueryString);
        if (keyValuePairs != null)
        {
            // Arguments alternate key, value; pairs with a null value are skipped and leave any
            // existing entry as it is, e.g. (true, "page", 2) gives "page=2".
            for (int i = 0; i < keyValuePairs.Length; i += 2)
            {
                if (keyValuePairs[i + 1] != null)
                {
                    if (queryString[keyValuePairs[i].ToString()] == null) queryString.Add(keyValuePairs[i].ToString(), keyValuePairs[i + 1].ToString());
                    else queryString[keyValuePairs[i].ToString()] = keyValuePairs[i + 1].ToString();
                }
            }
        }
        return ToQueryText(queryString);
    }

    public static void ClearAnchorAndQuery()
    {
        // Redirects to the bare path, dropping both query and fragment.
        ctx.Response.Redirect(ctx.Request.Url.AbsolutePath);
    }

    public static string GetAnchor(string url)
    {
        string[] arrUrl = url.Split('#');
        // Returns the text between the first and second '#', e.g. "a#b#c" gives "b"; null when
        // there is no '#'.
        return arrUrl.Length > 1 ? arrUrl[1] : null;
    }

    public static void SetAnchor(System.Web.UI.Control control)
    {
        // Uses the control's rendered client ID as the fragment so the browser scrolls to that
        // element; the current path and query are kept.
        RedirectTo(ctx.Request.Url.PathAndQuery, "", control.ClientID);
    }

    public static void SetAnchor(string anchor)
    {
        RedirectTo(ctx.Request.Url.PathAndQuery, "", anchor);
    }

    /// <summary>
    /// Перенаправляет GET-запрос по указанному адресу с указанными параметрами
    /// </summary>
    /// <param name="url"></param>
    /// <param name="queryString"></param>
    public static void RedirectTo(string url, string queryString)
    {
        RedirectTo(url, queryString, null);
    }

    /// <summary>
    /// Перенаправляет GET-запрос по указанному адресу с указанными параметрами
    /// </summary>
    /// <param name="url"></param>
    /// <param name="queryString"></param>
    public static void RedirectTo(string url, string queryString, string anchor)
    {
        ctx.Response.Redirect(JoinUrl(url, queryString.ToString(), anchor));
    }

    public static string JoinUrl(string url, string queryString, string anchor)
    {
        // Stray separators are trimmed so exactly one remains, e.g. ("/p?", "?a=1", "#top") gives
        // "/p?a=1#top".
        if (!string.IsNullOrEmpty(queryString)) url = url.TrimEnd('?') + "?" + queryString.TrimStart('?');
        if (!string.IsNullOrEmpty(anchor)) url = url.TrimEnd('#') + "#" + anchor.TrimStart('#');
        
        return url;
    }

    public static void RefreshPage()
    {
        // Redirects to the same path and query and ends the response.
        ctx.Response.Redirect(ctx.Request.Url.PathAndQuery, true);
    }

    public static void SetCache<T>(string key, T value)
    {
        SetCache<T>(key, value, DefaultCacheLifeTime);
    }

    public static void SetCache<T>(string key, T value, TimeSpan lifeTime)
    {
        // Scopes the key to the session, e.g. session "abc" and key "cart" give shared key
        // "abc_cart".
        SetSharedCache<T>(ctx.Session.SessionID + KeyDelimiter + key, value, lifeTime);
    }

    public static T GetCache<T>(string key)
    {
        object result = GetSharedCache(ctx.Session.SessionID + KeyDelimiter + key);
        if (result == null)
        {
            result = default(T);
        }
        return (T)result;
    }

    public static object GetCache(string key)
    {
        return GetSharedCache(ctx.Session.SessionID + KeyDelimiter + key);
    }

    public static void SetSharedCache<T>(string key, T value)
    {
        SetSharedCache<T>(key, value, DefaultCacheLifeTime);
    }

    public static void SetSharedCache<T>(string key, T value, TimeSpan lifeTime)
    {
        // Absolute expiry at local now plus lifeTime with no sliding; a null value removes the
        // entry instead.
        if (value != null)
            ctx.Cache.Insert(key, value, null, DateTime.Now.Add(lifeTime), System.Web.Caching.Cache.NoSlidingExpiration);
        else
            ctx.Cache.Remove(key);
    }

    public static T GetSharedCache<T>(string key)
    {
        object result = GetSharedCache(key);
        if (result == null)
        {
            result = default(T);
        }
        return (T)result;
    }

    public static object GetSharedCache(string key)
    {
        return ctx.Cache[key];
    }

    /// <summary>
    /// Копирует содержимое строки адреса в сессию
    /// </summary>
    public static void DumpQueryToSession()
    {
        // Copies raw strings, not JSON, so reading them through Get with Sources.Session returns
        // strings.
        foreach (string queryKey in ctx.Request.QueryString)
        {
            // Query items without a name come through with a null key and are skipped.
            if (queryKey == null) continue;
            SetSession<string>(queryKey, ctx.Request.QueryString[queryKey]);
        }
    }

    /// <summary>
    /// Копирует содержимое строки адреса в cookie
    /// </summary>
    public static void DumpQueryToCookie(TimeSpan lifetime)
    {
        foreach (string queryKey in ctx.Request.QueryString)
        {
            if (queryKey == null) continue;
            // Writes raw text, while Get with Sources.Cookie parses JSON; names containing
            // KeyDelimiter become subkeys of another cookie.
            SetCookie(queryKey, ctx.Request.QueryString[queryKey], lifetime);
        }
    }

    public static bool UserIsAuthenticated()
    {
        // Tests only for a non-empty identity name, not the IsAuthenticated flag.
        return ctx.User != null && ctx.User.Identity != null && !string.IsNullOrEmpty(ctx.User.Identity.Name);
    }

    public static string UserName
    {
        get
        {
            // Falls back to the "Userkey" cookie, then to the profile's user name when that cookie
            // is empty or missing.
            if (ctx.User.Identity.IsAuthenticated)
                return ctx.User.Identity.Name;
            else
            {
                string key = GetCookie("Userkey");
                return !string.IsNullOrEmpty(key) ? key : ctx.Profile.UserName;
            }
        }
        // A null value deletes the "Userkey" cookie.
        set { SetCookie("Userkey", value, DefaultCookieLifeTime); }
    }
}
