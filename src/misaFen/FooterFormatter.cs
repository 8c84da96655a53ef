/*
 * Fills a section's primary footer with two paragraphs: the local time of creation on the left,
 * and a page counter on the right.
 */
namespace misaFen
{
    using System;
    using MigraDoc.DocumentObjectModel;

    class FooterFormatter: ContextBase
    {

        public void AddFooter(Section section)
        {
            Paragraph footer = section.Footers.Primary.AddParagraph();
            footer.AddText(DateTime.Now.ToString("d.M.yyyy HH.mm.ss"));
            footer.Format.Alignment = ParagraphAlignment.Left;
            footer = section.Footers.Primary.AddParagraph();
            // MigraDoc fills both fields in for each page when it renders, so the third page of
            // five reads 3 / 5.
            footer.AddPageField();
            footer.AddText(" / ");
            footer.AddNumPagesField();
            footer.Format.Alignment = ParagraphAlignment.Right;

        }

    }
}
