using System.Collections.Generic;
using System;
using System.Linq;
using BralaNex.Model;

namespace BralaNex.Utils
{
    /// <summary>
    /// A raw record row as read from the Excel sheet before station/reason/user mapping.
    /// </summary>
    public sealed class ImportedRecordRow
    {
        /// <summary>
        /// Gets or sets the 1-based Excel row number.
        /// </summary>
        public int ExcelRowNumber { get; set; }

        /// <summary>
        /// Gets or sets the record date from the Excel row.
        /// </summary>
        public DateTime? RecordDate { get; set; }

        /// <summary>
        /// Gets or sets the imported station/location value.
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// Gets or sets the imported user/signature value.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the imported reason/shift value.
        /// </summary>
        public string ReasonForReading { get; set; }

        /// <summary>
        /// Gets or sets the imported activity value.
        /// </summary>
        public string Activity { get; set; }

        /// <summary>
        /// Gets or sets the imported site status value.
        /// </summary>
        public string SiteStatus { get; set; }

        /// <summary>
        /// Gets or sets the imported respiratory protection value.
        /// </summary>
        public string RespiratoryProtection { get; set; }

        /// <summary>
        /// Gets or sets the imported personnel present value.
        /// </summary>
        public int? PersonnelPresent { get; set; }

        /// <summary>
        /// Gets or sets the imported comments value.
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Gets measurement values parsed from Q/T/U column pairs.
        /// </summary>
        public List<ImportedMeasurement> Measurements { get; private set; } = new List<ImportedMeasurement>();
    }

    /// <summary>
    /// A measurement parsed from a Q/T/U style Excel column trio.
    /// </summary>
    public sealed class ImportedMeasurement
    {
        /// <summary>
        /// Gets or sets the excel column number.
        /// </summary>
        public int ExcelColumnNumber { get; set; }

        /// <summary>
        /// Gets or sets the header key.
        /// </summary>
        public string HeaderKey { get; set; }

        /// <summary>
        /// Gets or sets the record type ID.
        /// </summary>
        public int RecordTypeId { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Gets or sets the metric value.
        /// </summary>
        public double MetricValue { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the unit addition.
        /// </summary>
        public double UnitAddition { get; set; }

        /// <summary>
        /// Gets or sets the unit multiplication.
        /// </summary>
        public double UnitMultiplication { get; set; }
    }

    /// <summary>
    /// A row ready for filtering before staging.
    /// </summary>
    public sealed class ImportReviewRow
    {
        /// <summary>
        /// Gets or sets the excel row number.
        /// </summary>
        public int ExcelRowNumber { get; set; }

        /// <summary>
        /// Gets or sets the record date.
        /// </summary>
        public DateTime RecordDate { get; set; }

        /// <summary>
        /// Gets or sets the station ID.
        /// </summary>
        public int StationId { get; set; }

        /// <summary>
        /// Gets or sets the recorded by ID.
        /// </summary>
        public Guid RecordedById { get; set; }

        /// <summary>
        /// Gets or sets the reason ID.
        /// </summary>
        public int? ReasonId { get; set; }

        /// <summary>
        /// Gets or sets the existing record ID.
        /// </summary>
        public long? ExistingRecordId { get; set; }

        /// <summary>
        /// Gets or sets the existing selected record type ID.
        /// </summary>
        public long? ExistingSelectedRecordTypeId { get; set; }

        /// <summary>
        /// Gets or sets the record type ID.
        /// </summary>
        public int RecordTypeId { get; set; }

        /// <summary>
        /// Gets or sets the imported value.
        /// </summary>
        public double ImportedValue { get; set; }

        /// <summary>
        /// Gets or sets the imported metric value.
        /// </summary>
        public double ImportedMetricValue { get; set; }

        /// <summary>
        /// Gets or sets the existing value.
        /// </summary>
        public double? ExistingValue { get; set; }

        /// <summary>
        /// Gets or sets the existing metric value.
        /// </summary>
        public double? ExistingMetricValue { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public ImportedMeasurementStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        public ImportReviewAction Action { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether selected.
        /// </summary>
        public bool Selected { get; set; }
    }

    /// <summary>
    /// Mapping settings for a single station record-column pair.
    /// </summary>
    public sealed class RecordTypeImportColumn
    {
        /// <summary>
        /// Gets or sets the zero-based column index.
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Gets or sets the header key.
        /// </summary>
        public string HeaderKey { get; set; }

        /// <summary>
        /// Gets or sets the record type ID.
        /// </summary>
        public int RecordTypeId { get; set; }

        /// <summary>
        /// Gets or sets the unit addition.
        /// </summary>
        public double UnitAddition { get; set; }

        /// <summary>
        /// Gets or sets the unit multiplication.
        /// </summary>
        public double UnitMultiplication { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        public string Unit { get; set; }
    }

    /// <summary>
    /// User-selected mapping for a value that does not exactly match an existing record.
    /// </summary>
    public sealed class ImportMappingSelection<TId> : IImportMappingSelection
    {
        /// <summary>
        /// Gets or sets the imported value.
        /// </summary>
        public string ImportedValue { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public ImportMappingStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public TId Id { get; set; }

        /// <summary>
        /// Gets a value indicating whether the has existing ID condition is met.
        /// </summary>
        public bool HasExistingId => !EqualityComparer<TId>.Default.Equals(Id, default(TId));

        /// <summary>
        /// Gets a value indicating whether the is handled condition is met.
        /// </summary>
        public bool IsHandled => Status == ImportMappingStatus.Ignore || (Status == ImportMappingStatus.Mapped && HasExistingId);

        /// <summary>
        /// Performs the clear mapping operation.
        /// </summary>
        public void ClearMapping()
        {
            Status = ImportMappingStatus.Unmapped;
            Id = default(TId);
        }

        /// <summary>
        /// Performs the ignore mapping operation.
        /// </summary>
        public void IgnoreMapping()
        {
            Status = ImportMappingStatus.Ignore;
            Id = default(TId);
        }
    }

    /// <summary>
    /// The columns a record import sheet may hold: the record fields, then one measurement column
    /// per record type, headed by the record type's name. Load fills it from the stored record types.
    /// </summary>
    public static class RecordTypeImportMap
    {
        private static readonly string[] RecordFieldNames = { "RECORD DATE", "USER NAME", "STATION NAME", "REASON", "COMMENTS", "UNITS" };

        public static List<RecordTypeImportColumn> Columns { get; private set; } = RecordFieldNames.Select(x => new RecordTypeImportColumn { HeaderKey = x }).ToList();

        public static void Load(IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
        {
            Columns = RecordFieldNames.Select(x => new RecordTypeImportColumn { HeaderKey = x })
                .Concat(recordTypes.Select(x => new RecordTypeImportColumn
                {
                    HeaderKey = x.Name,
                    RecordTypeId = x.Id,
                    Unit = x.Unit,
                    UnitAddition = x.UnitAddition,
                    UnitMultiplication = x.UnitMultiplication
                }))
                .ToList();
        }
    }
}
