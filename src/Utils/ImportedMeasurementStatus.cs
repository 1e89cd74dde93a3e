/*
 * Classifies an imported measurement against existing records and against other rows of the same
 * import file.
 */
namespace BralaNex.Utils
{
	public enum ImportedMeasurementStatus
	{
		NewRecordMeasurement,
		NewMeasurementForExistingRecord,
		ExactDuplicate,
		ValueConflict,
		DuplicateWithinImportFile
	}
}
