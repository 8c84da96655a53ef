// The start: does the SharePoint host's part for one request and no more. It opens the site file
// with the SharePoint stand-in, binds that web to the request and runs the handler that the path
// names, on a real HttpContext built from a SimpleWorkerRequest that keeps what is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint;
using misaFen.Layouts.misaFen;

namespace example
{
    /// <summary>
    /// Captures status, headers and body in memory while ASP.NET flushes a response, so Run can
    /// return them to the caller. HttpContext hands everything to the Send overrides below.
    /// </summary>
    public class Response : SimpleWorkerRequest
    {
        public int Status { get; private set; }
        public List<KeyValuePair<string, string>> Headers { get; private set; }
        public MemoryStream Body { get; private set; }

        /// <summary>
        /// The application sits at virtual path "/" and maps to the current directory. The Send
        /// overrides keep every byte, so nothing is written to TextWriter.Null through them.
        /// </summary>
        public Response(string page, string query) : base("/", Environment.CurrentDirectory, page, query, TextWriter.Null)
        {
            Headers = new List<KeyValuePair<string, string>>();
            Body = new MemoryStream();
        }

        public string Header(string name)
        {
            // The match ignores case and the first one wins. A missing header gives the default
            // pair, whose Value is null.
            return Headers.Find(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        /// <summary>
        /// Known headers are turned into their names, so every header ends up in the one Headers
        /// list in the order it was sent.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
        public override void SendUnknownResponseHeader(string name, string value) { Headers.Add(new KeyValuePair<string, string>(name, value)); }
        public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }

        /// <summary>
        /// Unmanaged bytes are copied into a managed array first, because MemoryStream only accepts
        /// arrays.
        /// </summary>
        public override void SendResponseFromMemory(IntPtr data, int length)
        {
            byte[] copy = new byte[length];
            Marshal.Copy(data, copy, 0, length);
            Body.Write(copy, 0, length);
        }

        /// <summary>Runs one request, "path?query", against the site file.</summary>
        public static Response Run(string siteFile, string url)
        {
            // A count of 2 splits only at the first '?'. For example, "x.ashx?a=1?b" gives path
            // "x.ashx" and query "a=1?b". With no '?' the query is empty.
            string[] parts = url.Split(new[] { '?' }, 2);
            // The leading slash is trimmed because the page is resolved relative to the
            // application path "/".
            Response response = new Response(parts[0].TrimStart('/'), parts.Length > 1 ? parts[1] : "");
            HttpContext context = new HttpContext(response);
            // The web is bound before the handler runs, so the handler sees this site file through
            // SPContext.
            SPContext.Bind(context, new SPWeb(siteFile));
            IHttpHandler handler;
            // Only the end of the path counts, ignoring case, so any folder prefix works. Any
            // other path throws before a handler runs.
            if (parts[0].EndsWith("PDFHandler.aspx", StringComparison.OrdinalIgnoreCase))
                handler = new PDFHandler();
            else if (parts[0].EndsWith("ContextmenuHandler.ashx", StringComparison.OrdinalIgnoreCase))
                handler = new ContextmenuHandler();
            else
                throw new ArgumentException("No handler for " + parts[0]);
            handler.ProcessRequest(context);
            // Flush pushes the buffered status, headers and body through the Send overrides.
            // Without it the returned Response could still be empty.
            context.Response.Flush();
            return response;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            // With fewer than two arguments, usage goes to stderr and the exit code is 2.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: example.exe <site file> \"<path>?<query>\" [<output file>]");
                return 2;
            }
            Response response = Response.Run(args[0], args[1]);
            // Status and headers go to stderr, so stdout carries only the body.
            Console.Error.WriteLine("HTTP " + response.Status);
            foreach (KeyValuePair<string, string> header in response.Headers)
                Console.Error.WriteLine(header.Key + ": " + header.Value);
            byte[] body = response.Body.ToArray();
            // The body is written as raw bytes, either to the named file or to the stdout stream,
            // so no text encoding touches it.
            if (args.Length > 2)
                File.WriteAllBytes(args[2], body);
            else
                using (Stream stdout = Console.OpenStandardOutput())
                    stdout.Write(body, 0, body.Length);
            return 0;
        }
    }
}
