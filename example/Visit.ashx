<%@ WebHandler Language="C#" Class="Visit" %>

using System;
using System.Web;
using System.Web.SessionState;
using Cydedex;

/// <summary>
/// Counts a visitor's requests in the session, keeps the name given in the query string in a
/// cookie and the time of the first visit in the file cache, and writes the three back.
/// </summary>
public class Visit : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        var visits = new Local.Integer("visits", Sources.Session);
        visits.Value = visits.Value + 1;

        string name = context.Request.QueryString["name"];
        if (name != null)
            Storage.Cookie.Set("name", name);

        var firstVisit = new InFileCacheStore<string>("first-visit", Scopes.User);
        if (firstVisit.Value == null)
            firstVisit.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        context.Response.ContentType = "text/plain";
        context.Response.Write("visits: " + visits.Value + "\n");
        context.Response.Write("name: " + Storage.Cookie.Get("name") + "\n");
        context.Response.Write("first visit: " + firstVisit.Value + "\n");
    }
}
