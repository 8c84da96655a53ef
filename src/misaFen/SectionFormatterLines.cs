/*
 * Lays content items one after another into a single section. The section is created on the first
 * AddItem, with page setup, header and footer, and later items reuse it. Call AddItem before Write
 * or IsPortrait, because both read that section.
 */
namespace misaFen
{
    using MigraDoc.DocumentObjectModel;

    class SectionFormatterLines : FormattersBase, ISectionFormatter
    {
        public Document document { get; set; }
        Section section { get; set; }

        public void AddItem(PDFContentItem item)
        {
            InitFormatters();
            AddSection();
            paragraphFormatter.AddParagraphFormatted(item, section);
        }

        public void Write()
        {
            Utils.AddEval(section);
        }

        private void AddSection()
        {
            if (section == null) {
                section = document.AddSection();

                context.Configuration.ApplyPageSetup(section);
                headerFormatter.AddHeader(section);
                footerFormatter.AddFooter(section);
            }
        }

        public bool IsPortrait()
        {
            return section.PageSetup.Orientation == MigraDoc.DocumentObjectModel.Orientation.Portrait;
        }
    }
}
