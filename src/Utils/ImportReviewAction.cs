/*
 * Decision recorded when reviewing an import item; Undecided is zero, so it is the default.
 */
namespace BralaNex.Utils
{
	public enum ImportReviewAction
	{
		Undecided,
		Import,
		Ignore
	}
}
