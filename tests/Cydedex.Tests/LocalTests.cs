/*
 * Exercises the Local variables, which read a value from the first of their sources that holds it
 * and write it to every target. The tests also cover cookie and query options, buffering, child
 * keys, copying between stores and UI persistence of control properties. CompositeVar, which mixes
 * stores with controls, is covered last. Each test builds requests with Web.Request and checks the
 * stores directly through LocalBase, HttpContext or HttpRuntime.Cache.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Xunit;

namespace Cydedex.Tests
{
    public class LocalVarTests
    {
        [Fact]
        public void ValueIsReadFromTheFirstSourceThatHoldsItAndWrittenToEveryOne()
        {
            var context = Web.Request();
            // -1 is returned while neither the cookie nor the session holds count.
            var count = new Local.Integer(-1, "count", Sources.Cookie, Sources.Session);
            Assert.Equal(-1, count.Value);
            Assert.Equal(Sources.None, count.FirstAvalailableSource);

            // Writing goes to both stores: the session keeps the int and the cookie its text "2".
            count.Value = 2;
            Assert.Equal(2, context.Session["count"]);
            Assert.Equal("2", context.Response.Cookies["count"].Value);
            Assert.Equal(Sources.Cookie, count.FirstAvalailableSource);

            LocalBase.SetSession("count", 5);
            // The cookie comes first in the source list, so its 2 hides the session's 5.
            Assert.Equal(2, count.Value);
            Web.Request("", context).Request.Cookies.Remove("count");
            // With the cookie gone from the next request, the read falls through to the session.
            Assert.Equal(5, count.Value);
            Assert.Equal(Sources.Session, count.FirstAvalailableSource);
        }

        [Fact]
        public void CookieTargetTakesItsOptionsCompressionAndEncryption()
        {
            var context = Web.Request();
            var name = new Local.String("name", Sources.Cookie)
            {
                CompressCookie = true, EncryptCookie = true, CookiePath = "/shop", CookieDomain = "example.org",
                CookieIsHttpOnly = true, CookieIsSecure = true, CookieLifeTime = TimeSpan.FromHours(1)
            };
            name.Value = "ann smith";
            HttpCookie cookie = context.Response.Cookies["name"];
            // Compression and encryption leave the raw cookie text unlike the value.
            Assert.NotEqual("ann smith", cookie.Value);
            Assert.Equal("/shop", cookie.Path);
            Assert.Equal("example.org", cookie.Domain);
            Assert.True(cookie.HttpOnly && cookie.Secure);
            Assert.InRange(cookie.Expires, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));

            Web.Request("", context);
            // The next request turns the cookie text back into the value.
            Assert.Equal("ann smith", name.Value);
        }

        [Fact]
        public void QueryStringTargetRedirectsWithCompressionAndEncryption()
        {
            var context = Web.Request("page=1");
            var filter = new Local.String("filter", Sources.QueryString) { CompressQueryString = true, EncryptQueryString = true };
            filter.Value = "red & blue";
            Assert.StartsWith("/page.aspx?page=1&filter=", context.Response.RedirectLocation);
            // The encoded value keeps the plain text out of the URL, while page=1 is kept.
            Assert.DoesNotContain("red", context.Response.RedirectLocation);

            Web.Follow(context);
            Assert.Equal("red & blue", filter.Value);
            // A parameter already in the query reads back through a new variable with default
            // options.
            Assert.Equal("1", new Local.String("page", Sources.QueryString).Value);
        }

        [Fact]
        public void CachesServerCookieAndAnchorTargets()
        {
            var context = Web.Request();
            var rate = new Local.Double("rate", Sources.Cache, Sources.SharedCache, Sources.ServerCookie);
            rate.Value = 1.5;
            Assert.Equal(1.5, LocalBase.GetCache<double>("rate"));
            Assert.Equal(1.5, LocalBase.GetSharedCache<double>("rate"));
            // The server cookie ends up in Storage.InFileCache as the invariant text "1.5".
            Assert.Equal("1.5", Storage.InFileCache.Get("rate"));

            Web.Request();
            Assert.Equal(1.5, rate.Value);
            // In a new request the per-session cache is empty, so the shared cache is the first
            // holder. Once HttpRuntime.Cache loses the entry, the server cookie becomes the first
            // holder.
            Assert.Equal(Sources.SharedCache, rate.FirstAvalailableSource);
            HttpRuntime.Cache.Remove("rate");
            Assert.Equal(Sources.ServerCookie, rate.FirstAvalailableSource);
            Assert.Equal(1.5, rate.Value);

            var list = new Local.Var<int[]>("list", Sources.ServerCookie);
            list.Value = new[] { 1, 2 };
            Assert.Equal(new[] { 1, 2 }, list.Value);
            list.ClearSources();
            Assert.True(list.IsNull);

            context = Web.Request("a=1");
            // An anchor target writes key=value as the fragment and redirects, keeping the query.
            new Local.Integer("tab", Targets.Anchor, Sources.None).Value = 3;
            Assert.Equal("/page.aspx?a=1#tab=3", context.Response.RedirectLocation);
        }

        [Fact]
        public void BufferModeWritesOnSave()
        {
            var context = Web.Request();
            var draft = new Local.String("draft", Sources.Session);
            draft.EnableBufferMode();
            draft.Value = "text";
            Assert.Equal("text", draft.Value);
            // In buffer mode writes stay in the buffer and reads come from it, leaving the session
            // untouched until SaveBuffer.
            Assert.Null(context.Session["draft"]);
            draft.SaveBuffer(true);
            Assert.Equal("text", context.Session["draft"]);
            // After the save the buffered read gives null, until buffer mode is turned off and
            // reads go to the session again.
            Assert.Null(draft.Value);
            draft.DisableBufferMode();
            Assert.Equal("text", draft.Value);
        }

        [Fact]
        public void ChildrenAndText()
        {
            var context = Web.Request();
            var menu = new Local.String("menu", Sources.Session);
            menu["open"] = "yes";
            menu[2.5] = "half";
            menu[DayOfWeek.Monday, DayOfWeek.Friday] = "days";
            // A child key is joined to the parent with '_', Global.KeyDelimiter.
            Assert.Equal("yes", context.Session["menu_open"]);
            Assert.Equal("half", menu[2.5]);
            // Several index values are concatenated with no delimiter between them, so Monday and
            // Friday give menu_MondayFriday.
            Assert.Equal("days", context.Session["menu_MondayFriday"]);
            Assert.Null(menu["closed"]);

            var list = new Local.Var<int[]>("list", Sources.Session);
            list.GetFromString("[3,4]", true);
            Assert.Equal(new[] { 3, 4 }, list.Value);
            Assert.Equal("[3,4]", list.ToString());
            // URL encoding of "[3,4]" gives lowercase hex escapes.
            Assert.Equal("%5b3%2c4%5d", list.ToString(Encoder.Url, true));
            menu.Value = new string('a', 300);
            // Three hundred repeated characters are expected to give a level between 1 and 30.
            Assert.InRange(menu.GetCompressionLevel(), 1, 30);
        }

        [Fact]
        public void CopyMoveAndClear()
        {
            var context = Web.Request();
            var v = new Local.String("v", Sources.Session);
            v.Value = "x";
            v.CopySourceTo(Targets.Cache);
            Assert.Equal("x", LocalBase.GetCache("v"));
            // After the copy the targets are the cache alone while the sources stay the session,
            // as these four assertions expect.
            Assert.True(v.TargetIs(Targets.Cache));
            Assert.False(v.TargetIs(Targets.Session));
            Assert.True(v.SourceIs(Sources.Session));
            Assert.False(v.SourceIs(Sources.Cookie));

            var w = new Local.String("default", "w", Sources.Session);
            w.Value = "y";
            w.MoveAllSourcesTo(Targets.Cookie);
            // Moving leaves the session holding the default value rather than null, and the cookie
            // holding y.
            Assert.Equal("default", context.Session["w"]);
            Assert.Equal("y", context.Response.Cookies["w"].Value);

            w.ClearTargets();
            // The cookie is the target after the move, so clearing the targets expires it.
            Assert.True(context.Response.Cookies["w"].Expires < DateTime.Now);
            v.ClearSources();
            Assert.False(v.KeyExists);
            Assert.True(v.IsNull);

            var u = new Local.String("u", Sources.Session, Sources.Cache);
            LocalBase.SetCache("u", "cached");
            // Only sources were given, so the session is a target too, and the first holder, the
            // cache, is copied into it.
            u.CopySourceToAllTargets();
            Assert.Equal("cached", context.Session["u"]);
        }

        [Fact]
        public void NullableValueIsNullWhenMissingAndNullClearsTheTargets()
        {
            var context = Web.Request();
            var flag = new Local.Boolean("flag", Sources.Session, Sources.Cache);
            // NullableValue is null for a missing key, while Value falls back to false.
            Assert.Null(flag.NullableValue);
            Assert.False(flag.Value);
            flag.NullableValue = true;
            Assert.Equal(true, flag.NullableValue);
            Assert.Equal(true, LocalBase.GetCache<bool>("flag"));
            // Null clears the targets, so the key no longer exists.
            flag.NullableValue = null;
            Assert.Null(context.Session["flag"]);
            Assert.False(flag.KeyExists);
        }
    }

    public class UIPersistenceTests
    {
        [Fact]
        public void PostbackStoresTheControlsAndAFirstLoadPutsThemBack()
        {
            Web.Request();
            var name = new TextBox { ID = "name", Text = "ann" };
            var city = new TextBox { ID = "city", Text = "Oslo" };
            // Storing keys each control's property by prefix, delimiter and ID, for example
            // form_name.
            new Local.UIPersistence<string>("form", Sources.Session, "Text", name, city).PersistValues(true);
            Assert.Equal("ann", LocalBase.GetSession("form_name"));

            var again = new TextBox { ID = "name" };
            // False loads the stored property back into a control with the same ID.
            new Local.UIPersistence<string>("form", Sources.Session, "Text", again).PersistValues(false);
            Assert.Equal("ann", again.Text);

            var box = new CheckBox { ID = "agree", Checked = true };
            Local.UIPersistence<bool>.PersistValues("form", true, Sources.Session, "Checked", box);
            var cleared = new CheckBox { ID = "agree" };
            Local.UIPersistence<bool>.PersistValues("form", false, Sources.Session, "Checked", cleared);
            Assert.True(cleared.Checked);

            var plain = new TextBox { ID = "note", Text = "hi" };
            // Without a prefix the key starts with the delimiter, as in _note.
            new Local.UIPersistence<string>(plain).PersistValues(true);
            Assert.Equal("hi", LocalBase.GetSession("_note"));

            var items = new DropDownList { ID = "items" };
            LocalBase.SetSession("form_items", new[] { "a" });
            // Any property can be named, and DataSource takes the stored array as an object.
            new Local.UIPersistence<object>("form", Sources.Session, "DataSource", items).PersistValues(false);
            Assert.Equal(new[] { "a" }, items.DataSource);
        }
    }

    public class CompositeVarTests
    {
        [Fact]
        public void ValueIsReadFromSourcesAndControlsInOrderAndWrittenToTargets()
        {
            var context = Web.Request();
            var box = new TextBox { ID = "qty" };
            var list = new DropDownList();
            list.Items.Add("3");
            list.Items.Add("4");
            list.SelectedValue = "4";
            // Targets mix stores and a TextBox, and the sources are the session and then the list.
            // With the session empty, the list's selected 4 is read.
            var qty = new Local.CompositeVar<int>(1, "qty", new List<object> { Targets.Session, Targets.Cache, box }, Sources.Session, list);
            Assert.Equal(4, qty.Value);

            qty.Value = 7;
            Assert.Equal(7, context.Session["qty"]);
            Assert.Equal(7, LocalBase.GetCache<int>("qty"));
            // The TextBox target gets the value as text.
            Assert.Equal("7", box.Text);
            Assert.Equal(7, qty.Value);

            var agree = new Local.CompositeVar<bool>("agree", new List<object>(), new CheckBox { Checked = true });
            Assert.True(agree.Value);
            Assert.Equal("True", agree.ToString());
            var check = new CheckBox();
            var agreed = new Local.CompositeVar<bool>("agreed", check, Sources.Session);
            LocalBase.SetSession("agreed", true);
            // Assigning the read value to itself pushes the session's value into the CheckBox
            // target.
            agreed.Value = agreed.Value;
            Assert.True(check.Checked);
            LocalBase.SetSession("agreed", false);
            agreed.Value = agreed.Value;
            Assert.False(check.Checked);
            var none = new Local.CompositeVar<int>("none", Targets.Session, Sources.Session);
            Assert.Equal(0, none.Value);
            // With an empty target list and no session entry, the given default 5 is returned.
            Assert.Equal(5, new Local.CompositeVar<int>(5, "none", new List<object>(), Sources.Session).Value);

            var target = new TextBox { ID = "box" };
            LocalBase.SetSession("qtybox", 9);
            // StoreProperty reads the variable's key plus the control's ID with no delimiter, so
            // qty and box give qtybox, and sets the named property. Both flag values give 9 here.
            qty.StoreProperty(target, "Text", Sources.Session, false);
            Assert.Equal("9", target.Text);
            qty.StoreProperty(target, "Text", Sources.Session, true);
            Assert.Equal("9", target.Text);
        }
    }
}
