/*
 * Answers an HTTP request with the context menu as JSON, built by a ContextMenuBuilder around a
 * ContextHelper for the request, with caching turned off. If anything throws, it writes a JSON
 * object whose error field holds the serialized exception text.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;


namespace misaFen.Layouts.misaFen
{
    public class ContextmenuHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                ContextMenuBuilder builder = new ContextMenuBuilder(){ context = new ContextHelper(context) };

                context.Response.Clear();
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.Cache.SetNoStore();
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.Write(builder.GetMenuJSON());
            }
            catch (Exception ex)
            {
                var serializer = new JavaScriptSerializer();
                context.Response.Write("{\"error\":" + serializer.Serialize(ex.ToString()) + "}");
            }

        }

        public bool IsReusable
        {
            // The handler keeps no per-request fields, so one instance can serve many requests.
            get { return true; }
        }
    }
}
