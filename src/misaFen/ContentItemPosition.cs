/*
 * Chooses relative or absolute placement; relative is another name for Normal, which is zero.
 */
namespace misaFen
{
	internal enum ContentItemPosition
	{
		Normal = 0,
		AbsolutePage = 1,
		AbsolutePosition = 2,
		relative = Normal
	}
}
