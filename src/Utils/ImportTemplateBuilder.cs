/*
 * Builds Excel import templates with NPOI and writes each one to a file. CreateTemplateFile adds
 * one notes sheet per record type, each with a header row and a wrapped description row beneath
 * it. It then adds a single "Detail" sheet whose header row holds fixed columns followed by one
 * column per record type. CreateStationTemplateFile writes only a "Detail" sheet of station
 * columns. Every column goes through AddCell, which shares the caller's column counter by
 * reference, so each call fills the next column to the right.
 */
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
            // The same name-sorted list feeds both the notes sheets and the Detail columns, so
            // sheet order and record type column order match.
            var sortedRecordTypes = recordTypes.OrderBy(x => x.Name).ToList();
            AddNoteImportTabs(workbook, sortedRecordTypes);
            AddRecordsImportTab(workbook, sortedRecordTypes);
            // FileMode.Create replaces any file already at fileName, and the using block closes
            // the stream once Write returns.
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

        /// <summary>
        /// Each record type gets its own sheet and its own set of styles; headers go in row 0 and
        /// their descriptions in row 1 of the same column.
        /// </summary>
        private static void AddNoteImportTabs(XSSFWorkbook workbook, IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
        {
            foreach (var recordType in recordTypes)
            {
                var sheet = workbook.CreateSheet(GetNotesSheetName(recordType));
                var headerRow = sheet.CreateRow(0);
                var descRow = sheet.CreateRow(1);
                var column = 0;

                // Yellow marks ordinary headers, light orange marks only the INSPECTOR header, and
                // cornflower blue marks the Ignore column.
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
                // The match ignores case, and a null Name gives false through "is true", so it
                // adds no extra columns. For "WindPressure" the six common columns fill 0 to 5,
                // then Ignore and the four route columns take 6 to 10.
                if (recordType.Name?.Equals("windpressure", StringComparison.InvariantCultureIgnoreCase) is true)
                {
                    AddCell("Ignore", "If this is anything besides blank, this record will be ignored.", headerRow, ref column, ignoreStyle, descRow, descStyle);
                    AddCell("RouteStart", "Ignored.", headerRow, ref column, headerStyle, descRow, descStyle);
                    AddCell("RouteEnd", "Ignored.", headerRow, ref column, headerStyle, descRow, descStyle);
                    AddCell("optRouteStart", "Ignored.", headerRow, ref column, headerStyle, descRow, descStyle);
                    AddCell("optRouteEnd", "Ignored.", headerRow, ref column, headerStyle, descRow, descStyle);
                }
                // A "windflow" sheet gets only the Ignore column, at column 6.
                if (recordType.Name?.Equals("windflow", StringComparison.InvariantCultureIgnoreCase) is true)
                {
                    AddCell("Ignore", "If this is anything besides blank, this record will be ignored.", headerRow, ref column, ignoreStyle, descRow, descStyle);
                }
            }
        }

        /// <summary>
        /// The header is written into headerRow at the current column, and the description goes
        /// below it only when descRow is given. The counter advances by one in both cases, so each
        /// call takes a column.
        /// </summary>
        private static void AddCell(string header, string description, IRow headerRow, ref int column, ICellStyle headerStyle, IRow descRow, ICellStyle descStyle)
        {
            var cell = headerRow.CreateCell(column);
            cell.SetCellValue(header);
            cell.CellStyle = headerStyle;
            // The sheets the readers take ("Detail") have no description row: row 1 is data there.
            if (descRow == null)
            {
                column++;
                return;
            }
            cell = descRow.CreateCell(column);
            cell.SetCellValue(description);
            cell.CellStyle = descStyle;
            column++;
        }

        /// <summary>
        /// The station sheet has a header row only, with eleven columns from 0 to 10.
        /// </summary>
        private static void AddStationImportTab(XSSFWorkbook workbook)
        {
            var sheet = workbook.CreateSheet("Detail");
            var headerRow = sheet.CreateRow(0);
            // A null description row makes AddCell write headers alone, so the empty description
            // strings passed below never reach the sheet.
            IRow descRow = null;
            var column = 0;

            var headerStyle = workbook.CreateCellStyle();
            headerStyle.FillForegroundColor = IndexedColors.Yellow.Index;
            headerStyle.FillPattern = FillPattern.SolidForeground;

            var descStyle = workbook.CreateCellStyle();
            descStyle.WrapText = true;

            AddCell("STATION NAME", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("MINE NAME", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("LEVEL NAME", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("GROUP NAME", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("RECORDED BY NAME", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("EASTING", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("NORTHING", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("RL", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("DESCRIPTION", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("AREA", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("AREA UNIT", "", headerRow, ref column, headerStyle, descRow, descStyle);
        }

        /// <summary>
        /// The five fixed columns take 0 to 4, and record types follow from column 5 in the order
        /// given. For types "Flow" and "Pressure", they take columns 5 and 6.
        /// </summary>
        private static void AddRecordsImportTab(XSSFWorkbook workbook, IEnumerable<RecordTypeWithUnitDataModel> recordTypes)
        {
            var sheet = workbook.CreateSheet("Detail");
            var headerRow = sheet.CreateRow(0);
            IRow descRow = null;
            var column = 0;

            var headerStyle = workbook.CreateCellStyle();
            headerStyle.FillForegroundColor = IndexedColors.Yellow.Index;
            headerStyle.FillPattern = FillPattern.SolidForeground;

            var descStyle = workbook.CreateCellStyle();
            descStyle.WrapText = true;

            AddCell("RECORD DATE", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("USER NAME", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("STATION NAME", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("REASON", "", headerRow, ref column, headerStyle, descRow, descStyle);
            AddCell("COMMENTS", "", headerRow, ref column, headerStyle, descRow, descStyle);
            foreach (var recordType in recordTypes)
            {
                AddCell(recordType.Name, "", headerRow, ref column, headerStyle, descRow, descStyle);
            }
        }

        /// <summary>
        /// The prefix keeps these sheets apart from the "Detail" sheet; for example, "Wind/Flow"
        /// gives "Notes_WindFlow".
        /// </summary>
        private static string GetNotesSheetName(RecordTypeWithUnitDataModel recordType)
        {
            return $"Notes_{AvoidCharsInSheetName(recordType.Name)}";
        }

        /// <summary>
        /// Strips each of the characters colon, backslash, slash, question mark, asterisk and
        /// square brackets, which Excel does not allow in sheet names. Every other character is
        /// kept, and the length is not changed. For example, "A[1]" becomes "A1".
        /// </summary>
        private static string AvoidCharsInSheetName(string input)
        {
            foreach (var check in ":\\/?*[]")
            {
                // Replace runs only for characters actually present; a name with none of them
                // comes back unchanged.
                if (input.Contains(check))
                {
                    input = input.Replace(check.ToString(), "");
                }
            }

            return input;
        }
    }
}
