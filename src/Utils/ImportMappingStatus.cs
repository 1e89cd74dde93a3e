/*
 * Status of an import mapping; Unmapped is zero, so it is the default.
 */
namespace BralaNex.Utils
{
	public enum ImportMappingStatus
	{
		Unmapped,
		Mapped,
		Ignore
	}
}
