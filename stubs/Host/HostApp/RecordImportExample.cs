// Stand-in for the host program: its `records <file.xlsx>` argument runs the record import calls on a
// temporary offline store holding a record type (Velocity, ft/min), a station (V1), a user (Ann Lee)
// and two stored records (1 and 2 May 2026, 08:00: 500 and 400 ft/min). When the file does not exist,
// the record template is written there first, to be filled and given again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BralaNex;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;

namespace Host
{
    public static class RecordImportExample
    {
        public static void Run(string[] args) => RunAsync(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "RecordImport.xlsx")).GetAwaiter().GetResult();

        private static async Task RunAsync(string fileName)
        {
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            try
            {
                var data = new NotesDataAccess(db);
                await data.ProcessChangesAsync(new[] { new RecordTypeWithUnitDataModel { Name = "Velocity", Unit = "ft/min", UnitMultiplication = 0.00508 } });
                var recordTypes = await data.GetAllRecordTypesWithUnits(true);
                var station = new StationDataModel { StationName = "V1", Area = 12, AreaUnit = "m2" };
                await data.ProcessChangesAsync(new[] { station });
                var user = new UserDataModel { Id = Guid.NewGuid(), Firstname = "Ann", Lastname = "Lee", Email = "ann@example.com" };
                await data.ProcessChangesAsync(new[] { user });
                RecordDataModel Stored(int day, double value) => new RecordDataModel
                {
                    StationId = station.Id, RecordedById = user.Id, RecordDate = new DateTime(2026, 5, day, 8, 0, 0),
                    SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel>
                    {
                        new SelectedRecordTypeDataModel { RecordTypeId = recordTypes[0].Id, Value = value, Unit = "ft/min", MetricValue = value * 0.00508 }
                    }
                };
                await data.ProcessChangesAsync(new[] { Stored(1, 500), Stored(2, 400) });

                if (!File.Exists(fileName))
                {
                    ImportTemplateBuilder.CreateTemplateFile(fileName, recordTypes);
                    Console.WriteLine($"Record template written to {fileName}: fill its 'Detail' sheet and run again with it.");
                    return;
                }

                RecordTypeImportMap.Load(recordTypes);
                var file = NoteImportProcessor.ReadRecordImportFile(fileName);
                var stations = await data.GetAllStations();
                var users = await data.GetAllUsers();
                var reasons = await data.GetAllReasons();
                var mapped = NoteImportProcessor.ApplyMappings(file.ImportedRows,
                    MapByName(NoteImportProcessor.GetUniqueStationNames(file.ImportedRows), stations, x => x.StationName, x => x.Id),
                    MapByName(NoteImportProcessor.GetUniqueUserNames(file.ImportedRows), users, x => x.Name, x => x.Id),
                    MapByName(NoteImportProcessor.GetUniqueReasons(file.ImportedRows), reasons, x => x.Name, x => x.Id));
                NoteImportProcessor.AddCalculatedMeasurementsToMappedRows(mapped, stations, recordTypes);
                var stored = await data.GetRecordDuplicateCheckData(NoteImportProcessor.BuildDuplicateCheckParameters(file.ImportedRows));
                var analysis = NoteImportProcessor.AnalyseImport(mapped, stored);
                var review = NoteImportProcessor.BuildImportReviewRows(analysis);
                NoteImportProcessor.ApplyCurrentUnitConversionsToReviewRows(review, recordTypes);

                Console.WriteLine($"Read {file.ImportedRows.Count} row(s) from {fileName}; {stored.Count} stored record(s) in the date window.");
                foreach (var result in analysis.Results.Where(x => x.Ignored))
                    Console.WriteLine($"Row {result.ImportedRow.SourceRow.ExcelRowNumber}: ignored, {result.IgnoreReason}");
                foreach (var row in review)
                    Console.WriteLine($"Row {row.ExcelRowNumber}: {row.RecordDate:yyyy-MM-dd HH:mm} {recordTypes.First(x => x.Id == row.RecordTypeId).Name} "
                        + $"{row.ImportedValue} {row.Unit} ({row.ImportedMetricValue:0.###} metric), stored {row.ExistingValue?.ToString() ?? "-"}: {row.Status} -> {row.Action}");
                Console.WriteLine($"New records {analysis.NewRecordCount}, new measurements {analysis.NewMeasurementCount}, exact duplicates {analysis.ExactDuplicateCount}, "
                    + $"conflicts {analysis.ConflictCount}, ignored rows {analysis.IgnoredRowCount}");
            }
            finally
            {
                File.Delete(db);
            }
        }

        /// <summary>Each imported name is mapped to the stored item of the same name, when there is one.</summary>
        private static Dictionary<string, ImportMappingSelection<TId>> MapByName<TItem, TId>(IEnumerable<string> names, IEnumerable<TItem> items,
            Func<TItem, string> name, Func<TItem, TId> id)
        {
            return NoteImportProcessor.BuildMappingDictionary(names.SelectMany(n => items.Where(i => string.Equals(name(i), n, StringComparison.OrdinalIgnoreCase)).Take(1)
                .Select(i => new ImportMappingSelection<TId> { ImportedValue = n, Id = id(i), Status = ImportMappingStatus.Mapped })));
        }
    }
}
