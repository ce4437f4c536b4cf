/*
 * Exercises the static Storage helpers for the query string, cookies, session, cache and file
 * cache, plus the scoped keys that StorageUser builds. Each test starts from Web.Request, which
 * makes a fake request to /page.aspx the current HttpContext, and the Storage calls read that
 * context implicitly. Writes that redirect are checked through Response.RedirectLocation.
 * Web.Follow or Web.Request(query, previous) then starts the next request with the same session
 * and the cookies the response set, so a later read sees what an earlier write produced. The tests
 * run one at a time because they all share HttpContext.Current and one temporary folder.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.UI.WebControls;
using Xunit;

namespace Cydedex.Tests
{
    public class QueryStringTests
    {
        [Fact]
        public void SetRedirectsToAUrlThatGetReadsBack()
        {
            var context = Web.Request("a=1");
            // The leading false keeps a=1 in the URL. The two trailing true flags are repeated on
            // the Get below to read the value back, and only the URL prefix is checked because the
            // encoded form of the value is not asserted.
            Storage.QueryString.Set(false, "name", "bob & smith+", true, true);
            Assert.StartsWith("/page.aspx?a=1&name=", context.Response.RedirectLocation);

            // Follow takes everything after the '?' of the redirect URL as the next request's
            // query, carrying over the session and the response cookies.
            Web.Follow(context);
            Assert.Equal("bob & smith+", Storage.QueryString.Get("name", true, true));
            // Get<int> converts the text "1" to 1, plain Get returns the text itself, and an
            // absent name gives null rather than throwing.
            Assert.Equal(1, Storage.QueryString.Get<int>("a"));
            Assert.Equal("1", Storage.QueryString.Get("a"));
            Assert.Null(Storage.QueryString.Get("missing"));

            // In the raw query %2B is '+', %25 is '%' and a bare '+' stands for a space, so
            // decoding gives "a+b 100%".
            context = Web.Request("q=a%2Bb+100%25");
            Assert.Equal("a+b 100%", Storage.QueryString.Get("q"));
            // The two-argument Set drops the current q parameter. Its value holds '+', '=', a
            // space and '%', and it must come back unchanged after the redirect, so Set has to
            // escape each of them.
            Storage.QueryString.Set("plain", "1+1 = 2%");
            Web.Follow(context);
            Assert.Equal("1+1 = 2%", Storage.QueryString.Get("plain"));
        }

        [Fact]
        public void TypedValuesRoundTripPlainAndAsJson()
        {
            var context = Web.Request();
            // A DateTime is written into the query and read back as an equal DateTime on the
            // followed request.
            Storage.QueryString.Set("when", new DateTime(2026, 12, 14));
            Web.Follow(context);
            Assert.Equal(new DateTime(2026, 12, 14), Storage.QueryString.Get<DateTime>("when"));
            // Text that does not parse as int reads as the default 0. Passing true as the fourth
            // argument makes the same failure throw instead.
            Assert.Equal(0, Storage.QueryString.Get<int>("when"));
            Assert.ThrowsAny<Exception>(() => Storage.QueryString.Get<int>("when", false, false, true));
        }

        [Fact]
        public void SetClearsTheCurrentParametersUnlessAskedToKeepThem()
        {
            var context = Web.Request("a=1&b=2");
            // The two-argument Set replaces the whole query, so a=1 is lost and only b=3 remains.
            Storage.QueryString.Set("b", "3");
            Assert.Equal("/page.aspx?b=3", context.Response.RedirectLocation);

            context = Web.Request("a=1&b=2");
            // With false first, the existing parameters stay and b is overwritten in place,
            // keeping the order a, b.
            Storage.QueryString.Set(false, "b", "3");
            Assert.Equal("/page.aspx?a=1&b=3", context.Response.RedirectLocation);
        }

        [Fact]
        public void SetRedirectsOnlyWhenTheQueryChanges()
        {
            var context = Web.Request("a=1&b=2");
            // b already holds "2", so the query is unchanged, no redirect is issued and
            // RedirectLocation stays null.
            Storage.QueryString.Set(false, "b", 2);
            Assert.Null(context.Response.RedirectLocation);
        }

        [Fact]
        public void CollectionForEditingLeavesTheRequestAlone()
        {
            var context = Web.Request("a=1");
            // GetCollection(true) returns a writable collection whose edits do not reach the
            // request, which still reads a=1. The default GetCollection() is read-only, so
            // assigning to it throws NotSupportedException.
            var collection = Storage.QueryString.GetCollection(true);
            collection["a"] = "2";
            Assert.Equal("1", Storage.QueryString.GetCollection()["a"]);
            Assert.Throws<NotSupportedException>(() => Storage.QueryString.GetCollection()["a"] = "2");
        }

        [Fact]
        public void CopiesTheQueryToSessionAndCookiesAndClearsIt()
        {
            var context = Web.Request("a=1&b=x");
            // The final RedirectLocation is the bare path, showing that the cookie copy called
            // with true clears the query. Both copies still hold the values: b in the session and
            // a in a cookie.
            Storage.QueryString.CopyQueryStringToSession(false);
            Storage.QueryString.CopyQueryStringToCookie(TimeSpan.FromDays(1), true);
            Assert.Equal("x", Storage.Session.Get("b"));
            Assert.Equal("1", Storage.Cookie.Get("a"));
            Assert.Equal("/page.aspx", context.Response.RedirectLocation);
        }

        [Fact]
        public void NavigationBuildsTheUrls()
        {
            // GetAnchor returns the text between the first '#' and the next one, so "#b#c" gives
            // "b". A URL with no '#' gives null.
            Assert.Equal("b", Storage.QueryString.GetAnchor("/p.aspx#b#c"));
            Assert.Null(Storage.QueryString.GetAnchor("/p.aspx"));
            // CreateUrl joins the parts without doubling separators. A trailing '?' on the path
            // and a leading '?' on the query collapse into one, and a null query with an empty
            // anchor leaves the path alone.
            Assert.Equal("/p.aspx?id=5#top", Storage.QueryString.CreateUrl("/p.aspx?", "?id=5", "#top"));
            Assert.Equal("/p.aspx", Storage.QueryString.CreateUrl("/p.aspx", null, ""));

            var context = Web.Request("a=1");
            // SetAnchor redirects to the current path and query with "#part" appended.
            Storage.QueryString.SetAnchor("part", false);
            Assert.Equal("/page.aspx?a=1#part", context.Response.RedirectLocation);

            context = Web.Request("a=1");
            // Given a control, its ID becomes the anchor.
            Storage.QueryString.SetAnchor(new Label { ID = "title" });
            Assert.Equal("/page.aspx?a=1#title", context.Response.RedirectLocation);

            context = Web.Request("a=1");
            Storage.QueryString.RefreshPage();
            Assert.Equal("/page.aspx?a=1", context.Response.RedirectLocation);

            context = Web.Request();
            // RedirectTo joins the target path and the query with a single '?'.
            Storage.QueryString.RedirectTo("/other.aspx", "id=5", false);
            Assert.Equal("/other.aspx?id=5", context.Response.RedirectLocation);

            context = Web.Request("a=%20b");
            // GetSize gives 4 here, the length of the decoded text "a= b". Get() with no name
            // returns the raw query, keeping the leading '?' and the %20 escape.
            Assert.Equal(4, Storage.QueryString.GetSize());
            Assert.Equal("?a=%20b", Storage.QueryString.Get());
        }
    }

    public class CookieTests
    {
        [Fact]
        public void SetWritesTheResponseAndGetReadsItInTheNextRequest()
        {
            var context = Web.Request();
            // Set returns true while a cookie-capable request is current, and the value is
            // readable within the same request.
            Assert.True(Storage.Cookie.Set("name", "bob"));
            Assert.True(Storage.Cookie.Set("prefs_color", "red"));
            // An int array is stored with a one-hour lifetime and two true flags. Reading it back
            // on the next request takes those same flags plus a third.
            Assert.True(Storage.Cookie.Set("secret", new[] { 1, 2 }, TimeSpan.FromHours(1), true, true));
            Assert.Equal("bob", Storage.Cookie.Get("name"));

            // Passing the previous context turns its response cookies into this request's cookies.
            Web.Request("", context);
            Assert.Equal("bob", Storage.Cookie.Get("name"));
            Assert.Equal("red", Storage.Cookie.Get("prefs_color"));
            Assert.Equal(new[] { 1, 2 }, Storage.Cookie.Get<int[]>("secret", true, true, true));
            Assert.Null(Storage.Cookie.Get("missing", true, true, true));
        }

        [Fact]
        public void SetAppliesLifetimeAndOptions()
        {
            var context = Web.Request();
            // The arguments after the value set the lifetime, path, domain, HttpOnly and Secure,
            // and the assertions below read each one off the response cookie. Expires must fall
            // within a minute either side of two hours from now.
            Storage.Cookie.Set("a", "1", TimeSpan.FromHours(2), false, false, "/shop", "example.org", true, true);
            HttpCookie cookie = context.Response.Cookies["a"];
            Assert.InRange(cookie.Expires, DateTime.Now.AddMinutes(119), DateTime.Now.AddMinutes(121));
            Assert.Equal("/shop", cookie.Path);
            Assert.Equal("example.org", cookie.Domain);
            Assert.True(cookie.HttpOnly);
            Assert.True(cookie.Secure);

            // A null value deletes the cookie by giving it a past expiry, so Get then returns null
            // or empty.
            Storage.Cookie.Set("a", (string)null);
            Assert.True(context.Response.Cookies["a"].Expires < DateTime.Now);
            Assert.True(string.IsNullOrEmpty(Storage.Cookie.Get("a")));

            // Names that share the prefix before '_' live in one "prefs" cookie. Clearing
            // prefs_size in the next request must keep that cookie alive with a future expiry, or
            // prefs_color would be lost in the third request.
            Storage.Cookie.Set("prefs_color", "red");
            Storage.Cookie.Set("prefs_size", "big");
            context = Web.Request("", context);
            Storage.Cookie.Set("prefs_size", (string)null);
            Assert.True(context.Response.Cookies["prefs"].Expires > DateTime.Now);
            Web.Request("", context);
            Assert.Equal("red", Storage.Cookie.Get("prefs_color"));
            Assert.Null(Storage.Cookie.Get("prefs_size"));
        }

        [Fact]
        public void ABadValueThrowsOnlyWhenAsked()
        {
            var context = Web.Request();
            // A raw cookie is placed straight into the request, bypassing Set, so its value is not
            // in the form Set writes.
            context.Request.Cookies.Add(new HttpCookie("bad", "not-encrypted"));
            // With the second flag true, the unreadable value reads as null unless the fourth flag
            // asks for the error. With the first flag true instead, the read throws even though
            // the fourth is false.
            Assert.Null(Storage.Cookie.Get("bad", false, true, false));
            Assert.ThrowsAny<Exception>(() => Storage.Cookie.Get("bad", false, true, true));
            Assert.ThrowsAny<Exception>(() => Storage.Cookie.Get("bad", true, false, false));
        }

        [Fact]
        public void NothingWorksWithoutARequestOrCookieSupport()
        {
            // With no current request, IsSupported is false and Set returns false instead of
            // throwing.
            HttpContext.Current = null;
            Assert.False(Storage.Cookie.IsSupported);
            Assert.False(Storage.Cookie.Set("a", "1"));

            var context = Web.Request();
            // A browser that reports no cookie support makes IsSupported false and Get return
            // null.
            context.Request.Browser = new HttpBrowserCapabilities { Capabilities = new System.Collections.Hashtable { { "cookies", "false" } } };
            Assert.False(Storage.Cookie.IsSupported);
            Assert.Null(Storage.Cookie.Get("a"));
        }
    }

    public class SessionAndCacheTests
    {
        [Fact]
        public void SessionKeepsValuesAndNullRemovesThem()
        {
            var context = Web.Request();
            Storage.Session.Set("count", 3);
            Assert.Equal(3, Storage.Session.Get<int>("count"));
            // Setting null removes the entry, so Get<int> falls back to 0 and Get returns null.
            Storage.Session.Set<object>("count", null);
            Assert.Equal(0, Storage.Session.Get<int>("count"));
            Assert.Null(Storage.Session.Get("count"));

            // TimeOut is in minutes and DefaultSessionLifeTime shows the same setting as a
            // TimeSpan. Setting 150 seconds yields a Session.Timeout of 2, so the 2.5 minutes are
            // truncated, not rounded.
            Storage.Session.TimeOut = 30;
            Assert.Equal(TimeSpan.FromMinutes(30), Storage.Session.DefaultSessionLifeTime);
            Storage.Session.DefaultSessionLifeTime = TimeSpan.FromSeconds(150);
            Assert.Equal(2, context.Session.Timeout);
        }

        [Fact]
        public void CacheKeepsValuesForTheirLifetimeAndCallsBackOnRemoval()
        {
            Web.Request();
            string removed = null;
            // The item gets a five-minute lifetime, High priority and a removal callback. Setting
            // the key to null removes it, and the test expects the callback to have run by the
            // next line with reason Removed, so removed becomes "rate:Removed".
            Storage.Cache.Set("rate", 1.5, null, TimeSpan.FromMinutes(5), null, CacheItemPriority.High, (key, value, reason) => removed = key + ":" + reason);
            Assert.Equal(1.5, Storage.Cache.Get<double>("rate"));
            Storage.Cache.Set<object>("rate", null);
            Assert.Equal("rate:Removed", removed);
            Assert.Null(Storage.Cache.Get("rate"));

            // A lifetime of minus one minute makes the item expired at once, so Get returns null.
            Storage.Cache.Set("old", "x", null, TimeSpan.FromMinutes(-1), null, CacheItemPriority.Normal, null);
            Assert.Null(Storage.Cache.Get("old"));

            string file = Path.Combine(Web.Folder, "dependency.txt");
            File.WriteAllText(file, "1");
            // An item that depends on an existing, unchanged file stays readable.
            Storage.Cache.Set("file", "x", null, TimeSpan.FromMinutes(5), new CacheDependency(file), CacheItemPriority.Normal, null);
            Assert.Equal("x", Storage.Cache.Get("file"));
        }
    }

    public class InFileCacheTests
    {
        [Fact]
        public void SetWritesAFileThatGetReadsBack()
        {
            Web.Request();
            // The trailing true must be given to Get as well to get the JSON text back. Without it
            // Get returns something else, and the file on disk never holds the plain JSON.
            Storage.InFileCache.Set("order", new[] { "a", "b" }, TimeSpan.FromHours(1), true);
            Assert.Equal(new[] { "a", "b" }, Storage.InFileCache.Get<string[]>("order", true));
            Assert.Equal("[\"a\",\"b\"]", Storage.InFileCache.Get("order", true));
            Assert.NotEqual("[\"a\",\"b\"]", Storage.InFileCache.Get("order"));
            Assert.DoesNotContain("\"a\"", File.ReadAllText(Storage.InFileCache.GetFilePath("order")));

            Storage.InFileCache.Set("count", 5);
            Assert.Equal(5, Storage.InFileCache.Get<int>("count"));
            // A key that was never written reads as default(int), 0.
            Assert.Equal(0, Storage.InFileCache.Get<int>("missing"));
        }

        [Fact]
        public void AnExpiredEntryReadsAsNullAndRemoveDropsOne()
        {
            Web.Request();
            // A negative lifetime makes the entry expired as soon as it is written.
            Storage.InFileCache.Set("old", "x", TimeSpan.FromSeconds(-1), false);
            Assert.Null(Storage.InFileCache.Get("old"));

            Storage.InFileCache.Set("gone", "x");
            Storage.InFileCache.Remove("gone");
            Assert.Null(Storage.InFileCache.Get("gone"));

            var context = Web.Request();
            // Session scope appends "_" and the session ID to the key. Remove with the bare key
            // and Scopes.Session builds the same scoped key and deletes that entry.
            string sessionKey = StorageUser.GetUserKeyByScope("mine", Scopes.Session, null, null);
            Assert.Equal("mine_" + context.Session.SessionID, sessionKey);
            Storage.InFileCache.Set(sessionKey, "x");
            Storage.InFileCache.Remove("mine", Scopes.Session);
            Assert.Null(Storage.InFileCache.Get(sessionKey));
        }

        [Fact]
        public void WritersOfOneFileAtOnceLoseNoEntry()
        {
            string folder = Path.Combine(Web.Folder, "shared");
            // Forty parallel writers each add their own key to the one file "one" in a shared
            // folder. Every key must read back afterwards, so each Set has to keep the entries the
            // other writers put in the same file.
            System.Threading.Tasks.Parallel.For(0, 40, i => Storage.InFileCache.Set(folder, "one", "k" + i, i, null, false, true));
            for (int i = 0; i < 40; i++)
                Assert.Equal(i, Storage.InFileCache.Get<int>(folder, "one", "k" + i, false));
        }

        [Fact]
        public void AFailedWriteThrowsItsOwnError()
        {
            string folder = Path.Combine(Web.Folder, "broken");
            // After a valid write, the file is overwritten with broken JSON. The next Set must
            // read that file, and the test expects the JsonReaderException itself to come out, not
            // a different error, even with no current request.
            Storage.InFileCache.Set(folder, "bad", "x", null, false, true);
            File.WriteAllText(Storage.InFileCache.GetFilePath(folder, "bad"), "{ not json");
            HttpContext.Current = null;
            Exception error = Record.Exception(() => Storage.InFileCache.Set(folder, "bad", "y", null, false, true));
            Assert.IsType<Newtonsoft.Json.JsonReaderException>(error);
        }

        [Fact]
        public void FolderPathAndSize()
        {
            Web.Request();
            string folder = Path.Combine(Web.Folder, "cache");
            // GetFolder(true) returns the cache folder that Web.Request put into the app settings.
            Assert.Equal(folder, Storage.InFileCache.GetFolder(true));
            // Keys are URL-encoded into file names with ".txt" added: a space becomes '+' and '/'
            // becomes "%2f".
            Assert.Equal(Path.Combine(folder, "my+key.txt"), Storage.InFileCache.GetFilePath("my key"));
            Assert.Equal(Path.Combine(folder, "a%2fb.txt"), Storage.InFileCache.GetFilePath("a/b"));

            Storage.InFileCache.Set("sized", "12345");
            // GetSize(true, key) gives the entry file's length in bytes, and -1 for a key with no
            // file.
            Assert.Equal(new FileInfo(Storage.InFileCache.GetFilePath("sized")).Length, Storage.InFileCache.GetSize(true, "sized"));
            Assert.Equal(-1, Storage.InFileCache.GetSize(true, "no-such-file"));
        }
    }

    public class StorageUserTests
    {
        [Fact]
        public void UserScopeUsesTheSignedInNameElseACookieKeptID()
        {
            var context = Web.Request();
            // Global and Default scopes leave the key unchanged.
            Assert.Equal("k", StorageUser.GetUserKeyByScope("k", Scopes.Global, null, null));
            Assert.Equal("k", StorageUser.GetUserKeyByScope("k", Scopes.Default, null, null));

            // With no signed-in user, User scope sends an ID in the UserIDCookieKey cookie, here
            // with a three-day expiry, and appends it to the key after "_".
            string key = StorageUser.GetUserKeyByScope("k", Scopes.User, null, TimeSpan.FromDays(3));
            HttpCookie cookie = context.Response.Cookies[StorageUser.UserIDCookieKey];
            Assert.Equal("k_" + cookie.Value, key);
            Assert.InRange(cookie.Expires, DateTime.Now.AddDays(2.9), DateTime.Now.AddDays(3.1));

            // That cookie comes back on the next request, so the same scoped key is produced
            // again.
            Web.Request("", context);
            Assert.Equal(key, StorageUser.GetUserKeyByScope("k", Scopes.User, null, null));

            context = Web.Request();
            // A signed-in identity's name takes the place of the cookie ID, giving "k_ann".
            context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity("ann"), new string[0]);
            Assert.Equal("k_ann", StorageUser.GetUserKeyByScope("k", Scopes.User, null, null));
        }
    }
}
