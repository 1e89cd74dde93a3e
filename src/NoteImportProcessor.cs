/*
 * Turns the 'Detail' sheet of an .xlsx workbook into import rows for two kinds of data: records
 * that carry measurements, and stations. Record rows pass from the file reader through name-to-id
 * mapping, unit recalculation and comparison with stored records. They end as one review row per
 * measurement, each with a suggested action. Station rows are read and mapped the same way but are
 * not compared with stored data. The class keeps no state between calls: every method works on the
 * objects passed in, and several change those objects in place.
 */
using ChasmCommon;
using DevExpress.XtraEditors;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex
{
/// <summary>
/// Every member is static. The private helpers for cells, headers and mapping are shared by the
/// record import and the station import.
/// </summary>
public static class NoteImportProcessor
{
    #region Unique Values

    /// <summary>
    /// Station names for the record import are trimmed, deduplicated ignoring case and sorted
    /// ignoring case. Distinct keeps the first spelling it meets, so ' Alpha', 'alpha' and 'Beta'
    /// give 'Alpha' and 'Beta'. Blank names are dropped, and null input gives an empty list instead
    /// of an exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueStationNames(IEnumerable<ImportedRecordRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.StationName)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Applies the same trim, dedupe and sort pipeline to user names.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueUserNames(IEnumerable<ImportedRecordRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.UserName)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Applies the same pipeline to the optional reason column. Rows without a reason add nothing,
    /// so the list can be empty even when rows exist.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueReasons(IEnumerable<ImportedRecordRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.ReasonForReading)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Builds the date window used to fetch stored records for comparison. Only rows with a record
    /// date set the dates. With no such rows, both ends are null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DuplicateCheckParameters BuildDuplicateCheckParameters(IEnumerable<ImportedRecordRow> rows)
    {
        // The input is listed once so the scans below do not re-enumerate a lazy sequence. Null
        // rows inside it are skipped by every filter.
        var importedRows = (rows ?? Enumerable.Empty<ImportedRecordRow>()).ToList();

        // This guard protects Min and Max, which throw on an empty sequence.
        bool hasValidRows = importedRows.Any(x => x != null && x.RecordDate.HasValue);

        // The start is the earliest record date, raised to the fixed floor when it is earlier. The
        // end is the latest record date plus one day, keeping its time of day. For example, rows
        // at 09:00 on day D and 14:30 on day D+3 give a window from 09:00 on D to 14:30 on D+4,
        // provided D is not before the floor.
        return new DuplicateCheckParameters
        {
            StartDate = hasValidRows && importedRows.Where(x => x != null && x.RecordDate.HasValue).Min(x => x.RecordDate.Value) < new DateTime(2020, 1, 1)
                ? new DateTime(2020, 1, 1)
                : (hasValidRows ? importedRows.Where(x => x != null && x.RecordDate.HasValue).Min(x => x.RecordDate.Value) : (DateTime?)null),

            EndDate = hasValidRows
                ? importedRows.Where(x => x != null && x.RecordDate.HasValue).Max(x => x.RecordDate.Value).AddDays(1)
                : (DateTime?)null
        };
    }


    /// <summary>
    /// Copies each imported row and resolves its station, user and reason names to ids. A missing
    /// date, user, station or comment, or a failed mapping, marks the copy ignored and appends to
    /// its reason, but the row is kept. With null input the result is an empty list.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<MappedImportedRecordRow> ApplyMappings(
    IEnumerable<ImportedRecordRow> importedRows,
    IDictionary<string, ImportMappingSelection<int>> stationMappings,
    IDictionary<string, ImportMappingSelection<Guid>> userMappings,
    IDictionary<string, ImportMappingSelection<int>> reasonMappings)
    {
        var mappedRows = new List<MappedImportedRecordRow>();

        // Each input row yields exactly one mapped row, in input order, so results can be matched
        // back to source rows by position or by ExcelRowNumber.
        foreach (var row in importedRows ?? Enumerable.Empty<ImportedRecordRow>())
        {
            // The presence checks run first, and the mapping calls below append their own reasons
            // afterwards. A blank user therefore yields 'User Name is required. User is
            // required.', and an unmapped station adds "Station 'X' has not been mapped." after
            // any earlier text.
            var validationMessages = new List<string>();

            if (!row.RecordDate.HasValue)
            {
                validationMessages.Add("Record Date is required.");
            }

            if (string.IsNullOrWhiteSpace(row.UserName))
            {
                validationMessages.Add("User Name is required.");
            }

            if (string.IsNullOrWhiteSpace(row.StationName))
            {
                validationMessages.Add("Station Name is required.");
            }

            if (string.IsNullOrWhiteSpace(row.Comments))
            {
                validationMessages.Add("Comments are required.");
            }

            // A missing date becomes default(DateTime). That value only appears on rows the date
            // check has already flagged as ignored.
            var mappedRow = new MappedImportedRecordRow
            {
                SourceRow = row,
                RecordDate = row.RecordDate ?? default(DateTime),
                IgnoreReason = string.Join(" ", validationMessages.ToArray()),
                IsIgnored = validationMessages.Count != 0
            };
            // The measurement objects are shared with the source row, not copied. A later change
            // to a unit or metric value through either list shows on both.
            mappedRow.Measurements.AddRange(row.Measurements);

            TryApplyMapping(
                row.StationName,
                stationMappings,
                mappedRow,
                "Station",
                id => mappedRow.StationId = id,
                required: true);

            TryApplyMapping(
                row.UserName,
                userMappings,
                mappedRow,
                "User",
                id => mappedRow.RecordedById = id,
                required: true);

            // A blank reason leaves ReasonId unset and does not flag the row. A non-blank reason
            // with no mapping still marks the row ignored.
            TryApplyMapping(
                row.ReasonForReading,
                reasonMappings,
                mappedRow,
                "Reason",
                id => mappedRow.ReasonId = id,
                required: false);

            mappedRows.Add(mappedRow);
        }

        return mappedRows;
    }

    /// <summary>
    /// Returns true when an id was assigned or an optional value was blank. Reasons are
    /// space-joined onto any earlier text so that every failure stays visible. Lookup uses the
    /// trimmed value, while the message shows the value as written.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool TryApplyMapping<TId>(
     string rawValue,
     IDictionary<string, ImportMappingSelection<TId>> mappings,
     MappedImportedRecordRow mappedRow,
     string dimensionLabel,
     Action<TId> assignId,
     bool required)
    {
        // A blank required value marks the row ignored. A blank optional value is accepted without
        // assigning any id.
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            if (required)
            {
                mappedRow.IsIgnored = true;
                mappedRow.IgnoreReason = string.IsNullOrWhiteSpace(mappedRow.IgnoreReason)
                    ? $"{dimensionLabel} is required."
                    : mappedRow.IgnoreReason + " " + $"{dimensionLabel} is required.";
            }

            return !required;
        }

        // A null dictionary, a missing key and a null entry all count as unmapped. Keys built by
        // BuildMappingDictionary are trimmed and case-insensitive, so ' pump a ' finds an entry
        // stored as 'Pump A'.
        if (mappings == null || !mappings.TryGetValue(rawValue.Trim(), out var selection) || selection == null)
        {
            mappedRow.IsIgnored = true;
            mappedRow.IgnoreReason = string.IsNullOrWhiteSpace(mappedRow.IgnoreReason)
                ? $"{dimensionLabel} '{rawValue}' has not been mapped."
                : mappedRow.IgnoreReason + " " + $"{dimensionLabel} '{rawValue}' has not been mapped.";

            return false;
        }

        assignId(selection.Id);

        return true;
    }

    #endregion

    #region Read Import File



    /// <summary>
    /// Row 0 of the 'Detail' sheet is the header. Each later row with at least one non-blank cell
    /// becomes an ImportedRecordRow and a matching preview row. Missing or blank rows are skipped,
    /// so the two lists stay equal in length and order, while Excel row numbers may have gaps. A
    /// blank file name, a non-.xlsx extension, a missing sheet, header or required column, or no
    /// recognised column throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ImportFileLoadResult ReadRecordImportFile(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("A file name must be supplied.", nameof(fileName));
        }

        string extension = Path.GetExtension(fileName);

        // Only the extension is checked. The contents are then parsed as the XML-based workbook
        // format.
        if (!string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("The supplied file must be an Excel .xlsx file.");
        }

        var result = new ImportFileLoadResult();

        // FileShare.Read lets other readers keep the file open. The open fails if another handle
        // already holds write access.
        using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            IWorkbook workbook = new XSSFWorkbook(stream);

            ISheet detailSheet = workbook.GetSheet("Detail");

            if (detailSheet == null)
            {
                throw new InvalidOperationException(
                    "The Excel file must contain a sheet called 'Detail'.");
            }

            IRow headerRow = detailSheet.GetRow(0);

            if (headerRow == null)
            {
                throw new InvalidOperationException(
                    "The 'Detail' sheet does not contain a header row.");
            }

            // The keys are normalised header names and the values are zero-based column indexes.
            // Every cell lookup below goes through this index.
            var headerIndex = BuildHeaderLookup(headerRow);

            // This runs before any row is read, so a sheet missing a required column fails as a
            // whole instead of producing ignored rows.
            EnsureAllRecordColumnsExist(headerIndex);

            var mappedColumns = BuildMappedColumns(headerRow);

            // Preview columns are named by each recognised column's header key, in the sheet's
            // left-to-right order.
            foreach (var mapping in mappedColumns)
            {
                result.PreviewTable.Columns.Add(mapping.HeaderKey, typeof(object));
            }

            // Only headers that match an entry in RecordTypeImportMap count here. Unrecognised
            // headers are still in headerIndex but never reach the preview.
            if (mappedColumns.Count == 0)
            {
                throw new InvalidOperationException(
                    "The 'Detail' sheet does not contain any recognised import columns.");
            }

            // LastRowNum is zero-based and inclusive, hence the <= bound. Row 0 is the header and
            // is not read here.
            for (int rowIndex = 1; rowIndex <= detailSheet.LastRowNum; rowIndex++)
            {
                IRow excelRow = detailSheet.GetRow(rowIndex);

                if (excelRow == null)
                {
                    continue;
                }

                if (IsEntirelyBlank(excelRow))
                {
                    continue;
                }

                // Converts the zero-based index to the one-based number Excel shows; for example,
                // index 1 is row 2. This number is used in messages and the review grid.
                int excelRowNumber = rowIndex + 1;

                var importedRow = BuildImportedRecordRow(
                    excelRow,
                    excelRowNumber,
                    headerIndex,
                    mappedColumns);

                var previewRow = result.PreviewTable.NewRow();

                foreach (var mapping in mappedColumns)
                {
                    int excelColumnIndex;

                    // The column is looked up by name instead of by loop position. The cell
                    // therefore comes from whichever column headerIndex holds for that key, which
                    // is the rightmost with that normalised header.
                    if (headerIndex.TryGetValue(NormaliseColumnName(mapping.HeaderKey), out excelColumnIndex))
                    {
                        // The preview shows text as GetCellAsString renders it, not the parsed
                        // values stored in the imported row.
                        previewRow[mapping.HeaderKey] = GetCellAsString(excelRow.GetCell(excelColumnIndex));
                    }
                }

                result.PreviewTable.Rows.Add(previewRow);

                result.ImportedRows.Add(importedRow);
            }
        }

        return result;
    }

    /// <summary>
    /// Walks the header cells left to right and keeps the map entry that each recognised header
    /// matches. Blank and unknown headers are skipped. LastCellNum is one past the last cell, so
    /// the &lt; bound covers every cell, and missing cells read as empty.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static List<RecordTypeImportColumn> BuildMappedColumns(IRow headerRow)
    {
        var mappedColumns = new List<RecordTypeImportColumn>();

        for (int cellIndex = 0; cellIndex < headerRow.LastCellNum; cellIndex++)
        {
            var headerCell = headerRow.GetCell(cellIndex);
            string headerName = GetCellAsString(headerCell);

            var mappedColumn = GetMappedImportColumn(headerName);

            if (mappedColumn == null)
            {
                continue;
            }

            mappedColumns.Add(mappedColumn);
        }

        return mappedColumns;
    }

    /// <summary>
    /// The date, user and station headers must exist; comments and reason headers are not checked.
    /// ApplyMappings ignores any row with blank comments, so a sheet without a comments column
    /// yields only ignored rows. The first missing column throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void EnsureAllRecordColumnsExist(Dictionary<string, int> headerIndex)
    {
        RequireColumn(headerIndex, "RECORD DATE");
        RequireColumn(headerIndex, "USER NAME");
        RequireColumn(headerIndex, "STATION NAME");
    }

    /// <summary>
    /// Blank or unreadable values are left empty here; ApplyMappings marks a row without a date,
    /// station or user as ignored.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ImportedRecordRow BuildImportedRecordRow(
        IRow row,
        int rowNumber,
        Dictionary<string, int> headerIndex,
        List<RecordTypeImportColumn> mappedColumns)
    {
        // Names are normalised before lookup, so 'Comments' and 'Reason' match headers such as
        // 'COMMENTS' or 'REASON'.
        var result = new ImportedRecordRow
        {
            ExcelRowNumber = rowNumber,

            RecordDate = GetOptionalMappedDateTime(row, headerIndex, "RECORD DATE"),
            UserName = GetOptionalMappedString(row, headerIndex, "USER NAME"),
            StationName = GetOptionalMappedString(row, headerIndex, "STATION NAME"),
            Comments = GetOptionalMappedString(row, headerIndex, "Comments"),

            ReasonForReading = GetOptionalMappedString(row, headerIndex, "Reason")
        };

        // A non-blank UNITS cell overrides the map entry's unit for the measurement taken from
        // this row.
        string unitName = GetOptionalMappedString(row, headerIndex, "UNITS");

        // Only record-type columns count as measurement columns. The first one with a numeric
        // value in this row wins, and later ones are not read.
        foreach (var mapping in mappedColumns)
        {
            // A RecordTypeId of 0 marks a map entry that is not read as a measurement column.
            if (mapping.RecordTypeId == 0)
            {
                continue;
            }

            // Numbers count, as do booleans (as 1 or 0), numeric formula results and text that
            // parses as a number. Text that does not parse is treated as absent, and the loop
            // moves on to the next column.
            double? value = GetOptionalMappedDouble(row, headerIndex, mapping.HeaderKey);

            if (value.HasValue)
            {
                // ExcelColumnNumber is one-based, like Excel's own columns. The metric value uses
                // the map entry's conversion, and AddCalculatedMeasurementsToMappedRows later
                // recomputes it from the current record type.
                result.Measurements.Add(new ImportedMeasurement
                {
                    ExcelColumnNumber = headerIndex[NormaliseColumnName(mapping.HeaderKey)] + 1,
                    HeaderKey = mapping.HeaderKey,
                    RecordTypeId = mapping.RecordTypeId,
                    Value = value.Value,
                    MetricValue = ConvertImportedValueToMetric(value.Value, mapping.UnitMultiplication, mapping.UnitAddition),
                    Unit = unitName ?? mapping.Unit,
                    UnitAddition = mapping.UnitAddition,
                    UnitMultiplication = mapping.UnitMultiplication
                });
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns true only when every field read from the sheet is blank and no measurement was
    /// found.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsRecordRowEmpty(ImportedRecordRow row)
    {
        return string.IsNullOrWhiteSpace(row.UserName)
            && string.IsNullOrWhiteSpace(row.StationName)
            && string.IsNullOrWhiteSpace(row.Comments)
            && string.IsNullOrWhiteSpace(row.ReasonForReading)
            && row.RecordDate == null
            && row.Measurements.Count == 0;
    }

    /// <summary>
    /// Groups stored records by the same key the analysis builds for imported rows. Every record
    /// under a key is kept in input order so that several matches can be told apart. A stored
    /// record without a date is keyed with default(DateTime).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Dictionary<string, List<RecordDataModel>> BuildExistingRecordLookup(IEnumerable<RecordDataModel> records)
    {
        var lookup = new Dictionary<string, List<RecordDataModel>>(StringComparer.OrdinalIgnoreCase);

        foreach (var record in records)
        {
            string key = BuildDuplicateKey(record.RecordDate ?? default(DateTime), record.StationId, record.RecordedById, record.ReasonId);

            List<RecordDataModel> matches;

            if (!lookup.TryGetValue(key, out matches))
            {
                matches = new List<RecordDataModel>();
                lookup[key] = matches;
            }

            matches.Add(record);
        }

        return lookup;
    }

    /// <summary>
    /// Adds an ignored row to the summary with its reason. Every measurement is marked
    /// ExactDuplicate, so the review resolves each one to Ignore. A row with no measurements still
    /// joins Results but produces no review rows.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddSkippedRow(
        MappedImportedRecordRow row,
        NoteImportAnalysisSummary summary,
        string recordType,
        HashSet<string> candidateNames)
    {
        var result = new ImportAnalysisResult { ImportedRow = row, Ignored = true, IgnoreReason = row.IgnoreReason };
        result.Measurements.AddRange(row.Measurements.Select(x => new MeasurementImportAnalysis
        {
            ImportedMeasurement = x,
            Status = ImportedMeasurementStatus.ExactDuplicate
        }));

        summary.Results.Add(result);
    }

    /// <summary>
    /// Compares a row's measurements with one stored record, or with none when matchingRecord is
    /// null. With no record, every measurement is ExactDuplicate. Otherwise, a record type missing
    /// from the stored record is NewMeasurementForExistingRecord, an equivalent value is
    /// ExactDuplicate, and a different value is ValueConflict. The stored ids and values are kept
    /// for the review in every case.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddAnalysedRow(
        MappedImportedRecordRow row,
        RecordDataModel matchingRecord,
        NoteImportAnalysisSummary summary,
        string recordType,
        HashSet<string> candidateNames)
    {
        var result = new ImportAnalysisResult { ImportedRow = row, ExistingRecordId = matchingRecord?.Id };

        foreach (var measurement in row.Measurements)
        {
            var existing = GetStoredMeasurement(matchingRecord, measurement);
            var analysis = new MeasurementImportAnalysis
            {
                ImportedMeasurement = measurement,
                ExistingRecordId = matchingRecord?.Id,
                ExistingSelectedRecordTypeId = existing?.Id,
                ExistingValue = existing?.Value,
                ExistingMetricValue = existing?.MetricValue
            };

            if (matchingRecord == null)
            {
                analysis.Status = ImportedMeasurementStatus.ExactDuplicate;
            }
            else if (existing == null)
            {
                analysis.Status = ImportedMeasurementStatus.NewMeasurementForExistingRecord;
            }
            else if (IsSameMeasurement(existing, measurement))
            {
                analysis.Status = ImportedMeasurementStatus.ExactDuplicate;
            }
            else
            {
                analysis.Status = ImportedMeasurementStatus.ValueConflict;
            }

            result.Measurements.Add(analysis);
        }

        summary.Results.Add(result);
    }

    /// <summary>
    /// The stored measurement of the same record type in the matching record, if there is one.
    /// </summary>
    private static SelectedRecordTypeDataModel GetStoredMeasurement(RecordDataModel record, ImportedMeasurement measurement)
    {
        // Deleted stored entries are passed over, so an imported value for a deleted type counts
        // as new. A null record or a null collection gives null.
        return record?.SelectedRecordTypes?.FirstOrDefault(x => x.RecordTypeId == measurement.RecordTypeId && !x.IsDeleted);
    }

    /// <summary>
    /// A stored value is required. When the stored metric value is null, the stored raw value
    /// stands in for it. For example, a stored 10 'ft' with metric 3.048 matches an imported 3.048
    /// 'm' whose metric is 3.048, because differing units switch the comparison to metric values.
    /// </summary>
    private static bool IsSameMeasurement(SelectedRecordTypeDataModel stored, ImportedMeasurement measurement)
    {
        return stored != null && stored.Value.HasValue && AreMeasurementValuesEquivalent(
            stored.Value.Value, measurement.Value, stored.Unit, measurement.Unit,
            stored.MetricValue ?? stored.Value.Value, measurement.MetricValue);
    }

    /// <summary>
    /// The key joins the date and time to the second, the station, the user and the reason, using
    /// -1 when there is no reason. Times within the same second share a key. For example, 08:15:30
    /// with station 12, user G and no reason gives '&lt;yyyyMMdd&gt;_081530|12|G|-1'.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string BuildDuplicateKey(DateTime dt, int stationId, Guid userId, int? reasonId)
    {
        return $"{dt:yyyyMMdd_HHmmss}|{stationId}|{userId}|{reasonId ?? -1}";
    }

    /// <summary>
    /// Appends the source Excel row number as a final segment; for example, row 7 gives
    /// '...|G|-1|7'.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string AppendRowNumber(string duplicateKey, int rowNumber)
    {
        return $"{duplicateKey}|{rowNumber}";
    }

    /// <summary>
    /// Uses an absolute tolerance of 1e-8, so 2.000000001 equals 2 but 2.0001 does not. A missing
    /// value on either side never matches.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool AreMeasurementsEqual(double? a, double? b)
    {
        if (!a.HasValue || !b.HasValue)
        {
            return false;
        }

        return Math.Abs(a.Value - b.Value) < .00000001;
    }

    /// <summary>
    /// Both the header and each column's header key are reduced to upper-case letters and digits
    /// before comparing. Spacing, punctuation and case therefore never matter. For example,
    /// "Station-Name" and "station name" both become "STATIONNAME". The first matching column in
    /// the map wins.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static RecordTypeImportColumn GetMappedImportColumn(string headerName)
    {
        // A blank header never matches any entry.
        if (string.IsNullOrWhiteSpace(headerName))
        {
            return null;
        }

        string headerNameNormalised = NormaliseColumnName(headerName);

        return RecordTypeImportMap.Columns.FirstOrDefault(mapping =>
                string.Equals(
                    NormaliseColumnName(mapping.HeaderKey),
                    headerNameNormalised,
                    StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns true for headers whose map entry has a non-zero RecordTypeId. This is the same test
    /// BuildImportedRecordRow uses to pick measurement columns.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsMappedMeasurementHeader(string headerName)
    {
        var mappedColumn = GetMappedImportColumn(headerName);

        if (mappedColumn == null)
        {
            return false;
        }

        return mappedColumn.RecordTypeId != 0;
    }

    #endregion

    #region Analysis

    /// <summary>
    /// Sorts each incoming row's measurements into new, value conflict or exact duplicate. The
    /// checks run in a fixed order: ignored rows come first, then rows without a user id. Every row
    /// ends up in Results, so the review can show all of them. Measurements of rows that are
    /// ignored, unmatched or ambiguous are given ExactDuplicate, which resolves to Ignore.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static NoteImportAnalysisSummary AnalyseImport(
        IEnumerable<MappedImportedRecordRow> importedRows,
        IEnumerable<RecordDataModel> existingRecords)
    {
        var summary = new NoteImportAnalysisSummary();

        // Both inputs are listed once, and a null input throws here.
        var importedRowList = importedRows.ToList();
        var existingRecordList = existingRecords.ToList();

        // Stored records are keyed without a row number, while the imported keys below also carry
        // one.
        var existingRecordLookup = BuildExistingRecordLookup(existingRecordList);

        var seenImportedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in importedRowList)
        {
            if (row.IsIgnored)
            {
                AddSkippedRow(row, summary, null, null);
                continue;
            }

            // StationId is always set on a row that is not ignored, so only the user id needs this
            // guard before a key can be built.
            if (row.RecordedById == Guid.Empty)
            {
                // The row is analysed with no record, so every measurement becomes ExactDuplicate
                // and resolves to Ignore.
                AddAnalysedRow(row, null, summary, null, null);
                continue;
            }

            string duplicateKey = BuildDuplicateKey(
                row.RecordDate,
                row.StationId,
                row.RecordedById,
                row.ReasonId);

            // With the row number appended, a key repeats only when two rows share the key fields
            // and the same Excel row number. Rows on different lines never count as repeats of
            // each other.
            duplicateKey = AppendRowNumber(duplicateKey, row.SourceRow.ExcelRowNumber);

            if (seenImportedKeys.Contains(duplicateKey))
            {
                // A repeated key is analysed with no record, so its measurements resolve to
                // Ignore.
                AddAnalysedRow(row, null, summary, null, null);
                continue;
            }

            seenImportedKeys.Add(duplicateKey);

            List<RecordDataModel> matchingRecords;

            // This lookup uses the key without the row number, matching how the stored records
            // were keyed.
            if (!existingRecordLookup.TryGetValue(
                BuildDuplicateKey(row.RecordDate, row.StationId, row.RecordedById, row.ReasonId),
                out matchingRecords))
            {
                matchingRecords = new List<RecordDataModel>();
            }

            // Prefers a stored record in which every imported measurement already has an
            // equivalent value. A row with no measurements never matches here, because All would
            // be true for an empty list.
            var sameMeasurementRecord = matchingRecords.FirstOrDefault(existing =>
                row.Measurements.Count > 0 && row.Measurements.All(m => IsSameMeasurement(GetStoredMeasurement(existing, m), m)));

            if (sameMeasurementRecord != null)
            {
                AddAnalysedRow(row, sameMeasurementRecord, summary, null, null);
            }
            else if (matchingRecords.Count == 1)
            {
                // A single candidate is compared directly, giving new, duplicate or conflict for
                // each measurement.
                AddAnalysedRow(row, matchingRecords[0], summary, null, null);
            }
            else if (matchingRecords.Count == 0)
            {
                // No stored record shares the key, so the row is flagged to create one. Every
                // measurement is NewRecordMeasurement, which resolves to Import.
                var result = new ImportAnalysisResult { ImportedRow = row, CreateNewRecord = true };
                result.Measurements.AddRange(row.Measurements.Select(x => new MeasurementImportAnalysis
                {
                    ImportedMeasurement = x,
                    Status = ImportedMeasurementStatus.NewRecordMeasurement
                }));

                summary.Results.Add(result);
            }
            else
            {
                // Two or more candidates exist and none is fully equal. The row is treated as
                // ambiguous and analysed with no record.
                AddAnalysedRow(row, null, summary, null, null);
            }
        }

        return summary;
    }

    /// <summary>
    /// One review row is made per analysed measurement, in the same order. Each carries the
    /// imported value and, when a stored measurement matched, the stored value beside it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static BindingList<ImportReviewRow> BuildImportReviewRows(NoteImportAnalysisSummary analysisSummary)
    {
        var rows = new BindingList<ImportReviewRow>();

        // A null Results list is read as empty. A result with no measurements adds no review row,
        // so a row can be in the summary yet absent from the grid.
        foreach (var result in analysisSummary.Results ?? Enumerable.Empty<ImportAnalysisResult>())
        {
            var row = result.ImportedRow;

            foreach (var measurement in result.Measurements)
            {
                // The starting action comes from the status: new and conflicting values get
                // Import, and duplicates get Ignore.
                rows.Add(new ImportReviewRow
                {
                    ExcelRowNumber = row.SourceRow.ExcelRowNumber,
                    RecordDate = row.RecordDate,
                    StationId = row.StationId,
                    RecordedById = row.RecordedById,
                    ReasonId = row.ReasonId,
                    ExistingRecordId = measurement.ExistingRecordId,
                    ExistingSelectedRecordTypeId = measurement.ExistingSelectedRecordTypeId,
                    RecordTypeId = measurement.ImportedMeasurement.RecordTypeId,
                    ImportedValue = measurement.ImportedMeasurement.Value,
                    ImportedMetricValue = measurement.ImportedMeasurement.MetricValue,
                    ExistingValue = measurement.ExistingValue,
                    ExistingMetricValue = measurement.ExistingMetricValue,
                    Unit = measurement.ImportedMeasurement.Unit,
                    Status = measurement.Status,
                    Action = ResolveMeasurementAction(measurement.Status)
                });
            }
        }
        return rows;
    }

    /// <summary>
    /// Takes each measurement's unit conversion from its record type as it stands now and
    /// recalculates its metric value. A blank unit takes the record type's unit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddCalculatedMeasurementsToMappedRows(
    IEnumerable<MappedImportedRecordRow> mappedRows,
    IEnumerable<StationDataModel> stations,
    IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
    {
        // When several record types share an id, the first one wins. GroupBy keeps ToDictionary
        // from throwing on duplicate keys.
        var recordTypeLookup = recordTypes
            .GroupBy(x => x.Id)
            .Select(x => x.First())
            .ToDictionary(x => x.Id);

        // These measurement objects are the same ones the source rows hold, so the source rows
        // change too.
        foreach (var measurement in mappedRows.SelectMany(x => x.Measurements))
        {
            // A measurement whose record type is unknown keeps the values set when the file was
            // read.
            if (!recordTypeLookup.TryGetValue(measurement.RecordTypeId, out var recordType))
            {
                continue;
            }

            measurement.Unit = string.IsNullOrWhiteSpace(measurement.Unit) ? recordType.Unit : measurement.Unit;
            measurement.UnitAddition = recordType.UnitAddition;
            measurement.UnitMultiplication = recordType.UnitMultiplication;
            // For example, a value of 20 with multiplication 1.8 and addition 32 gets a metric
            // value of 68.
            measurement.MetricValue = ConvertImportedValueToMetric(measurement.Value, recordType.UnitMultiplication, recordType.UnitAddition);
        }
    }

    /// <summary>
    /// Shows each review row in its record type's current unit, with the imported metric value
    /// recalculated from that unit's conversion.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ApplyCurrentUnitConversionsToReviewRows(
     IEnumerable<ImportReviewRow> rows,
     IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
    {
        // When several record types share an id, the first one wins. Rows whose record type is not
        // listed are left unchanged.
        var recordTypeLookup = recordTypes
            .GroupBy(x => x.Id)
            .Select(x => x.First())
            .ToDictionary(x => x.Id);

        foreach (var row in rows)
        {
            if (recordTypeLookup.TryGetValue(row.RecordTypeId, out var recordType))
            {
                // The unit is replaced even when the sheet named another one, and only the
                // imported metric value is recomputed. The existing values, Status and Action stay
                // as the analysis left them.
                row.Unit = recordType.Unit;
                row.ImportedMetricValue = ConvertImportedValueToMetric(row.ImportedValue, recordType.UnitMultiplication, recordType.UnitAddition);
            }
        }
    }

    /// <summary>
    /// Values in the same unit are compared as written; values in different units are compared
    /// by their metric values.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool AreMeasurementValuesEquivalent(
        double storedValue,
        double importedValue,
        string storedUnitName,
        string importedUnitName,
        double storedMetricValue,
        double importedMetricValue)
    {
        // Unit names are trimmed and compared ignoring case. 'KPA ' and 'kPa' count as the same
        // unit, as do two null units, and in those cases the raw values are compared.
        return string.Equals(storedUnitName?.Trim(), importedUnitName?.Trim(), StringComparison.OrdinalIgnoreCase)
            ? AreMeasurementsEqual(storedValue, importedValue)
            : AreMeasurementsEqual(storedMetricValue, importedMetricValue);
    }

    /// <summary>
    /// A unit converts to metric as value times its multiplication plus its addition.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double ConvertImportedValueToMetric(
    double measurement,
    double unitMultiplication,
    double unitAddition)
{
    // A multiplication of 1 and an addition of 0 leave the value unchanged.
    return measurement * unitMultiplication + unitAddition;
}


    /// <summary>
    /// Any status not listed, including ExactDuplicate, resolves to Ignore.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ImportReviewAction ResolveMeasurementAction(ImportedMeasurementStatus status)
    {
        switch (status)
        {
            case ImportedMeasurementStatus.NewRecordMeasurement:
            case ImportedMeasurementStatus.NewMeasurementForExistingRecord:
            case ImportedMeasurementStatus.ValueConflict:
                return ImportReviewAction.Import;

            case ImportedMeasurementStatus.ExactDuplicate:
            default:
                return ImportReviewAction.Ignore;
        }
    }

    /// <summary>
    /// Builds the lookup that ApplyMappings uses. Null selections and blank imported values are
    /// dropped, keys are trimmed, and the dictionary ignores case. When selections share a trimmed
    /// key ignoring case, the last one wins, so ToDictionary never sees a duplicate. For example,
    /// 'Pump A' followed by ' pump a' leaves one entry keyed 'pump a' that carries the second
    /// selection.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Dictionary<string, ImportMappingSelection<TId>> BuildMappingDictionary<TId>(
        IEnumerable<ImportMappingSelection<TId>> mappings)
    {
        return mappings
            .Where(x => x != null)
            .Where(x => !string.IsNullOrWhiteSpace(x.ImportedValue))
            .GroupBy(x => x.ImportedValue.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(x => x.Last())
            .ToDictionary(
                x => x.ImportedValue.Trim(),
                x => x,
                StringComparer.OrdinalIgnoreCase);
    }

    #endregion

    #region Timezone

    /// <summary>
    /// An Unspecified value is labelled UTC without moving its clock time, and a Local value is
    /// shifted by the machine's offset. So 10:00 Unspecified stays 10:00 UTC, while 10:00 Local on
    /// a machine at UTC+2 becomes 08:00 UTC.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DateTime ConvertToUtcForApi(DateTime dateTime)
    {
        switch (dateTime.Kind)
        {
            case DateTimeKind.Utc:
                return dateTime;

            case DateTimeKind.Local:
                return dateTime.ToUniversalTime();

            default:
                return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Keeps only letters and digits, upper-cased with invariant rules, so 'Record Date',
    /// 'RECORD_DATE' and 'record-date' all become 'RECORDDATE'. Headers that differ only in
    /// punctuation or spacing collide, such as 'R L' and 'RL'. Null or whitespace input gives an
    /// empty string.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string NormaliseColumnName(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var sb = new StringBuilder();

        foreach (char ch in value)
        {
            if (char.IsLetterOrDigit(ch))
            {
                sb.Append(char.ToUpperInvariant(ch));
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Uses the legacy binary reader for .xls and the XML reader for .xlsx, matching the extension
    /// ignoring case. The file is opened before the extension is checked, so a missing file throws
    /// from File.Open even when the extension is unsupported.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IWorkbook OpenWorkbook(string fileName)
    {
        string extension = Path.GetExtension(fileName);

        using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            if (string.Equals(extension, ".xls", StringComparison.OrdinalIgnoreCase))
            {
                return new HSSFWorkbook(stream);
            }

            if (string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                return new XSSFWorkbook(stream);
            }

            throw new InvalidOperationException("Unsupported Excel format.");
        }
    }

    /// <summary>
    /// Maps each non-blank normalised header to its zero-based column index. A later column with
    /// the same normalised header overwrites an earlier one, so the rightmost wins. A recognised
    /// header is also stored under its map entry's normalised key, which is how lookups by header
    /// key find the column.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Dictionary<string, int> BuildHeaderLookup(IRow headerRow)
    {
        var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        for (int cellIndex = 0; cellIndex < headerRow.LastCellNum; cellIndex++)
        {
            var cell = headerRow.GetCell(cellIndex);
            string headerName = GetCellAsString(cell);
            string normalisedHeaderName = NormaliseColumnName(headerName);

            if (!string.IsNullOrWhiteSpace(normalisedHeaderName))
            {
                result[normalisedHeaderName] = cellIndex;
            }

            var mappedColumn = GetMappedImportColumn(headerName);

            if (mappedColumn != null && !string.IsNullOrWhiteSpace(mappedColumn.HeaderKey))
            {
                result[NormaliseColumnName(mappedColumn.HeaderKey)] = cellIndex;
            }
        }

        return result;
    }

    /// <summary>
    /// Both sides are normalised, so 'RECORD DATE' is satisfied by a header such as 'Record-Date'.
    /// The message shows the name as it was passed in.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void RequireColumn(Dictionary<string, int> headerIndex, string columnName)
    {
        if (!headerIndex.ContainsKey(NormaliseColumnName(columnName)))
        {
            throw new InvalidOperationException(
                $"The 'Detail' sheet does not contain required column '{columnName}'.");
        }
    }

    /// <summary>
    /// Returns null when the column is absent, the cell is missing or blank, or the rendered text
    /// is empty. Otherwise it returns the trimmed text, with numbers and dates as GetCellAsString
    /// renders them; for example, a date-formatted cell comes back as 'yyyy-MM-dd HH:mm:ss'.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetOptionalMappedString(
        IRow row,
        Dictionary<string, int> headerIndex,
        string columnName)
    {
        int cellIndex;

        if (!headerIndex.TryGetValue(NormaliseColumnName(columnName), out cellIndex))
        {
            return null;
        }

        ICell cell = row.GetCell(cellIndex);

        if (IsCellBlank(cell))
        {
            return null;
        }

        string value = GetCellAsString(cell);

        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Returns null when the column is absent, the cell is blank, or the content is not numeric.
    /// Text is parsed with the current culture, so a value such as '1,5' reads differently by
    /// locale.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double? GetOptionalMappedDouble(
        IRow row,
        Dictionary<string, int> headerIndex,
        string columnName)
    {
        int cellIndex;

        if (!headerIndex.TryGetValue(NormaliseColumnName(columnName), out cellIndex))
        {
            return null;
        }

        ICell cell = row.GetCell(cellIndex);

        if (IsCellBlank(cell))
        {
            return null;
        }

        double value;

        if (!TryGetCellAsDouble(cell, out value))
        {
            return null;
        }

        return value;
    }

    /// <summary>
    /// Rounds with Math.Round's default to-even rule, so 2.5 gives 2 and 3.5 gives 4. A value that
    /// cannot be read as a number gives null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int? GetOptionalMappedInt(
        IRow row,
        Dictionary<string, int> headerIndex,
        string columnName)
    {
        double? value = GetOptionalMappedDouble(row, headerIndex, columnName);

        if (!value.HasValue)
        {
            return null;
        }

        return (int)Math.Round(value.Value);
    }

    /// <summary>
    /// A date is read in one of three ways. A date-formatted numeric cell goes through NPOI; any
    /// other numeric cell is read as an OLE Automation serial; text is parsed with
    /// DateTime.TryParse under the current culture. A formula cell counts as numeric when its
    /// cached result is numeric.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static DateTime? GetOptionalMappedDateTime(
        IRow row,
        Dictionary<string, int> headerIndex,
        string columnName)
    {
        int cellIndex;

        if (!headerIndex.TryGetValue(NormaliseColumnName(columnName), out cellIndex))
        {
            return null;
        }

        ICell cell = row.GetCell(cellIndex);

        if (IsCellBlank(cell))
        {
            return null;
        }

        bool isNumeric = cell.CellType == CellType.Numeric
            || (cell.CellType == CellType.Formula && cell.CachedFormulaResultType == CellType.Numeric);

        if (isNumeric)
        {
            if (DateUtil.IsCellDateFormatted(cell))
            {
                return cell.DateCellValue;
            }

            double oaDate = cell.NumericCellValue;

            // A serial outside these bounds gives null instead of reaching FromOADate, which
            // throws for values it cannot represent.
            if (oaDate > -657435.0 && oaDate < 2958466.0)
            {
                return DateTime.FromOADate(oaDate);
            }

            return null;
        }

        DateTime parsed;

        // Text that does not parse gives null, and ApplyMappings later ignores the row for its
        // missing date.
        if (DateTime.TryParse(GetCellAsString(cell), out parsed))
        {
            return parsed;
        }

        return null;
    }

    /// <summary>
    /// Numeric cells and numeric formula results give their value, and booleans give 1 or 0.
    /// Anything else is rendered as text and parsed with the current culture. A null cell gives
    /// false, with the value set to 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool TryGetCellAsDouble(ICell cell, out double value)
    {
        value = 0;

        if (cell == null)
        {
            return false;
        }

        switch (cell.CellType)
        {
            case CellType.Numeric:
                value = cell.NumericCellValue;
                return true;

            case CellType.Boolean:
                value = cell.BooleanCellValue ? 1 : 0;
                return true;

            case CellType.Formula:
                if (cell.CachedFormulaResultType == CellType.Numeric)
                {
                    value = cell.NumericCellValue;
                    return true;
                }

                break;
        }

        // Formulas with a text result reach this line, so text that looks numeric still counts.
        return double.TryParse(GetCellAsString(cell), out value);
    }

    /// <summary>
    /// Strings come back as stored, date-formatted numbers as 'yyyy-MM-dd HH:mm:ss', other numbers
    /// in the current culture, and booleans as 'True' or 'False'. Formula cells use their cached
    /// result and are never recalculated. Null, blank and error cells give an empty string. A date
    /// cell whose DateCellValue is null gives null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetCellAsString(ICell cell)
    {
        if (cell == null)
        {
            return string.Empty;
        }

        switch (cell.CellType)
        {
            case CellType.String:
                return cell.StringCellValue;

            case CellType.Numeric:
                if (DateUtil.IsCellDateFormatted(cell))
                {
                    return cell.DateCellValue?.ToString("yyyy-MM-dd HH:mm:ss");
                }

                return cell.NumericCellValue.ToString();

            case CellType.Boolean:
                return cell.BooleanCellValue.ToString();

            case CellType.Formula:
                switch (cell.CachedFormulaResultType)
                {
                    case CellType.String:
                        return cell.StringCellValue;

                    case CellType.Numeric:
                        if (DateUtil.IsCellDateFormatted(cell))
                        {
                            return cell.DateCellValue?.ToString("yyyy-MM-dd HH:mm:ss");
                        }

                        return cell.NumericCellValue.ToString();

                    case CellType.Boolean:
                        return cell.BooleanCellValue.ToString();

                    default:
                        return string.Empty;
                }

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Returns true when every cell renders as empty or whitespace. POI reports FirstCellNum as -1
    /// for a row without cells, so it is clamped to 0; LastCellNum is then -1 too, and the loop
    /// does not run.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsEntirelyBlank(IRow row)
    {
        if (row == null)
        {
            return true;
        }

        for (int cellIndex = row.FirstCellNum < 0 ? 0 : row.FirstCellNum; cellIndex < row.LastCellNum; cellIndex++)
        {
            var cell = row.GetCell(cellIndex);
            string value = GetCellAsString(cell);

            if (!string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Treats a missing cell, a Blank-type cell, and a cell whose rendered text is only whitespace
    /// as blank. A cell holding only spaces therefore reads as absent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsCellBlank(ICell cell)
    {
        if (cell == null)
        {
            return true;
        }

        if (cell.CellType == CellType.Blank)
        {
            return true;
        }

        return string.IsNullOrWhiteSpace(GetCellAsString(cell));
    }

    /// <summary>
    /// Defines the station preview columns in the exact order ReadStationImportFile supplies
    /// values. The coordinate columns are typed as text so that missing values can be shown as
    /// empty strings.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void BuildStationPreviewColumns(DataTable table)
    {
        table.Columns.Add("ExcelRow", typeof(int));
        table.Columns.Add("StationName", typeof(string));
        table.Columns.Add("MineName", typeof(string));
        table.Columns.Add("LevelName", typeof(string));
        table.Columns.Add("GroupName", typeof(string));
        table.Columns.Add("RecordedBy", typeof(string));
        table.Columns.Add("Easting", typeof(string));
        table.Columns.Add("Northing", typeof(string));
        table.Columns.Add("RL", typeof(string));
        table.Columns.Add("Description", typeof(string));
    }

    #endregion

    #region Unique Values

    /// <summary>
    /// This station-row overload applies the same trimming, case-insensitive deduplication and
    /// sorting as the record version.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueStationNames(IEnumerable<ImportedStationRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.StationName)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Applies the same pipeline to mine names.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueMineNames(IEnumerable<ImportedStationRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.MineName)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Applies the same pipeline to level names.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueLevelNames(IEnumerable<ImportedStationRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.LevelName)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Applies the same pipeline to group names.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueGroupNames(IEnumerable<ImportedStationRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.GroupName)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Applies the same pipeline to recorded-by names. Blank values are dropped, so this list may
    /// be empty because the field is optional.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueRecordedByNames(IEnumerable<ImportedStationRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.RecordedByName)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }


    /// <summary>
    /// This is the station counterpart of the record ApplyMappings. Station name, mine, level and
    /// group are required, while recorded-by is optional. Failures mark the row ignored but keep it
    /// in the list.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<MappedImportedStationRow> ApplyMappings(
    IEnumerable<ImportedStationRow> importedRows,
    IDictionary<string, ImportMappingSelection<int>> mineMappings,
    IDictionary<string, ImportMappingSelection<Guid>> levelMappings,
    IDictionary<string, ImportMappingSelection<Guid>> groupMappings,
    IDictionary<string, ImportMappingSelection<Guid>> recordedByMappings)
    {
        var mappedRows = new List<MappedImportedStationRow>();

        foreach (var row in importedRows ?? Enumerable.Empty<ImportedStationRow>())
        {
            // As in the record version, a blank required name gets two messages; for example,
            // 'Mine Name is required. Mine is required.'
            var validationMessages = new List<string>();

            if (string.IsNullOrWhiteSpace(row.StationName))
            {
                validationMessages.Add("Station Name is required.");
            }

            if (string.IsNullOrWhiteSpace(row.MineName))
            {
                validationMessages.Add("Mine Name is required.");
            }

            if (string.IsNullOrWhiteSpace(row.LevelName))
            {
                validationMessages.Add("Level Name is required.");
            }

            if (string.IsNullOrWhiteSpace(row.GroupName))
            {
                validationMessages.Add("Group Name is required.");
            }

            // The station name is only checked for presence here. It is not looked up in any
            // mapping.
            var mappedRow = new MappedImportedStationRow
            {
                SourceRow = row,
                IgnoreReason = string.Join(" ", validationMessages.ToArray()),
                IsIgnored = validationMessages.Count != 0
            };

            TryApplyStationMapping(
                row.MineName,
                mineMappings,
                mappedRow,
                "Mine",
                id => mappedRow.MineId = id,
                required: true);

            TryApplyStationMapping(
                row.LevelName,
                levelMappings,
                mappedRow,
                "Level",
                id => mappedRow.LevelId = id,
                required: true);

            TryApplyStationMapping(
                row.GroupName,
                groupMappings,
                mappedRow,
                "Group",
                id => mappedRow.GroupId = id,
                required: true);

            // Recorded-by is optional: a blank value leaves RecordedById unset, but a non-blank
            // name without a mapping still ignores the row.
            TryApplyStationMapping(
                row.RecordedByName,
                recordedByMappings,
                mappedRow,
                "Recorded By",
                id => mappedRow.RecordedById = id,
                required: false);

            mappedRows.Add(mappedRow);
        }

        return mappedRows;
    }

    /// <summary>
    /// Follows the same rules as TryApplyMapping for station rows. Blank required values and
    /// unmapped values mark the row ignored and append a message, and the lookup uses the trimmed
    /// value.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool TryApplyStationMapping<TId>(
        string rawValue,
        IDictionary<string, ImportMappingSelection<TId>> mappings,
        MappedImportedStationRow mappedRow,
        string dimensionLabel,
        Action<TId> assignId,
        bool required)
    {
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            if (required)
            {
                mappedRow.IsIgnored = true;
                mappedRow.IgnoreReason = string.IsNullOrWhiteSpace(mappedRow.IgnoreReason)
                    ? $"{dimensionLabel} is required."
                    : mappedRow.IgnoreReason + " " + $"{dimensionLabel} is required.";
            }

            return !required;
        }

        if (mappings == null || !mappings.TryGetValue(rawValue.Trim(), out var selection) || selection == null)
        {
            mappedRow.IsIgnored = true;
            mappedRow.IgnoreReason = string.IsNullOrWhiteSpace(mappedRow.IgnoreReason)
                ? $"{dimensionLabel} '{rawValue}' has not been mapped."
                : mappedRow.IgnoreReason + " " + $"{dimensionLabel} '{rawValue}' has not been mapped.";

            return false;
        }

        assignId(selection.Id);

        return true;
    }
    #endregion

    #region Read Import File



    /// <summary>
    /// Unlike the record import, every non-null row is kept here, including blank ones. ApplyMappings
    /// then marks them ignored with their missing-name reasons. The preview column order is fixed by
    /// BuildStationPreviewColumns, and the values added below must follow it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static StationImportFileLoadResult ReadStationImportFile(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("A file name must be supplied.", nameof(fileName));
        }

        string extension = Path.GetExtension(fileName);

        if (!string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("The supplied file must be an Excel .xlsx file.");
        }

        var result = new StationImportFileLoadResult();

        using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            IWorkbook workbook = new XSSFWorkbook(stream);

            // The columns are added before any row, so the positional Rows.Add below has columns
            // to fill.
            BuildStationPreviewColumns(result.PreviewTable);

            ISheet detailSheet = workbook.GetSheet("Detail");

            if (detailSheet == null)
            {
                throw new InvalidOperationException(
                    "The Excel file must contain a sheet called 'Detail'.");
            }

            IRow headerRow = detailSheet.GetRow(0);

            if (headerRow == null)
            {
                throw new InvalidOperationException(
                    "The 'Detail' sheet does not contain a header row.");
            }

            var headerIndex = BuildHeaderLookup(headerRow);

            // The listed columns must all exist, including recorded-by and the coordinates,
            // although their cells may be blank. The description and area columns are read only
            // when present.
            EnsureAllStationColumnsExist(headerIndex);

            for (int rowIndex = 1; rowIndex <= detailSheet.LastRowNum; rowIndex++)
            {
                IRow excelRow = detailSheet.GetRow(rowIndex);

                if (excelRow == null)
                {
                    continue;
                }

                // Converts the zero-based index to Excel's one-based row number.
                int excelRowNumber = rowIndex + 1;

                var importedRow = BuildImportedStationRow(
                    excelRow,
                    excelRowNumber,
                    headerIndex);

                // Nulls become empty strings, and coordinates are formatted in the current
                // culture.
                result.PreviewTable.Rows.Add(
                    excelRowNumber,
                    importedRow.StationName ?? string.Empty,
                    importedRow.MineName ?? string.Empty,
                    importedRow.LevelName ?? string.Empty,
                    importedRow.GroupName ?? string.Empty,
                    importedRow.RecordedByName ?? string.Empty,
                    importedRow.X.HasValue ? importedRow.X.Value.ToString() : string.Empty,
                    importedRow.Y.HasValue ? importedRow.Y.Value.ToString() : string.Empty,
                    importedRow.Z.HasValue ? importedRow.Z.Value.ToString() : string.Empty,
                    importedRow.Description ?? string.Empty);

                result.ImportedRows.Add(importedRow);
            }
        }

        return result;
    }

    /// <summary>
    /// Throws on the first missing header among these eight.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void EnsureAllStationColumnsExist(Dictionary<string, int> headerIndex)
    {
        RequireColumn(headerIndex, "STATION NAME");
        RequireColumn(headerIndex, "MINE NAME");
        RequireColumn(headerIndex, "LEVEL NAME");
        RequireColumn(headerIndex, "GROUP NAME");
        RequireColumn(headerIndex, "RECORDED BY NAME");
        RequireColumn(headerIndex, "EASTING");
        RequireColumn(headerIndex, "NORTHING");
        RequireColumn(headerIndex, "RL");
    }

    /// <summary>
    /// Blank or unreadable values become null; ApplyMappings checks the required names. Easting,
    /// northing and RL are the station's X, Y and Z.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ImportedStationRow BuildImportedStationRow(
        IRow row,
        int rowNumber,
        Dictionary<string, int> headerIndex)
    {
        // Area and area unit are read into the row but are not shown in the preview.
        return new ImportedStationRow
        {
            ExcelRowNumber = rowNumber,

            StationName = GetOptionalMappedString(row, headerIndex, "STATION NAME"),
            MineName = GetOptionalMappedString(row, headerIndex, "MINE NAME"),
            LevelName = GetOptionalMappedString(row, headerIndex, "LEVEL NAME"),
            GroupName = GetOptionalMappedString(row, headerIndex, "GROUP NAME"),

            RecordedByName = GetOptionalMappedString(row, headerIndex, "RECORDED BY NAME"),
            Description = GetOptionalMappedString(row, headerIndex, "DESCRIPTION"),

            X = GetOptionalMappedDouble(row, headerIndex, "EASTING"),
            Y = GetOptionalMappedDouble(row, headerIndex, "NORTHING"),
            Z = GetOptionalMappedDouble(row, headerIndex, "RL"),

            Area = GetOptionalMappedDouble(row, headerIndex, "AREA"),
            AreaUnit = GetOptionalMappedString(row, headerIndex, "AREA UNIT")
        };
    }

    /// <summary>
    /// Returns true when every name and coordinate read from the sheet is blank. Description and
    /// area are not considered.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsRowEmpty(ImportedStationRow row)
    {
        return string.IsNullOrWhiteSpace(row.StationName)
            && string.IsNullOrWhiteSpace(row.MineName)
            && string.IsNullOrWhiteSpace(row.LevelName)
            && string.IsNullOrWhiteSpace(row.GroupName)
            && string.IsNullOrWhiteSpace(row.RecordedByName)
            && row.X == null
            && row.Y == null
            && row.Z == null;
    }

    #endregion

    /// <summary>
    /// ImportedRows and PreviewTable rows are added together in ReadRecordImportFile, so row i of
    /// the table shows ImportedRows[i].
    /// </summary>
    public class ImportFileLoadResult
    {
        public List<ImportedRecordRow> ImportedRows { get; set; } = new List<ImportedRecordRow>();

        public DataTable PreviewTable { get; set; } = new DataTable();
    }

    /// <summary>
    /// ImportedRows and PreviewTable rows are paired the same way for stations. The table's columns
    /// come from BuildStationPreviewColumns.
    /// </summary>
    public class StationImportFileLoadResult
    {
        public List<ImportedStationRow> ImportedRows { get; set; } = new List<ImportedStationRow>();

        public DataTable PreviewTable { get; set; } = new DataTable();
    }
}
}
