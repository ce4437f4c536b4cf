using System;
using System.Web;

namespace Cydedex
{
    /// <summary>
    /// The current request and the identity that scopes a stored key.
    /// </summary>
    public static class StorageUser
    {
        /// <summary>
        /// Cookie that keeps the ID of a user who has not signed in.
        /// </summary>
        public const string UserIDCookieKey = "Userkey";

        /// <summary>
        /// The current HttpContext, null outside a request.
        /// </summary>
        public static HttpContext Context
        {
            get { return HttpContext.Current; }
        }

        /// <summary>
        /// Joins the key with the identity of its scope: the session's ID for Session, the user's
        /// name or cookie-kept ID for User, nothing for Default and Global.
        /// </summary>
        public static string GetUserKeyByScope(string key, Scopes scope, HttpContext context, TimeSpan? cookieBasedUserIDLifetime)
        {
            context = context ?? Context;
            switch (scope)
            {
                case Scopes.Session:
                    return key + Global.KeyDelimiter + context.Session.SessionID;
                case Scopes.User:
                    return key + Global.KeyDelimiter + GetUserID(context, cookieBasedUserIDLifetime);
                default:
                    return key;
            }
        }

        private static string GetUserID(HttpContext context, TimeSpan? cookieLifetime)
        {
            if (context.User != null && context.User.Identity.IsAuthenticated)
                return context.User.Identity.Name;

            HttpCookie cookie = context.Request.Cookies[UserIDCookieKey];
            if (cookie != null && !string.IsNullOrEmpty(cookie.Value))
                return cookie.Value;

            // A lifetime left at zero (StoreBase's unset value) keeps the ID for the default time.
            string userID = Guid.NewGuid().ToString("N");
            Storage.Cookie.Set(UserIDCookieKey, userID, cookieLifetime > TimeSpan.Zero ? cookieLifetime : null);
            return userID;
        }
    }
}
