/*
 * Exercises LocalBase's helpers for cookies, session, query string, navigation, cache and user
 * name against requests built by Web.Request. Some calls pass an earlier context as Web.Request's
 * second argument, and others follow a redirect with Web.Follow. The assertions after such a call
 * check what survived into the next request. Redirecting helpers are checked through
 * Response.RedirectLocation.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Caching;
using System.Web.UI.WebControls;
using Xunit;

namespace Cydedex.Tests
{
    public class LocalBaseTests
    {
        [Fact]
        public void CookiesRoundTripToTheNextRequest()
        {
            var context = Web.Request();
            Assert.True(LocalBase.CookiesSupported);
            Assert.True(LocalBase.SetCookie("count", 7));
            Assert.True(LocalBase.SetCookie("note", "a long note, a long note", true));
            Assert.True(LocalBase.SetCookie("prefs_size", "big"));
            // Within the same request the value reads back as its invariant text, "7".
            Assert.Equal("7", LocalBase.GetCookie("count"));

            Web.Request("", context);
            // In the following request the typed read parses the cookie text into an int.
            Assert.Equal(7, LocalBase.GetCookie<int>("count"));
            Assert.Equal("a long note, a long note", LocalBase.GetCookie("note", true));
            // "prefs_size" names the child key size under prefs, joined by Global.KeyDelimiter.
            Assert.Equal("big", LocalBase.GetCookie("prefs_size"));
            Assert.Null(LocalBase.GetCookie("missing"));
        }

        [Fact]
        public void CookieOptionsAndExpiry()
        {
            var context = Web.Request();
            LocalBase.SetCookie("a", "1", TimeSpan.FromHours(3), false, "/shop", "example.org", true, false);
            HttpCookie cookie = context.Response.Cookies["a"];
            // Three hours is 180 minutes, and the one-minute margin each way absorbs the time
            // between the write and the check.
            Assert.InRange(cookie.Expires, DateTime.Now.AddMinutes(179), DateTime.Now.AddMinutes(181));
            Assert.Equal("/shop", cookie.Path);
            Assert.Equal("example.org", cookie.Domain);
            Assert.True(cookie.HttpOnly);
            Assert.False(cookie.Secure);

            // A null value expires the cookie rather than writing an empty one.
            LocalBase.SetCookie<string>("a", null);
            Assert.True(context.Response.Cookies["a"].Expires < DateTime.Now);

            LocalBase.SetCookie("prefs_color", "red");
            LocalBase.SetCookie("prefs_size", "big");
            context = Web.Request("", context);
            LocalBase.SetCookie("prefs_size", null);
            // Removing one child rewrites the parent cookie prefs with a future expiry, so its
            // other child, color, survives to the next request.
            Assert.True(context.Response.Cookies["prefs"].Expires > DateTime.Now);
            Web.Request("", context);
            Assert.Equal("red", LocalBase.GetCookie("prefs_color"));
            Assert.Null(LocalBase.GetCookie("prefs_size"));
            context = Web.Request();

            // When the browser capabilities report no cookie support, SetCookie returns false
            // instead of writing.
            context.Request.Browser = new HttpBrowserCapabilities { Capabilities = new System.Collections.Hashtable { { "cookies", "false" } } };
            Assert.False(LocalBase.SetCookie("b", "1"));
            Assert.Null(LocalBase.GetCookie("a"));
        }

        [Fact]
        public void SessionKeepsValuesAndNullRemovesThem()
        {
            var context = Web.Request();
            LocalBase.SetSession("name", "ann");
            Assert.Equal("ann", LocalBase.GetSession("name"));
            LocalBase.SetSession<string>("name", null);
            Assert.Null(LocalBase.GetSession<string>("name"));

            // SessionTimeOut in minutes and DefaultSessionLifeTime as a TimeSpan are two views of
            // the same value, and setting either changes the session's Timeout.
            LocalBase.SessionTimeOut = 40;
            Assert.Equal(TimeSpan.FromMinutes(40), LocalBase.DefaultSessionLifeTime);
            LocalBase.DefaultSessionLifeTime = TimeSpan.FromMinutes(15);
            Assert.Equal(15, context.Session.Timeout);
        }

        [Fact]
        public void SetQueryStringRedirectsToAUrlThatGetQueryStringReadsBack()
        {
            var context = Web.Request("a=1");
            // The helper redirects to the current path, keeping a=1 and appending the new pair.
            // The read below passes true to match the flag set here.
            LocalBase.SetQueryString("name", "bob smith & co", false, true, false);
            Assert.StartsWith("/page.aspx?a=1&name=", context.Response.RedirectLocation);

            Web.Follow(context);
            Assert.Equal("bob smith & co", LocalBase.GetQueryString<string>("name", true));
            Assert.Equal(1, LocalBase.GetQueryString<int>("a"));
            Assert.Equal("1", LocalBase.GetQueryString("a"));
        }

        [Fact]
        public void SetQueryStringReplacesOrKeepsTheQuery()
        {
            var context = Web.Request("a=1&b=2");
            // A true first flag drops the current query, so only b=3 remains.
            LocalBase.SetQueryString<int>("b", 3, true, false, false);
            Assert.Equal("/page.aspx?b=3", context.Response.RedirectLocation);

            context = Web.Request("a=1&b=2");
            LocalBase.SetQueryString("b", "3 4");
            // Otherwise b is replaced in place after a=1, and the space is URL-encoded as '+'.
            Assert.Equal("/page.aspx?a=1&b=3+4", context.Response.RedirectLocation);

            context = Web.Request("a=x%26y%3dz&b=2");
            LocalBase.SetQueryString("b", "3");
            // A value that arrived encoded is re-encoded on the way out, so on the next request it
            // decodes exactly once, to x&y=z.
            Assert.Equal("/page.aspx?a=x%26y%3dz&b=3", context.Response.RedirectLocation);
            Web.Follow(context);
            Assert.Equal("x&y=z", LocalBase.GetQueryString("a"));

            context = Web.Request("a=1&b=2");
            // A null value removes b. This call returns the remaining pairs instead of
            // redirecting, as the null RedirectLocation shows.
            var query = LocalBase.SetQueryString<string>("b", null, false, true);
            Assert.Null(context.Response.RedirectLocation);
            Assert.Equal("a=1", LocalBase.ToQueryText(query));
        }

        [Fact]
        public void QueryTextIsLimitedTo2048Characters()
        {
            Web.Request("a=1");
            // False merges with the current a=1 and drops the null-valued pair c, while true
            // starts from the given pairs alone.
            Assert.Equal("a=1&b=2", LocalBase.ToQueryText(false, "b", 2, "c", null));
            Assert.Equal("b=2", LocalBase.ToQueryText(true, "b", 2));
            // "b=" plus 2047 characters is 2049, one past the 2048 limit, and that throws rather
            // than truncating.
            Assert.Throws<ArgumentOutOfRangeException>(() => LocalBase.ToQueryText(true, "b", new string('x', 2047)));
        }

        [Fact]
        public void CopiesTheQueryToSessionAndCookiesAndClearsIt()
        {
            var context = Web.Request("a=1&b=x");
            LocalBase.CopyQueryStringToSession(false);
            LocalBase.CopyQueryStringToCookie(TimeSpan.FromDays(1), true);
            Assert.Equal("x", LocalBase.GetSession("b"));
            Assert.Equal("1", LocalBase.GetCookie("a"));
            // The bare path shows the query was cleared by a redirect once its pairs were copied.
            Assert.Equal("/page.aspx", context.Response.RedirectLocation);
        }

        [Fact]
        public void NavigationBuildsTheUrls()
        {
            Assert.Equal("b", LocalBase.GetAnchor("/p.aspx#b"));
            Assert.Null(LocalBase.GetAnchor("/p.aspx"));
            // CreateUrl puts the query after '?' and the anchor after '#'.
            Assert.Equal("/p.aspx?id=5#top", LocalBase.CreateUrl("/p.aspx", "id=5", "top"));

            var context = Web.Request("a=1");
            LocalBase.SetAnchor("part");
            Assert.Equal("/page.aspx?a=1#part", context.Response.RedirectLocation);

            context = Web.Request("a=1");
            // Given a control, SetAnchor uses its ID as the fragment.
            LocalBase.SetAnchor(new Label { ID = "title" });
            Assert.Equal("/page.aspx?a=1#title", context.Response.RedirectLocation);

            context = Web.Request();
            // A query passed with its leading '?' is not doubled.
            LocalBase.RedirectTo("/other.aspx", "?id=5");
            Assert.Equal("/other.aspx?id=5", context.Response.RedirectLocation);

            context = Web.Request("a=1");
            LocalBase.RefreshPage();
            Assert.Equal("/page.aspx?a=1", context.Response.RedirectLocation);
        }

        [Fact]
        public void CacheKeepsOneCopyPerSessionAndASharedOne()
        {
            var first = Web.Request();
            LocalBase.SetCache("cart", "first's");
            LocalBase.SetSharedCache("rate", 1.5);
            Assert.Equal("first's", LocalBase.GetCache("cart"));

            Web.Request();
            // A fresh Web.Request without a context lacks the per-session copy, while the shared
            // entry remains.
            Assert.Null(LocalBase.GetCache("cart"));
            Assert.Equal(1.5, LocalBase.GetSharedCache<double>("rate"));

            string removed = null;
            // The callback receives the key when the entry is dropped, here by the null write that
            // follows.
            LocalBase.SetSharedCache("rate", 2.5, TimeSpan.FromMinutes(1), null, CacheItemPriority.Low, (key, value, reason) => removed = key);
            LocalBase.SetSharedCache<object>("rate", null);
            Assert.Equal("rate", removed);
            Assert.Null(LocalBase.GetSharedCache("rate"));

            // A negative lifetime makes the entry expire at once, so the read gives null.
            LocalBase.SetCache("old", "x", TimeSpan.FromMinutes(-1));
            Assert.Null(LocalBase.GetCache("old"));
        }

        [Fact]
        public void UserNameIsTheSignedInNameElseTheCookieElseTheProfile()
        {
            var context = Web.Request();
            context.User = new GenericPrincipal(new GenericIdentity("ann"), new string[0]);
            Assert.True(LocalBase.UserIsAuthenticated());
            Assert.Equal("ann", LocalBase.UserName);

            context = Web.Request();
            // A GenericIdentity with an empty name is not authenticated, so the name falls back to
            // the profile's user name.
            context.User = new GenericPrincipal(new GenericIdentity(""), new string[0]);
            Assert.False(LocalBase.UserIsAuthenticated());
            Assert.Equal(context.Profile.UserName, LocalBase.UserName);
            LocalBase.UserName = "guest-7";
            Assert.Equal("guest-7", LocalBase.UserName);
            // Setting UserName writes it to the Userkey cookie, the same key StorageUser reads an
            // unsigned user's ID from.
            Assert.Equal("guest-7", context.Response.Cookies["Userkey"].Value);
        }
    }
}
