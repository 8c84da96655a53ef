/*
 * Numbers every kind of content item from zero to nineteen; the names after Object reuse those
 * numbers instead of adding new ones.
 */
namespace misaFen
{
	internal enum ContentItemType
	{
		Section = 0,
		Paragraph = 1,
		Text = 2,
		Image = 3,
		ImageText = 4,
		Hyperlink = 5,
		PDF = 6,
		EAN13 = 7,
		Tab = 8,
		Table = 9,
		Row = 10,
		Column = 11,
		LineBreak = 12,
		LineBreakIf = 13,
		PageBreak = 14,
		DataTable = 15,
		DataRow = 16,
		DataColumnTitle = 17,
		DataItemValue = 18,
		Object = 19,
		/// <summary>
		/// An alias has the same number as its target, so a switch cannot list both as cases, and
		/// ToString may print either name.
		/// </summary>
		TextItem = Text,
		Document = Section,
		Page = PageBreak,
		Link = Hyperlink,
		EmbeddedPDF = PDF,
		MultilineParagraph = ImageText,
		Break = LineBreak,
		NewParagraph = LineBreakIf,
		DataCell = Column,
		DataField = DataItemValue
	}
}
