using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.SessionState;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cydedex.Tests
{
    /// <summary>
    /// Builds in-process page requests: a session, cookies a browser supports, the file cache in a
    /// temporary folder.
    /// </summary>
    public static class Web
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "cydedex-tests-" + Guid.NewGuid().ToString("N"));

        static Web()
        {
            Directory.CreateDirectory(Folder);
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".appPath", Folder);
            domain.SetData(".appVPath", "/");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Folder);
            // Mono reads the machine key's settings once, and fails to inside a hand-made request.
            MachineKey.Protect(new byte[1]);
        }

        /// <summary>
        /// A new visitor's request to /page.aspx with the given query.
        /// </summary>
        public static HttpContext Request(string query = "")
        {
            return Request(query, null);
        }

        /// <summary>
        /// The next request of the visitor of previous: its session, and the cookies it was sent.
        /// </summary>
        public static HttpContext Request(string query, HttpContext previous)
        {
            var context = new HttpContext(new WorkerRequest(query));
            context.Request.Browser = new HttpBrowserCapabilities { Capabilities = new Hashtable { { "cookies", "true" } } };
            IHttpSessionState session = previous == null
                ? new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false)
                : SessionStateUtility.GetHttpSessionStateFromContext(previous);
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            if (previous != null)
                foreach (string name in previous.Response.Cookies.AllKeys)
                    context.Request.Cookies.Add(new HttpCookie(name, previous.Response.Cookies[name].Value));
            HttpContext.Current = context;
            // Mono's web configuration reads no Web.config outside a server, and its appSettings
            // are read-only: the test opens them to point the file cache at its folder.
            NameValueCollection settings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings.Set("InFileCacheFolderPath", Path.Combine(Folder, "cache"));
            settings.Set("InFileCacheDeployedFolderPath", Path.Combine(Folder, "cache"));
            return context;
        }

        /// <summary>
        /// The visitor's request to the URL that context redirected to.
        /// </summary>
        public static HttpContext Follow(HttpContext context)
        {
            string url = context.Response.RedirectLocation;
            return Request(url.Substring(url.IndexOf('?') + 1), context);
        }

        /// <summary>
        /// The body that the request's response has sent so far.
        /// </summary>
        public static string Output(HttpContext context)
        {
            return ((WorkerRequest)((IServiceProvider)context).GetService(typeof(HttpWorkerRequest))).Writer.ToString();
        }

        private class WorkerRequest : SimpleWorkerRequest
        {
            public readonly StringWriter Writer;

            public WorkerRequest(string query)
                : this(query, new StringWriter())
            {
            }

            private WorkerRequest(string query, StringWriter writer)
                : base("/", Folder, "page.aspx", query, writer)
            {
                Writer = writer;
            }

            public override string MapPath(string path)
            {
                return Path.Combine(Folder, path.TrimStart('/'));
            }
        }
    }
}
