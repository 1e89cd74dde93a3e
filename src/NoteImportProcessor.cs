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

public static class NoteImportProcessor
{
    #region Unique Values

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

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueReasons(IEnumerable<ImportedRecordRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.Reason)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Builds the date window and name lists used to fetch stored records for comparison. Only
    /// valid rows set the dates. With no valid rows, both ends are null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DuplicateCheckParameters BuildDuplicateCheckParameters(IEnumerable<ImportedRecordRow> rows)
    {
        var importedRows = (rows ?? Enumerable.Empty<ImportedRecordRow>()).ToList();

        bool hasValidRows = importedRows.Any(x => x != null && x.IsValid);

        // The start is the earliest valid record time but never earlier than the 2020 floor.
        // Earlier rows are still imported, yet stored records before the floor are not fetched to
        // compare them against.
        return new DuplicateCheckParameters
        {
            StartTs = hasValidRows && importedRows.Where(x => x != null && x.IsValid).Min(x => x.RecordDT) < new DateTime(2020, 1, 1)
                ? new DateTime(2020, 1, 1)
                : (hasValidRows ? importedRows.Where(x => x != null && x.IsValid).Min(x => x.RecordDT) : (DateTime?)null),

            EndTs = hasValidRows
                ? importedRows.Where(x => x != null && x.IsValid).Max(x => x.RecordDT).AddDays(1)
                : (DateTime?)null,

            StationNames = GetUniqueStationNames(importedRows),
            UserNames = GetUniqueUserNames(importedRows),
            Reasons = GetUniqueReasons(importedRows)
        };
    }


    /// <summary>
    /// Copies each imported row and resolves its station, user and reason names to ids. A failed
    /// mapping marks the copy invalid and appends to its message, but the row is kept. With null
    /// input the result is an empty list.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<MappedImportedRecordRow> ApplyMappings(
    IEnumerable<ImportedRecordRow> importedRows,
    IDictionary<string, ImportMappingSelection<int>> stationMappings,
    IDictionary<string, ImportMappingSelection<Guid>> userMappings,
    IDictionary<string, ImportMappingSelection<int>> reasonMappings)
    {
        var mappedRows = new List<MappedImportedRecordRow>();

        foreach (var row in importedRows ?? Enumerable.Empty<ImportedRecordRow>())
        {
            var mappedRow = new MappedImportedRecordRow
            {
                RowNumber = row.RowNumber,
                RecordDT = row.RecordDT,
                RecordMeasurement = row.RecordMeasurement,
                RecordType = row.RecordType,
                UserName = row.UserName,
                StationName = row.StationName,
                UnitName = row.UnitName,
                Comments = row.Comments,
                Reason = row.Reason,
                IsValid = row.IsValid,
                ValidationMessage = row.ValidationMessage,
                IsLocationImported = row.IsLocationImported,
                LocationCalcType = row.LocationCalcType,
                CurrentML = row.CurrentML,
                Estimated_ML = row.Estimated_ML,
                TrailingArmLength = row.TrailingArmLength,
                EstimatedMaxCrestHt = row.EstimatedMaxCrestHt,
                RearGateHtAboveHeadgate = row.RearGateHtAboveHeadgate,
                FractionOfWaterReleased = row.FractionOfWaterReleased,
                FractionalFlowReduction = row.FractionalFlowReduction,
                Row_Water_Flow_l_s = row.Row_Water_Flow_l_s,
                X = row.X,
                Y = row.Y,
                Z = row.Z,
                IsValidVentilationMeasurement = row.IsValidVentilationMeasurement,
                IsValidDustMeasurement = row.IsValidDustMeasurement
            };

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
                id => mappedRow.UserId = id,
                required: true);

            TryApplyMapping(
                row.Reason,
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
    /// Returns true when an id was assigned or an optional value was blank. Messages are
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
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            if (required)
            {
                mappedRow.IsValid = false;
                mappedRow.ValidationMessage = string.IsNullOrWhiteSpace(mappedRow.ValidationMessage)
                    ? $"{dimensionLabel} is required."
                    : mappedRow.ValidationMessage + " " + $"{dimensionLabel} is required.";
            }

            return !required;
        }

        // The dictionary comes from BuildMappingDictionary, which trims and ignores case, so
        // trimming here keeps the keys aligned.
        if (mappings == null || !mappings.TryGetValue(rawValue.Trim(), out var selection) || selection == null)
        {
            mappedRow.IsValid = false;
            mappedRow.ValidationMessage = string.IsNullOrWhiteSpace(mappedRow.ValidationMessage)
                ? $"{dimensionLabel} '{rawValue}' has not been mapped."
                : mappedRow.ValidationMessage + " " + $"{dimensionLabel} '{rawValue}' has not been mapped.";

            return false;
        }

        assignId(selection.SelectedId);

        return true;
    }

    #endregion

    #region Read Import File



    /// <summary>
    /// Reads the 'Detail' sheet of an .xlsx file. Row 0 is the header, and each non-blank row after
    /// it gives one ImportedRecordRow plus one preview row, kept at the same index. Missing sheet,
    /// header or required columns throw InvalidOperationException.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ImportFileLoadResult ReadRecordImportFile(string fileName)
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

        var result = new ImportFileLoadResult();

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

            var headerIndex = BuildHeaderLookup(headerRow);

            // Required columns are checked before the preview columns are built, so a file that
            // lacks them fails before any rows are read.
            EnsureAllRecordColumnsExist(headerIndex);

            var mappedColumns = BuildMappedColumns(headerRow);

            foreach (var mapping in mappedColumns)
            {
                result.PreviewTable.Columns.Add(mapping.PreviewColumnName, typeof(object));
            }

            // This check comes after the columns are added to the preview table. It throws anyway,
            // so the partly built table is never returned.
            if (mappedColumns.Count == 0)
            {
                throw new InvalidOperationException(
                    "The 'Detail' sheet does not contain any recognised import columns.");
            }

            // LastRowNum is zero-based and inclusive, hence <=. Rows never written in the file
            // come back null and are skipped.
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

                // Excel shows rows from 1, so sheet index 1 is reported as row 2 in messages.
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

                    // Cells are read through the header lookup, so the preview follows the file's
                    // own column positions.
                    if (headerIndex.TryGetValue(mapping.NormalisedColumnName, out excelColumnIndex))
                    {
                        previewRow[mapping.PreviewColumnName] = GetCellAsString(excelRow.GetCell(excelColumnIndex));
                    }
                }

                result.PreviewTable.Rows.Add(previewRow);

                result.ImportedRows.Add(importedRow);
            }
        }

        return result;
    }

    /// <summary>
    /// Keeps only headers that match a known import column, in sheet order. Unknown headers are
    /// dropped without an error.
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

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void EnsureAllRecordColumnsExist(Dictionary<string, int> headerIndex)
    {
        RequireColumn(headerIndex, "RECORD DATEx");
        RequireColumn(headerIndex, "USER NAMEx");
        RequireColumn(headerIndex, "STATION NAMEx");
    }

    /// <summary>
    /// Validation collects every problem in the row rather than stopping at the first, then joins
    /// them with spaces. IsValid is true only when the list is empty.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ImportedRecordRow BuildImportedRecordRow(
        IRow row,
        int rowNumber,
        Dictionary<string, int> headerIndex,
        List<RecordTypeImportColumn> mappedColumns)
    {
        var validationMessages = new List<string>();

        DateTime? recordDT = GetOptionalMappedDateTime(row, headerIndex, "RECORD DATEx");

        if (!recordDT.HasValue)
        {
            validationMessages.Add("Record Date is required.");
        }

        string userName = GetOptionalMappedString(row, headerIndex, "USER NAMEx");

        if (string.IsNullOrWhiteSpace(userName))
        {
            validationMessages.Add("User Name is required.");
        }

        string stationName = GetOptionalMappedString(row, headerIndex, "STATION NAMEx");

        if (string.IsNullOrWhiteSpace(stationName))
        {
            validationMessages.Add("Station Name is required.");
        }

        string comments = GetOptionalMappedString(row, headerIndex, "Commentsx");

        if (string.IsNullOrWhiteSpace(comments))
        {
            validationMessages.Add("Comments are required.");
        }

        var result = new ImportedRecordRow
        {
            RowNumber = rowNumber,

            RecordDT = recordDT ?? default(DateTime),
            UserName = userName,
            StationName = stationName,
            Comments = comments,

            UnitName = GetOptionalMappedString(row, headerIndex, "UNITSx"),
            Reason = GetOptionalMappedString(row, headerIndex, "Reasonx"),
            RecordType = GetOptionalMappedString(row, headerIndex, "RECORD TYPEx")
        };

        // Only columns whose source and normalised names agree count as measurement columns. The
        // first one with a numeric value in this row wins, and later ones are not read.
        foreach (var mapping in mappedColumns)
        {
            if (!string.Equals(
                mapping.SourceNormalisedName,
                mapping.NormalisedColumnName,
                StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            double? value = GetOptionalMappedDouble(row, headerIndex, mapping.NormalisedColumnName);

            if (value.HasValue)
            {
                result.RecordMeasurement = value;
                break;
            }
        }

        result.ValidationMessage = string.Join(" ", validationMessages.ToArray());
        result.IsValid = validationMessages.Count == 0;

        return result;
    }

    /// <summary>
    /// A row counts as empty only when every text field is blank, the date is default and there is
    /// no measurement.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsRecordRowEmpty(ImportedRecordRow row)
    {
        return string.IsNullOrWhiteSpace(row.UserName)
            && string.IsNullOrWhiteSpace(row.StationName)
            && string.IsNullOrWhiteSpace(row.Comments)
            && string.IsNullOrWhiteSpace(row.UnitName)
            && string.IsNullOrWhiteSpace(row.Reason)
            && string.IsNullOrWhiteSpace(row.RecordType)
            && row.RecordDT == default(DateTime)
            && row.RecordMeasurement == null;
    }

    /// <summary>
    /// Groups the stored records by duplicate key without dropping any. Several records can share a
    /// key, and AnalyseImport treats that case as ambiguous.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Dictionary<string, List<RecordDataModel>> BuildExistingRecordLookup(IEnumerable<RecordDataModel> records)
    {
        var lookup = new Dictionary<string, List<RecordDataModel>>(StringComparer.OrdinalIgnoreCase);

        foreach (var record in records)
        {
            string key = BuildDuplicateKey(record.RecordDT, record.StationId, record.UserId, record.ReasonId);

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

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddSkippedRow(
        MappedImportedRecordRow row,
        ImportAnalysisResult result,
        string recordType,
        HashSet<string> candidateNames)
    {
        row.MeasurementStatus = ImportedMeasurementStatus.IdenticalMeasurement;
        row.ExistingMeasurement = null;

        result.IncomingRows.Add(row);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddAnalysedRow(
        MappedImportedRecordRow row,
        RecordDataModel matchingRecord,
        ImportAnalysisResult result,
        string recordType,
        HashSet<string> candidateNames)
    {
        if (matchingRecord == null)
        {
            row.MeasurementStatus = ImportedMeasurementStatus.IdenticalMeasurement;
            row.ExistingMeasurement = null;
        }
        else if (AreMeasurementsEqual(matchingRecord.Measurement, row.RecordMeasurement))
        {
            row.MeasurementStatus = ImportedMeasurementStatus.IdenticalMeasurement;
            row.ExistingMeasurement = matchingRecord.Measurement;
        }
        else
        {
            row.MeasurementStatus = ImportedMeasurementStatus.UpdatableMeasurement;
            row.ExistingMeasurement = matchingRecord.Measurement;
        }

        result.IncomingRows.Add(row);
    }

    /// <summary>
    /// Builds the key that matches incoming rows against stored records. Time is kept to whole
    /// seconds, so two readings in the same second collide. A missing reason becomes -1, giving
    /// keys such as "…|12|&lt;user guid&gt;|-1". Stored reason ids therefore must not be -1, or
    /// they would match rows that have no reason.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string BuildDuplicateKey(DateTime dt, int stationId, Guid userId, int? reasonId)
    {
        return $"{dt:yyyyMMdd_HHmmss}|{stationId}|{userId}|{reasonId ?? -1}";
    }

    /// <summary>
    /// Appends "|rowNumber". For example, a key ending "|-1" for Excel row 7 becomes "…|-1|7".
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string AppendRowNumber(string duplicateKey, int rowNumber)
    {
        return $"{duplicateKey}|{rowNumber}";
    }

    /// <summary>
    /// A null on either side counts as different. An imported row with no value against a stored
    /// record with no value therefore reads as unequal.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool AreMeasurementsEqual(double? a, double? b)
    {
        if (!a.HasValue || !b.HasValue)
        {
            return false;
        }

        // The absolute tolerance is 1e-8. For example, 12.300000001 and 12.3 are equal here, while
        // 12.30001 and 12.3 are not.
        return Math.Abs(a.Value - b.Value) < .00000001;
    }

    /// <summary>
    /// Both the header and every acceptable name are reduced to upper-case letters and digits
    /// before comparing. Spacing, punctuation and case therefore never matter. For example,
    /// "Station-Name" and "station name" both become "STATIONNAME". The first matching column in
    /// the map wins.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static RecordTypeImportColumn GetMappedImportColumn(string headerName)
    {
        if (string.IsNullOrWhiteSpace(headerName))
        {
            return null;
        }

        string headerNameNormalised = NormaliseColumnName(headerName);

        return BralaNex.Utils.RecordTypeImportMap.Columns.FirstOrDefault(mapping =>
            mapping.AcceptableNames.Any(name =>
                string.Equals(
                    NormaliseColumnName(name),
                    headerNameNormalised,
                    StringComparison.OrdinalIgnoreCase)));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsMappedMeasurementHeader(string headerName)
    {
        var mappedColumn = GetMappedImportColumn(headerName);

        if (mappedColumn == null)
        {
            return false;
        }

        return string.Equals(
            mappedColumn.SourceNormalisedName,
            mappedColumn.NormalisedColumnName,
            StringComparison.OrdinalIgnoreCase);
    }

    #endregion

    #region Analysis

    /// <summary>
    /// Sorts each incoming row into new, updatable or identical. The checks run in a fixed order:
    /// rows that are not ventilation measurements come first, then invalid rows, then rows without
    /// a user id. Every row ends up in IncomingRows, so the review can show all of them. Rows that
    /// are invalid, unmatched or ambiguous are given IdenticalMeasurement, which resolves to
    /// DoNotImport.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static NoteImportAnalysisSummary AnalyseImport(
        IEnumerable<MappedImportedRecordRow> importedRows,
        IEnumerable<RecordDataModel> existingRecords)
    {
        var summary = new NoteImportAnalysisSummary();

        var importedRowList = importedRows.ToList();
        var existingRecordList = existingRecords.ToList();

        var existingRecordLookup = BuildExistingRecordLookup(existingRecordList);

        var seenImportedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in importedRowList)
        {
            // This check comes before the IsValid check, so a non-ventilation row is reported as
            // skipped even when it also failed validation.
            if (!row.IsValidVentilationMeasurement)
            {
                AddSkippedRow(row, summary, row.RecordType, null);
                continue;
            }

            if (!row.IsValid)
            {
                AddAnalysedRow(row, null, summary, null, null);
                continue;
            }

            // StationId is not nullable, so only the user id needs this guard before a key can be
            // built.
            if (!row.UserId.HasValue)
            {
                AddAnalysedRow(row, null, summary, null, null);
                continue;
            }

            string duplicateKey = BuildDuplicateKey(
                row.RecordDT,
                row.StationId,
                row.UserId.Value,
                row.ReasonId);

            // Adding the row number makes every key from one file distinct. Two rows with the same
            // time, station, user and reason both go on to the stored-record lookup. The set only
            // catches the same row number arriving twice.
            duplicateKey = AppendRowNumber(duplicateKey, row.RowNumber);

            if (seenImportedKeys.Contains(duplicateKey))
            {
                AddAnalysedRow(row, null, summary, null, null);
                continue;
            }

            seenImportedKeys.Add(duplicateKey);

            List<RecordDataModel> matchingRecords;

            // The stored records are looked up with the key without the row number, because the
            // stored keys were built without one.
            if (!existingRecordLookup.TryGetValue(
                BuildDuplicateKey(row.RecordDT, row.StationId, row.UserId.Value, row.ReasonId),
                out matchingRecords))
            {
                matchingRecords = new List<RecordDataModel>();
            }

            // A stored record with the same value, to within 1e-8, means nothing needs to change.
            // This takes priority even when several stored records share the key.
            bool hasSameMeasurement = matchingRecords.Any(existing =>
                AreMeasurementsEqual(existing.Measurement, row.RecordMeasurement));

            if (hasSameMeasurement)
            {
                AddAnalysedRow(row, null, summary, null, null);
            }
            else if (matchingRecords.Count == 1)
            {
                AddAnalysedRow(row, matchingRecords[0], summary, null, null);
            }
            else if (matchingRecords.Count == 0)
            {
                row.MeasurementStatus = ImportedMeasurementStatus.NewMeasurement;
                row.ExistingMeasurement = null;

                summary.IncomingRows.Add(row);
            }
            else
            {
                AddAnalysedRow(row, null, summary, null, null);
            }
        }

        return summary;
    }

    /// <summary>
    /// One review row is made per analysed row, in the same order. New and updatable rows propose
    /// the imported value. All others keep the stored value, which is null when no single stored
    /// record matched.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static BindingList<ImportReviewRow> BuildImportReviewRows(NoteImportAnalysisSummary analysisSummary)
    {
        var rows = new BindingList<ImportReviewRow>();

        foreach (var row in analysisSummary.IncomingRows ?? Enumerable.Empty<MappedImportedRecordRow>())
        {
            var recordTypeMeta = RecordTypeImportMap.GetByAcceptableName(row.RecordType);

            rows.Add(new ImportReviewRow
            {
                RowNumber = row.RowNumber,
                RecordType = row.RecordType,
                RecordDT = row.RecordDT,
                StationId = row.StationId,
                StationName = row.StationName,
                UserId = row.UserId,
                UserName = row.UserName,
                Newly_Imported_Measurement = row.RecordMeasurement,
                ExistingDBMeasurement = row.ExistingMeasurement,
                Selected_Measurement_To_Store =
                    row.MeasurementStatus == ImportedMeasurementStatus.NewMeasurement
                    || row.MeasurementStatus == ImportedMeasurementStatus.UpdatableMeasurement
                        ? row.RecordMeasurement
                        : row.ExistingMeasurement,
                Estimated_ML = row.Estimated_ML,
                TrailingArmLength = row.TrailingArmLength,
                EstimatedMaxCrestHt = row.EstimatedMaxCrestHt,
                RearGateHtAboveHeadgate = row.RearGateHtAboveHeadgate,
                FractionOfWaterReleased = row.FractionOfWaterReleased,
                FractionalFlowReduction = row.FractionalFlowReduction,
                Row_Water_Flow_l_s = row.Row_Water_Flow_l_s,
                MeasurementStatus = row.MeasurementStatus,
                MeasurementAction = ResolveMeasurementAction(row.MeasurementStatus),
                Comments = row.Comments,
                Reason = row.Reason,
                IsValid = row.IsValid,
                IsMlCalculated = row.IsLocationImported,
                LocationCalcType=row.LocationCalcType,
                ValidationMessage = row.ValidationMessage,
                IsValidVentilationMeasurement = row.IsValidVentilationMeasurement,
                IsValidDustMeasurement = row.IsValidDustMeasurement,

                RecordTypeWithUnit = recordTypeMeta?.DisplayName ?? row.RecordType
            });
        }
        return rows;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddCalculatedMeasurementsToMappedRows(
    IEnumerable<MappedImportedRecordRow> mappedRows,
    IEnumerable<StationDataModel> stations,
    IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
    {
        var stationLookup = stations
            .GroupBy(x => x.StationId)
            .Select(x => x.First())
            .ToDictionary(x => x.StationId);

        var recordTypeLookup = recordTypes
            .GroupBy(x => x.RecordTypeId)
            .Select(x => x.First())
            .ToDictionary(x => x.RecordTypeId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ApplyCurrentUnitConversionsToReviewRows(
     IEnumerable<ImportReviewRow> rows,
     IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
    {
        var recordTypeLookup = recordTypes
            .GroupBy(x => x.RecordTypeId)
            .Select(x => x.First())
            .ToDictionary(x => x.RecordTypeId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool AreMeasurementValuesEquivalent(
        double storedValue,
        double importedValue,
        string storedUnitName,
        string importedUnitName,
        double storedConversionRatio,
        double importedConversionRatio)
    {
        return Math.Abs(storedValue - importedValue) <= double.Epsilon;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double ConvertImportedValueToMetric(
    double measurement,
    double importedConvertToMetricUnitMultiplier,
    double recordTypeConvertFromMetricUnitMultiplier,
    double importedConvertFromMetricUnitMultiplier)
{
    return measurement;
}


    /// <summary>
    /// Any status not listed, including IdenticalMeasurement, resolves to DoNotImport.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ImportReviewAction ResolveMeasurementAction(ImportedMeasurementStatus status)
    {
        switch (status)
        {
            case ImportedMeasurementStatus.NewMeasurement:
                return ImportReviewAction.InsertNew;

            case ImportedMeasurementStatus.UpdatableMeasurement:
                return ImportReviewAction.UpdateMeasurement;

            case ImportedMeasurementStatus.IdenticalMeasurement:
            default:
                return ImportReviewAction.DoNotImport;
        }
    }

    /// <summary>
    /// Keys are the trimmed source value, compared without case. When two selections differ only in
    /// case or spacing, the last one wins. Null entries and blank sources are dropped.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Dictionary<string, ImportMappingSelection<TId>> BuildMappingDictionary<TId>(
        IEnumerable<ImportMappingSelection<TId>> mappings)
    {
        return mappings
            .Where(x => x != null)
            .Where(x => !string.IsNullOrWhiteSpace(x.SourceValue))
            .GroupBy(x => x.SourceValue.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(x => x.Last())
            .ToDictionary(
                x => x.SourceValue.Trim(),
                x => x,
                StringComparer.OrdinalIgnoreCase);
    }

    #endregion

    #region Timezone

    /// <summary>
    /// Kind drives the result. A Utc value is returned unchanged and a Local value is converted. An
    /// Unspecified value, such as a date read from Excel, is labelled UTC without shifting its
    /// clock time.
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
    /// Drops every character that is not a letter or digit and upper-cases the rest with the
    /// invariant culture. Null or whitespace gives an empty string.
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
    /// The stream is disposed when the method returns. The workbook is fully read inside the using
    /// block, before that happens.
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
    /// Maps normalised header text to its zero-based column. When two headers normalise to the same
    /// text, the later column wins. A header that matches a known import column is also stored
    /// under that column's canonical name, so lookups by canonical name find the sheet's own
    /// wording.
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

            if (mappedColumn != null && !string.IsNullOrWhiteSpace(mappedColumn.NormalisedColumnName))
            {
                result[mappedColumn.NormalisedColumnName] = cellIndex;
            }
        }

        return result;
    }

    /// <summary>
    /// The name is normalised before lookup, so callers can pass it with spaces or any case. The
    /// message shows the name as passed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void RequireColumn(Dictionary<string, int> headerIndex, string normalisedColumnName)
    {
        if (!headerIndex.ContainsKey(NormaliseColumnName(normalisedColumnName)))
        {
            throw new InvalidOperationException(
                $"The 'Detail' sheet does not contain required column '{normalisedColumnName}'.");
        }
    }

    /// <summary>
    /// Returns the trimmed text, or null when the column is absent, the cell is missing, or the
    /// cell is blank or whitespace. Callers only need a single null-or-blank test.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetOptionalMappedString(
        IRow row,
        Dictionary<string, int> headerIndex,
        string normalisedColumnName)
    {
        int cellIndex;

        if (!headerIndex.TryGetValue(NormaliseColumnName(normalisedColumnName), out cellIndex))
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

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double? GetOptionalMappedDouble(
        IRow row,
        Dictionary<string, int> headerIndex,
        string normalisedColumnName)
    {
        int cellIndex;

        if (!headerIndex.TryGetValue(NormaliseColumnName(normalisedColumnName), out cellIndex))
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
    /// The value is rounded with the default banker's rounding, so 0.5 becomes 0 and 1.5 becomes 2.
    /// Boolean cells read as 1 or 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int? GetOptionalMappedInt(
        IRow row,
        Dictionary<string, int> headerIndex,
        string normalisedColumnName)
    {
        double? value = GetOptionalMappedDouble(row, headerIndex, normalisedColumnName);

        if (!value.HasValue)
        {
            return null;
        }

        return (int)Math.Round(value.Value);
    }

    /// <summary>
    /// Date-formatted numeric cells use NPOI's date value. Other numbers are treated as OLE
    /// Automation dates. Text is parsed with the current culture. Anything unreadable gives null
    /// rather than throwing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static DateTime? GetOptionalMappedDateTime(
        IRow row,
        Dictionary<string, int> headerIndex,
        string normalisedColumnName)
    {
        int cellIndex;

        if (!headerIndex.TryGetValue(NormaliseColumnName(normalisedColumnName), out cellIndex))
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

            // This keeps the value inside the range DateTime.FromOADate accepts, so an
            // out-of-range number gives null instead of an exception.
            if (oaDate > -657435.0 && oaDate < 2958466.0)
            {
                return DateTime.FromOADate(oaDate);
            }

            return null;
        }

        DateTime parsed;

        if (DateTime.TryParse(GetCellAsString(cell), out parsed))
        {
            return parsed;
        }

        return null;
    }

    /// <summary>
    /// Numeric, boolean and numeric-formula cells are read directly. Everything else falls back to
    /// parsing its text with the current culture. On failure the result is false and value is 0.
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

        return double.TryParse(GetCellAsString(cell), out value);
    }

    /// <summary>
    /// Never returns null. A missing cell, an error cell or an unknown type gives an empty string.
    /// Date-formatted numbers use a fixed text pattern, so the preview looks the same on every
    /// machine, while plain numbers use the current culture.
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
                    return cell.DateCellValue.ToString("yyyy-MM-dd HH:mm:ss");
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
                            return cell.DateCellValue.ToString("yyyy-MM-dd HH:mm:ss");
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

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsEntirelyBlank(IRow row)
    {
        if (row == null)
        {
            return true;
        }

        // FirstCellNum is -1 for a row with no cells, so it is clamped to 0.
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
    /// A cell holding only whitespace text counts as blank, the same as an empty cell.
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
    /// Column order here sets the positional order used by Rows.Add in ReadStationImportFile.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void BuildStationPreviewColumns(DataTable table)
    {
        table.Columns.Add("ExcelRow", typeof(int));
        table.Columns.Add("RowNumber", typeof(int));
        table.Columns.Add("StationName", typeof(string));
        table.Columns.Add("MineName", typeof(string));
        table.Columns.Add("LevelName", typeof(string));
        table.Columns.Add("GroupName", typeof(string));
        table.Columns.Add("RecordedBy", typeof(string));
        table.Columns.Add("SurveyDate", typeof(string));
        table.Columns.Add("Easting", typeof(string));
        table.Columns.Add("Northing", typeof(string));
        table.Columns.Add("RL", typeof(string));
        table.Columns.Add("Has_Admin_Access", typeof(string));
        table.Columns.Add("Has_Write_Access", typeof(string));
        table.Columns.Add("Has_Analyst_Access", typeof(string));
        table.Columns.Add("HasWarning", typeof(bool));
        table.Columns.Add("HasError", typeof(bool));
        table.Columns.Add("ValidationMessage", typeof(string));
    }

    #endregion

    #region Unique Values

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

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<string> GetUniqueRecordedByNames(IEnumerable<ImportedStationRow> rows)
    {
        if (rows == null)
        {
            return new List<string>();
        }

        return rows
            .Select(x => x.RecordedBy)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }


    /// <summary>
    /// This is the station counterpart of the record ApplyMappings. Mine, level and group are
    /// required, while recorded-by is optional. Failures mark the row invalid but keep it in the
    /// list.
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
            var mappedRow = new MappedImportedStationRow
            {
                RowNumber = row.RowNumber,
                StationName = row.StationName,
                MineName = row.MineName,
                LevelName = row.LevelName,
                GroupName = row.GroupName,
                RecordedBy = row.RecordedBy,
                SurveyDate = row.SurveyDate,
                Easting = row.Easting,
                Northing = row.Northing,
                RL = row.RL,
                HasAdmin = row.HasAdmin,
                HasWriting = row.HasWriting,
                HasAnalyst = row.HasAnalyst,
                IsValid = row.IsValid,
                ValidationMessage = row.ValidationMessage
            };

            TryApplyStationMapping(
                row.MineName,
                mineMappings,
                mappedRow,
                "Mine",
                id => mappedRow.SelectedMineId = id,
                required: true);

            TryApplyStationMapping(
                row.LevelName,
                levelMappings,
                mappedRow,
                "Level",
                id => mappedRow.SelectedLevelId = id,
                required: true);

            TryApplyStationMapping(
                row.GroupName,
                groupMappings,
                mappedRow,
                "Group",
                id => mappedRow.SelectedGroupId = id,
                required: true);

            TryApplyStationMapping(
                row.RecordedBy,
                recordedByMappings,
                mappedRow,
                "Recorded By",
                id => mappedRow.SelectedRecordedById = id,
                required: false);

            mappedRows.Add(mappedRow);
        }

        return mappedRows;
    }

    /// <summary>
    /// Follows the same rules as TryApplyMapping, applied to station rows: blank optional values
    /// pass, and blank required or unmapped values append a message.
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
                mappedRow.IsValid = false;
                mappedRow.ValidationMessage = string.IsNullOrWhiteSpace(mappedRow.ValidationMessage)
                    ? $"{dimensionLabel} is required."
                    : mappedRow.ValidationMessage + " " + $"{dimensionLabel} is required.";
            }

            return !required;
        }

        if (mappings == null || !mappings.TryGetValue(rawValue.Trim(), out var selection) || selection == null)
        {
            mappedRow.IsValid = false;
            mappedRow.ValidationMessage = string.IsNullOrWhiteSpace(mappedRow.ValidationMessage)
                ? $"{dimensionLabel} '{rawValue}' has not been mapped."
                : mappedRow.ValidationMessage + " " + $"{dimensionLabel} '{rawValue}' has not been mapped.";

            return false;
        }

        assignId(selection.SelectedId);

        return true;
    }
    #endregion

    #region Read Import File



    /// <summary>
    /// Unlike the record import, every non-null row is kept here, including blank ones. They appear
    /// as invalid rows with their missing-name messages. The preview column order is fixed by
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

            // Columns are created before any check that might throw, so the table layout does not
            // depend on the file.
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

            EnsureAllStationColumnsExist(headerIndex);

            for (int rowIndex = 1; rowIndex <= detailSheet.LastRowNum; rowIndex++)
            {
                IRow excelRow = detailSheet.GetRow(rowIndex);

                if (excelRow == null)
                {
                    continue;
                }

                int excelRowNumber = rowIndex + 1;

                var importedRow = BuildImportedStationRow(
                    excelRow,
                    excelRowNumber,
                    headerIndex);

                // The values are positional and must match the column order in
                // BuildStationPreviewColumns exactly. Adding or moving a column means changing
                // both places.
                result.PreviewTable.Rows.Add(
                    importedRow.HasError
                        ? excelRowNumber
                        : (object)excelRowNumber,
                    importedRow.RowNumber,
                    importedRow.StationName ?? string.Empty,
                    importedRow.MineName ?? string.Empty,
                    importedRow.LevelName ?? string.Empty,
                    importedRow.GroupName ?? string.Empty,
                    importedRow.RecordedBy ?? string.Empty,
                    importedRow.SurveyDate.HasValue ? importedRow.SurveyDate.Value.ToString("yyyy-MM-dd") : string.Empty,
                    importedRow.Easting.HasValue ? importedRow.Easting.Value.ToString() : string.Empty,
                    importedRow.Northing.HasValue ? importedRow.Northing.Value.ToString() : string.Empty,
                    importedRow.RL.HasValue ? importedRow.RL.Value.ToString() : string.Empty,
                    importedRow.HasAdmin ? "Yes" : "No",
                    importedRow.HasWriting ? "Yes" : "No",
                    importedRow.HasAnalyst ? "Yes" : "No",
                    importedRow.HasWarning,
                    importedRow.HasError,
                    importedRow.ValidationMessage ?? string.Empty);

                result.ImportedRows.Add(importedRow);
            }
        }

        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void EnsureAllStationColumnsExist(Dictionary<string, int> headerIndex)
    {
        RequireColumn(headerIndex, "STATION NAMEx");
        RequireColumn(headerIndex, "MINE NAMEx");
        RequireColumn(headerIndex, "LEVEL NAMEx");
        RequireColumn(headerIndex, "GROUP NAMEx");
        RequireColumn(headerIndex, "RECORDED BY NAMEx");
        RequireColumn(headerIndex, "SURVEY DATEx");
        RequireColumn(headerIndex, "EASTINGx");
        RequireColumn(headerIndex, "NORTHINGx");
        RequireColumn(headerIndex, "RLx");
        RequireColumn(headerIndex, "HAS ADMIN ACCESSx");
        RequireColumn(headerIndex, "HAS WRITING ACCESSx");
        RequireColumn(headerIndex, "HAS ANALYST ACCESSx");
    }

    /// <summary>
    /// Station, mine, level and group names are required. Other fields are optional: unreadable
    /// dates or numbers become null, and access flags become false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ImportedStationRow BuildImportedStationRow(
        IRow row,
        int rowNumber,
        Dictionary<string, int> headerIndex)
    {
        var validationMessages = new List<string>();

        string stationName = GetOptionalMappedString(row, headerIndex, "STATION NAMEx");

        if (string.IsNullOrWhiteSpace(stationName))
        {
            validationMessages.Add("Station Name is required.");
        }

        string mineName = GetOptionalMappedString(row, headerIndex, "MINE NAMEx");

        if (string.IsNullOrWhiteSpace(mineName))
        {
            validationMessages.Add("Mine Name is required.");
        }

        string levelName = GetOptionalMappedString(row, headerIndex, "LEVEL NAMEx");

        if (string.IsNullOrWhiteSpace(levelName))
        {
            validationMessages.Add("Level Name is required.");
        }

        string groupName = GetOptionalMappedString(row, headerIndex, "GROUP NAMEx");

        if (string.IsNullOrWhiteSpace(groupName))
        {
            validationMessages.Add("Group Name is required.");
        }

        var result = new ImportedStationRow
        {
            RowNumber = rowNumber,

            StationName = stationName,
            MineName = mineName,
            LevelName = levelName,
            GroupName = groupName,

            RecordedBy = GetOptionalMappedString(row, headerIndex, "RECORDED BY NAMEx"),
            SurveyDate = GetOptionalMappedDateTime(row, headerIndex, "SURVEY DATEx"),

            Easting = GetOptionalMappedDouble(row, headerIndex, "EASTINGx"),
            Northing = GetOptionalMappedDouble(row, headerIndex, "NORTHINGx"),
            RL = GetOptionalMappedDouble(row, headerIndex, "RLx"),

            HasAdmin = (GetOptionalMappedInt(row, headerIndex, "HAS ADMIN ACCESSx") ?? 0) != 0,
            HasWriting = (GetOptionalMappedInt(row, headerIndex, "HAS WRITING ACCESSx") ?? 0) != 0,
            HasAnalyst = (GetOptionalMappedInt(row, headerIndex, "HAS ANALYST ACCESSx") ?? 0) != 0
        };

        result.ValidationMessage = string.Join(" ", validationMessages.ToArray());
        result.IsValid = validationMessages.Count == 0;

        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsRowEmpty(ImportedStationRow row)
    {
        return string.IsNullOrWhiteSpace(row.StationName)
            && string.IsNullOrWhiteSpace(row.MineName)
            && string.IsNullOrWhiteSpace(row.LevelName)
            && string.IsNullOrWhiteSpace(row.GroupName)
            && string.IsNullOrWhiteSpace(row.RecordedBy)
            && row.SurveyDate == null
            && row.Easting == null
            && row.Northing == null
            && row.RL == null
            && !row.HasAdmin
            && !row.HasWriting
            && !row.HasAnalyst;
    }

    #endregion

    /// <summary>
    /// ImportedRows and PreviewTable rows are added together, one of each per sheet row.
    /// </summary>
    public class ImportFileLoadResult
    {
        public List<ImportedRecordRow> ImportedRows { get; set; } = new List<ImportedRecordRow>();

        public DataTable PreviewTable { get; set; } = new DataTable();
    }

    public class StationImportFileLoadResult
    {
        public List<ImportedStationRow> ImportedRows { get; set; } = new List<ImportedStationRow>();

        public DataTable PreviewTable { get; set; } = new DataTable();
    }
}
