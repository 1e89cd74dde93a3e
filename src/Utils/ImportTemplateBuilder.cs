using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.Streaming;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BralaNex.Model;

namespace BralaNex.Utils
{
    public static class ImportTemplateBuilder
    {
        public static void CreateTemplateFile(string fileName, IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
        {
            var workbook = new XSSFWorkbook();
            var sortedRecordTypes = recordTypes.OrderBy(x => x.MenuOrder).ThenBy(x => x.OrderNum).ToList();
            AddNoteImportTabs(workbook, sortedRecordTypes);
            AddRecordsImportTab(workbook, sortedRecordTypes);
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fs);
            }
        }

        public static void CreateStationTemplateFile(string fileName)
        {
            var workbook = new XSSFWorkbook();
            AddStationImportTab(workbook);
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fs);
            }
        }

        private static void AddNoteImportTabs(XSSFWorkbook workbook, IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
        {
            foreach (var recordType in recordTypes)
            {
                var sheet = workbook.CreateSheet(GetNotesSheetName(recordType));
                var headerRow = sheet.CreateRow(0);
                var descRow = sheet.CreateRow(1);
                var column = 0;

                var headerStyle = workbook.CreateCellStyle();
                headerStyle.FillForegroundColor = IndexedColors.Yellow.Index;
                headerStyle.FillPattern = FillPattern.SolidForeground;

                var requiredStyle = workbook.CreateCellStyle();
                requiredStyle.FillForegroundColor = IndexedColors.LightOrange.Index;
                requiredStyle.FillPattern = FillPattern.SolidForeground;

                var ignoreStyle = workbook.CreateCellStyle();
                ignoreStyle.FillForegroundColor = IndexedColors.CornflowerBlue.Index;
                ignoreStyle.FillPattern = FillPattern.SolidForeground;

                var descStyle = workbook.CreateCellStyle();
                descStyle.WrapText = true;

                AddCell("StationID", "", headerRow, ref column, headerStyle, descRow, descStyle);
                AddCell("StationName", "", headerRow, ref column, headerStyle, descRow, descStyle);
                AddCell("NOTENO", @"Leave blank for new note. If you are updating existing notes in-place, leave as-is which will be used to uniquely identify the note.", headerRow, ref column, headerStyle, descRow, descStyle);
                AddCell("ORIG", "Leave blank for new note; you will be the inspector of new notes. If you specify NOTENO of existing note, leave as-is.", headerRow, ref column, headerStyle, descRow, descStyle);
                AddCell("INSPECTOR", @"For new notes, either this OR DATE must be populated.", headerRow, ref column, requiredStyle, descRow, descStyle);
                AddCell("DATE", "Either this or INSPECTOR must exist, unless NOTENO/ORIG specify an existing note.", headerRow, ref column, headerStyle, descRow, descStyle);
                foreach (var srt in recordType.ColumnDataModels)
                {
                    var disp = srt.FieldName.Replace("STATIONID", "StationID")
                                .Replace("INSPECTOR", "INSPECTOR (required)")
                                .Replace("DATE", "DATE (required)");
                    var exportIgnoreCase = srt.ColumnSelectionType?.ColumnSelectionTypeName?.ToLowerInvariant()
                                           .Contains("export ignore") == true;
                    var style = exportIgnoreCase ? "Exported by Ventsim or OptiSim only. Will be ignored on import." : "";
                    AddCell(disp, style, headerRow, ref column, headerStyle, descRow, descStyle);
                }
                if (recordType.Name?.Equals("windpressure", StringComparison.InvariantCultureIgnoreCase) is true)
                {
                    AddCell("Ignore", "If this is anything besides blank, this record will be ignored.", headerRow, ref column, ignoreStyle, descRow, descStyle);
                    AddCell("RouteStart", "Ignored.", headerRow, ref column, headerStyle, descRow, descStyle);
                    AddCell("RouteEnd", "Ignored.", headerRow, ref column, headerStyle, descRow, descStyle);
                    AddCell("optRouteStart", "Ignored.", headerRow, ref column, headerStyle, descRow, descStyle);
                    AddCell("optRouteEnd", "Ignored.", headerRow, ref column, headerStyle, descRow, descStyle);
                }
                if (recordType.Name?.Equals("windflow", StringComparison.InvariantCultureIgnoreCase) is true)
                {
                    AddCell("Ignore", "If this is anything besides blank, this record will be ignored.", headerRow, ref column, ignoreStyle, descRow, descStyle);
                }
            }
        }

        private static void AddCell(string disp, string style, IRow headerRow, ref int column, ICellStyle headerStyle, IRow descRow, ICellStyle descStyle)
        {
            var cell = headerRow.CreateCell(column);
            cell.SetCellValue(disp);
            cell.CellStyle = headerStyle;
            cell = descRow.CreateCell(column);
            cell.SetCellValue(style);
            cell.CellStyle = descStyle;
            column++;
        }

        private static void AddStationImportTab(XSSFWorkbook workbook)
        {
            var sheet = workbook.CreateSheet($"Station");
            var headerRow = sheet.CreateRow(0);
            var descRow = sheet.CreateRow(1);
            var column = 0;

            var headerStyle = workbook.CreateCellStyle();
            headerStyle.FillForegroundColor = IndexedColors.Yellow.Index;
            headerStyle.FillPattern = FillPattern.SolidForeground;

            var descStyle = workbook.CreateCellStyle();
            descStyle.WrapText = true;

            AddCell("StationID", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("NAME", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("TYPE", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("EZONTIME", "", headerRow, ref column, headerStyle, descRow, descStyle);
        }

        private static void AddRecordsImportTab(XSSFWorkbook workbook, IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
        {
            var sheet = workbook.CreateSheet($"Records_ISSUES");
            var headerRow = sheet.CreateRow(0);
            var descRow = sheet.CreateRow(1);
            var column = 0;

            var headerStyle = workbook.CreateCellStyle();
            headerStyle.FillForegroundColor = IndexedColors.Yellow.Index;
            headerStyle.FillPattern = FillPattern.SolidForeground;

            var descStyle = workbook.CreateCellStyle();
            descStyle.WrapText = true;

            AddCell("StationID", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("RecordType", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("Field", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("Date", "Date for the record - required for non-geometry fields", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("geom.X", "Only populate if a geometry type; if populated, Date and other fields must be blank. Must populate all 6 coordinates, if 0 then use 0.", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("geom.dip", "See geom.X", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("geom.dipdir", "See geom.X", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("geom.azimuth", "See geom.X", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("geom.pitch", "See geom.X", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("geom.plunge", "See geom.X", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("Units", "US OR Metric; US for Imperial units, vs Metric for mm,cm,m,km,etc.\n(This column is ignored if no value is specified.)", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("Value", @"TRUE or FALSE", headerRow, ref column, headerStyle, descRow, descStyle);
        }

        private static string GetNotesSheetName(RecordTypeWithUnitDataModel recordType)
        {
            return $"Notes_{AvoidCharsInSheetName(recordType.TypeName)}";
        }

        private static string AvoidCharsInSheetName(string input)
        {
            foreach (var check in ":\\/?*[]")
            {
                if (input.Contains(check))
                {
                    input = input.Replace(check.ToString(), "");
                }
            }

            return input;
        }
    }
}
