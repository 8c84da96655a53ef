/*
 * Runs the PDF service end to end through its HTTP handlers. Each test sends a query string (list
 * id, item ID, view name, lcid and sometimes action) through Site.Run. It then checks either the
 * JSON menu answer or the returned PDF, read as text, as positioned words, or as images and links.
 * Several tests run against a site variant whose JSON has fragments replaced. These variants reach
 * edge cases such as a task with no project, an A5 page or a bad colour value.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace misaFen.Tests
{
    /// <summary>One test a job of DESIGN.md, each through the start's request path.</summary>
    public class JobTests
    {
        [Fact]
        public void Menu_lists_the_published_layouts_of_the_list_sorted_by_localized_text()
        {
            // With lcid 1031 the labels and layout texts come back in German. The order also shows
            // the sort key: by name "Project Report" would come first, but by text "Datenblatt
            // Projekte" precedes "Projektbericht", so Sheet comes first.
            JObject menu = JObject.Parse(Site.Body(Site.Run("List=" + Site.Tasks + "&lcid=1031", "ContextmenuHandler.ashx")));

            Assert.Equal("PDF erstellen", (string)menu["foldername"]);
            Assert.Equal("Öffnen", (string)menu["open"]);
            Assert.Equal("Speichern unter", (string)menu["saveas"]);
            Assert.Equal(new[] { "Project Sheet", "Project Report" }, menu["menulist"].Select(i => (string)i["Name"]));
            Assert.Equal(new[] { "Datenblatt Projekte", "Projektbericht" }, menu["menulist"].Select(i => (string)i["Text"]));

            // without lcid the labels fall back to their keys
            JObject plain = JObject.Parse(Site.Body(Site.Run("List=" + Site.Tasks, "ContextmenuHandler.ashx")));
            Assert.Equal("Create PDF", (string)plain["foldername"]);
        }

        [Fact]
        public void Menu_answers_an_error_for_a_malformed_list_id()
        {
            // A List value that is not a Guid must not break the handler: the answer is a JSON
            // object with exactly one property, error.
            JObject answer = JObject.Parse(Site.Body(Site.Run("List=not-a-guid&lcid=1033", "ContextmenuHandler.ashx")));

            Assert.Equal(new[] { "error" }, answer.Properties().Select(p => p.Name));
        }

        [Fact]
        public void Standard_layout_writes_titles_lines_child_table_and_footer()
        {
            var response = Site.Run("List=" + Site.Projects + "&ID=1&View=Project%20Report&lcid=1033");
            var pages = Site.Pages(response);
            string text = Site.Text(response);

            // "Review" belongs to the task under Beta (see the child item test), so its absence
            // shows the child table is filtered to project 1.
            Assert.Contains("Project Report Projects Title: Alpha Budget: 12500", text);
            Assert.Contains("Website: Alpha site", text);
            Assert.DoesNotContain("Review", text);
            // The first page is portrait; the child list goes on a second, landscape page, checked
            // by its width exceeding its height.
            Assert.Equal(2, pages.Count);
            Assert.True(pages[1].Width > pages[1].Height);
            // the landscape table: a heading row, then one row per task, cells side by side
            var words = pages[1].GetWords().ToList();
            // Words are compared by the rounded bottom of their boxes, so words on one table row
            // give the same value; the heading row pairs "Title" with "Project", and each task
            // sits on a row with its hours.
            double Row(string word) { return Math.Round(words.First(w => w.Text == word).BoundingBox.Bottom); }
            Assert.Equal(Row("Title"), Row("Project"));
            Assert.Equal(Row("Design"), Row("12.5"));
            Assert.Equal(Row("Build"), Row("30"));
            Assert.NotEqual(Row("Design"), Row("Build"));
            // The first page's footer holds a date and time in dotted form, followed by the page
            // count "1 / 2".
            Assert.Matches(@"\d{1,2}\.\d{1,2}\.\d{4} \d{2}\.\d{2}\.\d{2} 1 / 2", string.Join(" ", pages[0].GetWords().Select(w => w.Text)));

            // a landscape list whose view shows no fields still gets its section
            string nofields = Site.Variant("no-fields", "\"fields\": [ \"Title\", \"Hours\", \"Project\" ]", "\"fields\": []");
            Assert.Contains("Tasks", Site.Text(Site.Run("List=" + Site.Projects + "&ID=1&View=Project%20Report&lcid=1033", site: nofields)));
        }

        [Fact]
        public void Configured_layout_expands_templates_placeholders_and_localized_keys()
        {
            string text = Site.Text(Site.Run("List=" + Site.Projects + "&ID=1&View=Project%20Sheet&lcid=1031"));

            Assert.Contains("Datenblatt Projekte", text);
            Assert.Contains("Vertraulich", text);
            Assert.Contains("Budgetübersicht", text);
            Assert.Contains("Budget Code", text);
            // Amounts use German number format with two decimals: 12500 becomes 12.500,00, and the
            // sum 12500 + 8000.25 becomes 20.500,25.
            Assert.Contains("Alpha 12.500,00", text);
            Assert.Contains("Beta 8.000,25", text);
            Assert.Contains("Summe 20.500,25", text);
            Assert.Contains("1 / 2", text);

            // a page setup without height and width takes its page format; a data cell with two
            // items keeps both in its own column
            string variant = Site.Variant("a5-cells", "\"A4\", \"height\": 1, \"width\": 1, \"topmargin\": 30", "\"A5\", \"topmargin\": 30",
                "\"items\": [ { \"type\": \"Text\", \"items\": [ { \"type\": \"DataField\" } ] } ]",
                "\"items\": [ { \"type\": \"Text\", \"text\": \"Name\" }, { \"type\": \"Text\", \"items\": [ { \"type\": \"DataField\" } ] } ]");
            var pages = Site.Pages(Site.Run("List=" + Site.Projects + "&ID=1&View=Project%20Sheet&lcid=1031", site: variant));
            // A5 is 148 mm wide, about 420 points, which is what the page size must fall back to
            // when height and width are absent.
            Assert.Equal(420, pages[0].Width, 0);
            var words = pages[0].GetWords().ToList();
            // "Title" and "Alpha" must start at the same left edge within one point, so the data
            // field keeps its column after a text item is added before it.
            Assert.Equal(words.First(w => w.Text == "Title").BoundingBox.Left, words.First(w => w.Text == "Alpha").BoundingBox.Left, 1);
        }

        [Fact]
        public void Child_item_renders_from_its_root_item()
        {
            string text = Site.Text(Site.Run("List=" + Site.Tasks + "&ID=3&View=Project%20Report&lcid=1033"));

            Assert.Contains("Title: Beta", text);
            Assert.Contains("Review", text);
            Assert.DoesNotContain("Alpha", text);

            // a task without a project has no root item: the document holds only its title
            string orphan = Site.Variant("orphan", "\"Hours\": 4.0, \"Project\": \"2;#Beta\"", "\"Hours\": 4.0");
            string alone = Site.Text(Site.Run("List=" + Site.Tasks + "&ID=3&View=Project%20Report&lcid=1033", site: orphan));
            Assert.Contains("Project Report", alone);
            Assert.DoesNotContain("Title:", alone);
        }

        [Fact]
        public void Saveas_sends_an_attachment_and_open_sends_inline()
        {
            var saveas = Site.Run("List=" + Site.Projects + "&ID=1&View=Project%20Report&lcid=1031&action=saveas");
            var open = Site.Run("List=" + Site.Projects + "&ID=1&View=Project%20Report&lcid=1031&action=open");

            // The file name is the localized layout text, twelve digits and .pdf; open sends no
            // Content-Disposition header at all.
            Assert.Matches(@"^attachment;filename=Projektbericht \d{12}\.pdf$", saveas.Header("Content-Disposition"));
            Assert.Null(open.Header("Content-Disposition"));
            foreach (var response in new[] { saveas, open })
            {
                Assert.Equal(200, response.Status);
                Assert.StartsWith("application/pdf", response.Header("Content-Type"));
                // Content-Length must match the byte count of the body for both actions.
                Assert.Equal(response.Body.Length.ToString(), response.Header("Content-Length"));
                Assert.Contains("no-cache", response.Header("Cache-Control"));
            }
        }

        [Fact]
        public void Failing_configured_layout_answers_the_error_pdf()
        {
            // A colour that is not hex makes the configured layout fail. The answer is still a
            // PDF, and its text starts with the error heading and names the exception type.
            string site = Site.Variant("bad-colour", "\"FF1F3864\"", "\"not hex\"");

            string text = Site.Text(Site.Run("List=" + Site.Projects + "&ID=1&View=Project%20Sheet&lcid=1033", site: site));

            Assert.StartsWith("PDF Service Error:", text);
            Assert.Contains("FormatException", text);
        }

        [Fact]
        public void Every_page_carries_the_evaluation_notice()
        {
            foreach (string view in new[] { "Project%20Report", "Project%20Sheet" })
            {
                var pages = Site.Pages(Site.Run("List=" + Site.Projects + "&ID=1&View=" + view + "&lcid=1033"));
                // Spaces are stripped before the check, so the notice matches however the
                // extracted text splits it into words.
                Assert.All(pages, p => Assert.Contains("SharePointPDFServicebySampleVendor", p.Text.Replace(" ", "")));
            }
        }

        [Fact]
        public void Pictures_backgrounds_barcodes_and_embedded_pages_are_drawn()
        {
            var report = Site.Pages(Site.Run("List=" + Site.Projects + "&ID=1&View=Project%20Report&lcid=1033"));
            string sheet = Site.Text(Site.Run("List=" + Site.Projects + "&ID=1&View=Project%20Sheet&lcid=1033"));

            // The report must carry an image, a link to the Alpha website and the background
            // page's text on every page. The sheet must show the barcode's digits and the text of
            // an embedded page.
            Assert.NotEmpty(report[0].GetImages());
            Assert.Contains(report[0].GetHyperlinks(), link => link.Uri == "https://alpha.example/");
            Assert.All(report, p => Assert.Contains("misaFen background page", string.Join(" ", p.GetWords().Select(w => w.Text))));
            Assert.Contains("4 006381 333931", sheet);
            Assert.Contains("Embedded attachment page", sheet);
        }
    }
}
