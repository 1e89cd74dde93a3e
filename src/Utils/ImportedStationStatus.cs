/*
 * Classifies an imported station against existing data; NewStation is zero, so it is the default.
 */
namespace BralaNex.Utils
{
	public enum ImportedStationStatus
	{
		NewStation,
		ExactDuplicate,
		Conflict
	}
}
