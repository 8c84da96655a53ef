/*
 * Names the ways a content item can be rendered; Url is an alias of Default, so both equal zero.
 */
namespace misaFen
{
	internal enum ContentItemAsType
	{
		Default = 0,
		Image = 1,
		ImageText = 2,
		Hyperlink = 3,
		PDF = 4,
		EAN13 = 5,
		Url = Default
	}
}
