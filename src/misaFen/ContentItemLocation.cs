/*
 * Places content in the body, header or footer; body and Page both equal Text, which is zero.
 */
namespace misaFen
{
	internal enum ContentItemLocation
	{
		Text = 0,
		Header = 1,
		Footer = 2,
		HeaderFirstPage = 3,
		FooterFirstPage = 4,
		body = Text,
		Page = Text,
		HeaderOdd = HeaderFirstPage,
		FooterOdd = FooterFirstPage
	}
}
