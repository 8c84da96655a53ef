/*
 * Base for section formatters: it holds a paragraph, footer and header formatter and creates
 * whichever of them is still null. Each new formatter gets this object's context when it is
 * created, so the context must be set before InitFormatters runs. Formatters assigned from outside
 * are kept.
 */
namespace misaFen
{
    class FormattersBase: ContextBase
    {
        public ParagraphFormatter paragraphFormatter { get; set; }
        public FooterFormatter footerFormatter { get; set; }
        public HeaderFormatter headerFormatter { get; set; }

        public void InitFormatters()
        {
            if (paragraphFormatter == null) {
                paragraphFormatter = new ParagraphFormatter() { context = this.context };
            }
            if (footerFormatter == null) {
                footerFormatter = new FooterFormatter() { context = this.context };
            }
            if (headerFormatter == null) {
                headerFormatter = new HeaderFormatter() { context = this.context };
            }
        }
    }
}
