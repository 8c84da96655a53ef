/*
 * Checks the rules the jobs depend on: configuration lookup by key, fallback of localized strings,
 * file URL resolution, filtering of child lists, table nesting and column totals in the content
 * document, placeholder expansion in rendered text, and turning a picture into a page. Most tests
 * build their request context or run a request through Site over the rules data file, so they
 * follow the handlers' own path. The content-document test instead calls the PDFContentDocument
 * Add methods directly, in order.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using PdfSharp.Pdf.IO;
using Xunit;

namespace misaFen.Tests
{
    /// <summary>The rules the jobs rest on, over tests/data/rules.json.</summary>
    public class RuleTests
    {
        /// <summary>
        /// These are list ids passed as the List query value: Projects is the parent list in the
        /// relation tests, and Tasks is the list whose configuration is read.
        /// </summary>
        private const string Projects = "00000000-0000-0000-0000-0000000000a1";
        private const string Tasks = "00000000-0000-0000-0000-0000000000a2";
        /// <summary>
        /// Every test here reads this site data, and its path is found once from the solution root.
        /// </summary>
        private static readonly string Rules = Site.Data("rules.json");

        [Fact]
        public void Configuration_keeps_published_layouts_and_names_each_once()
        {
            ContextHelper context = Site.Context("List=" + Tasks + "&lcid=1033", Rules);

            // The names must come back in this order, each once, and the key "Hidden" must give
            // null rather than a document config.
            Assert.Equal(new[] { "Both", "Filtered", "ByView" }, context.Configuration.GetConfigNameListByKey("Tasks"));
            Assert.Null(context.Configuration.GetDocumentConfigByKey("Hidden"));
        }

        [Fact]
        public void Localized_strings_fall_back_to_the_key()
        {
            // There are three cases: a key with an English text under lcid 1033 returns that text,
            // the same key under 1031 returns the key itself, and an unknown key under 1033 also
            // returns the key.
            Assert.Equal("Known in English", Site.Context("lcid=1033", Rules).GetLocalizedString("Known"));
            Assert.Equal("Known", Site.Context("lcid=1031", Rules).GetLocalizedString("Known"));
            Assert.Equal("Unknown", Site.Context("lcid=1033", Rules).GetLocalizedString("Unknown"));
        }

        [Fact]
        public void File_urls_resolve_against_the_web()
        {
            ContextHelper context = Site.Context("lcid=1033", Rules);

            // Four forms of path are checked: "~/" resolves under the web, an absolute http URL
            // passes through unchanged, and both a leading "/" and a bare relative path resolve
            // under the web's URL.
            Assert.Equal("https://intranet.example/sites/pm/img/a.png", context.GetFileUrl("~/img/a.png"));
            Assert.Equal("http://cdn.example/a.pdf", context.GetFileUrl("http://cdn.example/a.pdf"));
            Assert.Equal("https://intranet.example/sites/pm/a.pdf", context.GetFileUrl("/a.pdf"));
            Assert.Equal("https://intranet.example/sites/pm/img/a.png", context.GetFileUrl("img/a.png"));
        }

        /// <summary>
        /// Runs ListService over project item 1 in the given view and returns, in document order,
        /// the text of each Title cell that came from the Tasks list.
        /// </summary>
        private static string[] TaskTitles(string view)
        {
            ContextHelper context = Site.Context("List=" + Projects + "&ID=1&View=" + view + "&lcid=1033", Rules);
            // The document and the service share one context, so the view and item id in the query
            // drive both.
            PDFContentDocument doc = new PDFContentDocument { context = context };
            new ListService { context = context }.GetDocument(doc);
            return doc.items.Where(i => i.List == "Tasks" && i.Column == "Title").Select(i => i.Text).ToArray();
        }

        [Fact]
        public void Child_lists_filter_by_lookup_id_unless_allbyview_keeps_the_view_query()
        {
            // the view's own <Eq> (Done = False) gives way to the relation: the project's tasks
            Assert.Equal(new[] { "Open A", "Done A" }, TaskTitles("Filtered"));
            // allbyview keeps the view's query: open tasks of every project
            Assert.Equal(new[] { "Open A", "Open B" }, TaskTitles("ByView"));
        }

        [Fact]
        public void Content_document_totals_columns_and_nests_tables_by_level()
        {
            // Reads the Budget field from the rules site so that AddColumnItem receives a field
            // from that site.
            SPField budget = new SPWeb(Rules).Lists["Projects"].Fields.GetField("Budget");
            PDFContentDocument doc = new PDFContentDocument();

            // Builds two level-0 rows, each holding a Tasks table at level 1. The second Budget
            // value is null, so the total stays 2.5, and the column name is kept once even though
            // two items use it.
            doc.AddListTitle("Projects", 0);
            doc.AddRow(0);
            doc.AddColumnItem("Projects", "Budget", "2.5", Guid.NewGuid(), 0, budget, 2.5m, DateTime.MinValue);
            doc.AddListTitle("Tasks", 1);
            doc.AddRow(0);
            doc.AddColumnItem("Projects", "Budget", "", Guid.NewGuid(), 0, budget, null, DateTime.MinValue);
            doc.AddListTitle("Tasks", 1);

            ContentTable root = doc.tree[0];
            Assert.Equal(new[] { "Budget" }, root.columnobjects.names);
            Assert.Equal(new[] { 2.5m }, root.columnobjects.totals);
            Assert.Equal("Tasks", root.rows[0].tables.Single().tablename);
            Assert.Equal("Tasks", root.rows[1].tables.Single().tablename);
            // Adding a title at level 3 after level 1 skips a level, and AddListTitle rejects it.
            Assert.Throws<ArgumentOutOfRangeException>(() => doc.AddListTitle("Deeper", 3));
        }

        [Fact]
        public void Placeholders_expand_and_sibling_templates_share_the_rows()
        {
            // Renders the Placeholders view of project 1 through the handler, then flattens the
            // PDF's words into text.
            string text = Site.Text(Site.Run("List=" + Projects + "&ID=1&View=Placeholders&lcid=1033", site: Rules));

            // The budget total 150.50 is 100 + 50.5, and the first-row and rest-row templates both
            // draw on the same rows; no "{" may be left unexpanded.
            Assert.Contains("Projects Budget 150.50 first Alpha 100 rest Beta 50.5", text);
            Assert.DoesNotContain("{", text);
        }

        [Fact]
        public void Pictures_become_pages_of_the_given_width_and_their_ratio()
        {
            string logo = new Uri(System.IO.Path.Combine(Site.Root, "example", "logo.png")).AbsoluteUri;

            // Asks for a width of 90 and a height of 0; the page comes out 45 points high, so the
            // height follows the picture's ratio.
            var page = PdfReader.Open(Utils.GetImageStreamFromUrl(logo, 90, 0, logo), PdfDocumentOpenMode.Import).Pages[0];

            Assert.Equal(90, page.Width.Point, 3);
            Assert.Equal(45, page.Height.Point, 3);
            // A file that does not exist gives null instead of a stream.
            Assert.Null(Utils.GetImageStreamFromUrl(logo + ".missing", 90, 0, logo));
        }
    }
}
