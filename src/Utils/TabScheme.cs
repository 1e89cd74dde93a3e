/*
 * Chooses no scheme or one of two orders, across first or down first; None is zero, so it is the
 * default.
 */
namespace BralaNex.Utils
{
	public enum TabScheme
	{
		None,
		AcrossFirst,
		DownFirst
	}
}
