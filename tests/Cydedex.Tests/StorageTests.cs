using System;
using System.Web;
using Xunit;

namespace Cydedex.Tests
{
    public class QueryStringTests
    {
        [Fact]
        public void SetRedirectsToAUrlThatGetReadsBack()
        {
            var context = Web.Request("a=1");
            Storage.QueryString.Set(false, "name", "bob smith", true, true);
            string url = context.Response.RedirectLocation;
            Assert.StartsWith("/page.aspx?a=1&name=", url);

            Web.Request(url.Substring(url.IndexOf('?') + 1), context);
            Assert.Equal("bob smith", Storage.QueryString.Get("name", true, true));
            Assert.Equal(1, Storage.QueryString.Get<int>("a"));
        }
    }
}
