/*
 * Lets import code read and set a mapping's status, check for an existing id, and clear or ignore
 * the mapping.
 */
namespace BralaNex.Utils
{
	public interface IImportMappingSelection
	{
		ImportMappingStatus Status { get; set; }

		bool HasExistingId { get; }

		void ClearMapping();

		void IgnoreMapping();
	}
}
