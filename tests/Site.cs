/*
 * Gives the tests their paths and entry points. It finds the solution root, points at the example
 * site or a named data file, and writes edited copies of the example site. It runs a handler URL
 * under /_layouts/misaFen/ through Response.Run and reads the body back as text, PDF pages or
 * words. Context builds a ContextHelper by binding an SPWeb over a site file to a new HttpContext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using example;
using Microsoft.SharePoint;
using misaFen;
using UglyToad.PdfPig;

namespace misaFen.Tests
{
    /// <summary>Runs requests through the start's own request path and reads what comes back.</summary>
    internal static class Site
    {
        public const string Projects = "6f1c2b0e-1a2b-4c3d-8e9f-000000000001";
        public const string Tasks = "6f1c2b0e-1a2b-4c3d-8e9f-000000000002";

        /// <summary>
        /// Walks up from the base directory until it reaches a folder that holds misaFen.sln.
        /// </summary>
        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "misaFen.sln"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static string Example { get { return Path.Combine(Root, "example", "site.json"); } }
        public static string Data(string name) { return Path.Combine(Root, "tests", "data", name); }

        /// <summary>A copy of the example site with each text of pairs replaced by the next.</summary>
        public static string Variant(string name, params string[] pairs)
        {
            // Reads pairs two at a time as old then new text. Each old text must occur, or an
            // ArgumentException naming it is thrown. All occurrences are replaced in turn, so a
            // later pair sees the earlier replacements.
            string text = File.ReadAllText(Example);
            for (int i = 0; i < pairs.Length; i += 2)
            {
                if (!text.Contains(pairs[i])) throw new ArgumentException(pairs[i]);
                text = text.Replace(pairs[i], pairs[i + 1]);
            }
            // The copy goes into the temp folder under the given name, so two variants with the
            // same name overwrite each other.
            string site = Path.Combine(Path.GetTempPath(), "misaFen-" + name + ".json");
            File.WriteAllText(site, text);
            return site;
        }

        public static Response Run(string query, string handler = "PDFHandler.aspx", string site = null)
        {
            // A null site falls back to the example site, and the query follows "?" on the handler
            // path.
            return Response.Run(site ?? Example, "/_layouts/misaFen/" + handler + "?" + query);
        }

        public static string Body(Response response)
        {
            return System.Text.Encoding.UTF8.GetString(response.Body.ToArray());
        }

        public static List<UglyToad.PdfPig.Content.Page> Pages(Response response)
        {
            return PdfDocument.Open(response.Body.ToArray()).GetPages().ToList();
        }

        public static string Text(Response response)
        {
            // Words within a page are joined by single spaces and pages by newlines, so a phrase
            // on one page can be matched across its line breaks.
            return string.Join("\n", Pages(response).Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
        }

        /// <summary>The request context the handlers build, over a site file.</summary>
        public static ContextHelper Context(string query, string site = null)
        {
            // The Response is built for the PDF handler path, and the web is bound to the
            // HttpContext before the ContextHelper is made from it.
            HttpContext http = new HttpContext(new Response("_layouts/misaFen/PDFHandler.aspx", query));
            SPContext.Bind(http, new SPWeb(site ?? Example));
            return new ContextHelper(http);
        }
    }
}
