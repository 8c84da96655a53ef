/*
 * Tags a content entry as plain text, image, hyperlink, or one of two title levels.
 */
namespace misaFen
{
	internal enum ContentType
	{
		Text = 0,
		Image = 1,
		Hyperlink = 2,
		Title1 = 3,
		Title2 = 4
	}
}
