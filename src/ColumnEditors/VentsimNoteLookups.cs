/*
 * Builds DevExpress lookup editors whose drop-downs list records from the notes data access, for
 * grid columns and for standalone lookup controls. Each public Get…Editor method names one
 * data-access list and the member pair to use: a value member that is stored in the cell and a
 * display member that is shown. It passes these to GetEntityLookupEditor, which creates a
 * repository item and fills it through the grid overload of PrepareLookup. PrepareLookup awaits
 * the list before it touches the editor, so every setting and the data source are applied
 * together. The one list built in code, the area units, goes through the same path as the stored
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using BralaNex.DataAccess;
using BralaNex.Model;
using VentsimObjects;

namespace BralaNex.ColumnEditors
{
    /// <summary>
    /// Holds no state except the data access, so one instance can build any number of editors.
    /// </summary>
    public class VentsimNoteLookups
    {
        /// <summary>
        /// Every list shown in a drop-down is fetched through this instance.
        /// </summary>
        private readonly INotesDataAccess _dataAccess;

        /// <summary>
        /// Lets a caller supply its own data access instead of the module's shared one.
        /// </summary>
        public VentsimNoteLookups(INotesDataAccess dataAccess)
        {
            _dataAccess = dataAccess;
        }

        /// <summary>
        /// Uses the module's shared data access.
        /// </summary>
        public VentsimNoteLookups() : this(VentsimNote.GetNotesDataAccess())
        {
        }

        /// <summary>
        /// The stored record types and site statuses, for callers that check a row against them
        /// synchronously; the data access answers from its cache after the first load.
        /// </summary>
        public List<RecordTypeDataModel> RecordTypes => Task.Run(() => _dataAccess.GetAllRecordTypes()).GetAwaiter().GetResult();

        /// <summary>
        /// Uses the same blocking pattern as RecordTypes. Task.Run moves the fetch onto a pool
        /// thread, so its continuations do not need the calling UI thread while that thread waits
        /// on GetResult.
        /// </summary>
        public List<SiteStatusDataModel> SiteStatuses => Task.Run(() => _dataAccess.GetAllSiteStatuses()).GetAwaiter().GetResult();

        /// <summary>
        /// Reasons is fetched through the same blocking pattern as the two properties above.
        /// </summary>
        public List<ReasonDataModel> Reasons => Task.Run(() => _dataAccess.GetAllReasons()).GetAwaiter().GetResult();

        /// <summary>
        /// Generic over the record type so that one routine serves every list. The value and
        /// display members are property names that the lookup reads from each item of that list.
        /// </summary>
        async Task<RepositoryItemLookUpEdit> GetEntityLookupEditor<T>(
    Func<bool, Task<List<T>>> getAllFunc,
    string valueMember,
    string displayMember,
    string nullText = "",
    int dropDownRows = 10) where T : TrackChangeProperties
        {
            // A new repository item is created on each call, so editors returned to different
            // callers never share settings or data.
            var lookupEdit = new RepositoryItemLookUpEdit();

            // The grid overload of PrepareLookup is chosen here because lookupEdit is typed as
            // RepositoryItemLookUpEdit.
            await PrepareLookup(getAllFunc, lookupEdit, valueMember, displayMember, nullText, dropDownRows);

            return lookupEdit;
        }

        // Lightweight lookup using an external DevExpress.XtraEditors.LookUpEdit
        public async Task PrepareLookup<T>(
            Func<bool, Task<List<T>>> getAllFunc,
            LookUpEdit lookupEdit,
            string valueMember,
            string displayMember,
            string nullText = "",
            int dropDownRows = 10) where T : TrackChangeProperties
        {
            // False is passed as the forceReload flag, so the data access decides whether to
            // answer from a stored copy. The editor is changed only after the list has arrived.
            var data = await getAllFunc(false);
            lookupEdit.Properties.NullText = nullText;
            lookupEdit.Properties.TextEditStyle = TextEditStyles.Standard;
            lookupEdit.Properties.ShowDropDown = ShowDropDown.SingleClick;
            lookupEdit.Properties.AppearanceDropDown.FontSizeDelta = 3;
            lookupEdit.Properties.AppearanceDropDown.FontStyleDelta = FontStyle.Regular;
            lookupEdit.Properties.BestFitMode = BestFitMode.BestFitResizePopup;
            lookupEdit.Properties.SearchMode = SearchMode.AutoSuggest;
            lookupEdit.Properties.PopupFormMinSize = new Size(0, 200);
            lookupEdit.Properties.DropDownRows = dropDownRows;
            lookupEdit.Properties.AllowMouseWheel = true;
            // A value of -1 is passed here, in place of the index of a column.
            lookupEdit.Properties.AutoSearchColumnIndex = -1;
            lookupEdit.Properties.AutoHeight = true;

            // The LookUpEdit overload clears existing columns before adding the display column, so
            // preparing the same control twice leaves it with one column.
            lookupEdit.Properties.Columns.Clear();
            lookupEdit.Properties.SetValueMember(valueMember);
            lookupEdit.Properties.SetDisplayMember(displayMember);
            lookupEdit.Properties.AddColumn(displayMember, "", 20, 1);
            // The data source is assigned after the value and display members are set, so rows are
            // bound using those members.
            lookupEdit.Properties.DataSource = data;
            // Resizes the popup to its content, in line with BestFitResizePopup set above.
            lookupEdit.Properties.BestFit();
        }

        // Overload for grid RepositoryItem usage
        public async Task PrepareLookup<T>(
            Func<bool, Task<List<T>>> getAllFunc,
            RepositoryItemLookUpEdit lookupEdit,
            string valueMember,
            string displayMember,
            string nullText = "",
            int dropDownRows = 10) where T : TrackChangeProperties
        {
            // As in the control overload, the list is awaited first and false is passed for
            // forceReload.
            var data = await getAllFunc(false);
            lookupEdit.NullText = nullText;
            lookupEdit.TextEditStyle = TextEditStyles.Standard;
            lookupEdit.ShowDropDown = ShowDropDown.SingleClick;
            lookupEdit.AppearanceDropDown.FontSizeDelta = 3;
            lookupEdit.AppearanceDropDown.FontStyleDelta = FontStyle.Regular;
            lookupEdit.BestFitMode = BestFitMode.BestFitResizePopup;
            lookupEdit.SearchMode = SearchMode.AutoSuggest;
            lookupEdit.PopupFormMinSize = new Size(0, 200);
            lookupEdit.DropDownRows = dropDownRows;
            lookupEdit.AllowMouseWheel = true;
            lookupEdit.AutoSearchColumnIndex = -1;
            lookupEdit.AutoHeight = true;

            // Unlike the control overload, this overload does not clear the column collection
            // before AddColumn. Each new item made by GetEntityLookupEditor starts with no columns
            // of its own.
            lookupEdit.SetValueMember(valueMember);
            lookupEdit.SetDisplayMember(displayMember);
            lookupEdit.AddColumn(displayMember, "", 20, 1);
            lookupEdit.DataSource = data;
            lookupEdit.BestFit();
        }

        /// <summary>
        /// The cell stores the mine's Id and shows its Name; the other Id-valued editors below
        /// follow this same shape.
        /// </summary>
        public async Task<RepositoryItemLookUpEdit> GetMinesLookupEditor()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllMines,
                                                "Id",
                                                "Name", "");
        }

        public async Task<RepositoryItemLookUpEdit> GetGroupsLookupEditor()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllGroups,
                                                "Id",
                                                "Name", "");
        }

        public async Task<RepositoryItemLookUpEdit> GetActivitiesLookupEditor()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllActivities,
                                                "Id",
                                                "Name", "");
        }

        /// <summary>
        /// Text-valued variant: the stored cell value is the name itself rather than the Id,
        /// so the column must hold text, and two activities with the same name cannot be
        /// told apart.
        /// </summary>
        public async Task<RepositoryItemLookUpEdit> GetActivitiesLookupEditorTextValue()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllActivities,
                                                "Name",
                                                "Name", "");
        }

        /// <summary>
        /// Value member is the level's Id and the display is its Name. No nullText is given, so the
        /// default empty string applies.
        /// </summary>
        public async Task<RepositoryItemLookUpEdit> GetLevelsLookupEditor()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllLevels,
                                                "Id",
                                                "Name");
        }

        public async Task<RepositoryItemLookUpEdit> GetSiteStatusLookupEditor()
        {
            // Status lists show the Status member rather than Name, while the Id is still the
            // stored value.
            return await GetEntityLookupEditor(_dataAccess.GetAllSiteStatuses,
                                                "Id",
                                                "Status", "");
        }

        /// <summary>
        /// Text-valued variant of the status lookup; the cell stores Status, not Id.
        /// </summary>
        public async Task<RepositoryItemLookUpEdit> GetSiteStatusLookupEditorTextValue()
        {
            // A cell written through this editor holds status text. A value saved through the
            // Id-valued status editor will not match any row here, and the reverse holds too.
            return await GetEntityLookupEditor(_dataAccess.GetAllSiteStatuses,
                                                "Status",
                                                "Status", "");
        }

        public async Task<RepositoryItemLookUpEdit> GetReasonsLookupEditor()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllReasons,
                                                "Id",
                                                "Name", "");
        }

        /// <summary>
        /// Text-valued variant of the reasons lookup; the cell stores Name, not Id.
        /// </summary>
        public async Task<RepositoryItemLookUpEdit> GetReasonsLookupEditorTextValue()
        {
            // Because Name serves as both value and display, two reasons with the same name
            // resolve to the first match.
            return await GetEntityLookupEditor(_dataAccess.GetAllReasons,
                                                "Name",
                                                "Name", "");
        }

        public async Task<RepositoryItemLookUpEdit> GetManagersLookupEditor()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllManagers,
                                                "Id",
                                                "Name", "");
        }

        public async Task<RepositoryItemLookUpEdit> GetUsersLookupEditor()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllUsers,
                                                "Id",
                                                "Name", "");
        }

        public async Task<RepositoryItemLookUpEdit> GetStationsLookupEditor()
        {
            // Stations are keyed by StationName, so the stored value is the name and names must be
            // unique for the match to work.
            return await GetEntityLookupEditor(_dataAccess.GetAllStations,
                                                "StationName",
                                                "StationName", "");
        }

        /// <summary>
        /// Record types are stored by Id. The RecordTypes property reads the same data-access list
        /// synchronously.
        /// </summary>
        public async Task<RepositoryItemLookUpEdit> GetRecordTypesLookupEditor()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllRecordTypes,
                                                "Id",
                                                "Name", "");
        }

        public async Task<RepositoryItemLookUpEdit> GetUnitsLookupEditor()
        {
            return await GetEntityLookupEditor(_dataAccess.GetAllUnits,
                 "Id",
                 "Name", "");
        }

        // Public method to get the lookup editor using the static lists
        public async Task<RepositoryItemLookUpEdit> GetAreaUnitsEditor()
        {
            // The value stored in the cell is the description text, for example "METRE SQUARE",
            // not the unit's Id.
            return await GetEntityLookupEditor(
                GetAreaUnitsAsync,
                "UnitDescription",
                "UnitDescription", "");
        }
        /// <summary>
        /// Builds the same editor as GetAreaUnitsEditor, with the same list and the same members.
        /// </summary>
        public async Task<RepositoryItemLookUpEdit> GetAreaUnitLookupEditor()
        {
            return await GetEntityLookupEditor(
                GetAreaUnitsAsync,
                "UnitDescription",
                "UnitDescription", "");
        }

        /// <summary>
        /// The forceReload flag is ignored because the list is fixed. A new list is returned on
        /// every call, so each editor binds its own copy.
        /// </summary>
        Task<List<AreaUnit>> GetAreaUnitsAsync(bool forceReload)
        {
            // The Id values run from 0 to 3 in the order of the entries. The other two number
            // fields follow the unit itself, so METRE has WellLogAreaUnits 1 while FEET SQUARE has
            // 2.
            return Task.FromResult(new List<AreaUnit>
            {
                     new AreaUnit { Id = 0, UnitDescription = "FEET",  WellLogAreaUnits = 0, XType = 0 },
                     new AreaUnit { Id = 1, UnitDescription = "FEET SQUARE",  WellLogAreaUnits = 2, XType = 2 },
                     new AreaUnit { Id = 2, UnitDescription = "METRE",  WellLogAreaUnits = 1, XType = 1 },
                     new AreaUnit { Id = 3, UnitDescription = "METRE SQUARE",  WellLogAreaUnits = 3 , XType = 3}
            });
        }

        /// <summary>
        /// One entry of the fixed area-unit list.
        /// </summary>
        class AreaUnit : TrackChangeProperties
        {
            /// <summary>
            /// The Id is carried but not used by the area-unit editors, which bind to
            /// UnitDescription.
            /// </summary>
            public int Id { get; set; }
            /// <summary>
            /// Serves as both value member and display member, so the descriptions must stay
            /// distinct.
            /// </summary>
            public string UnitDescription { get; set; }
            /// <summary>
            /// The editors never read this value. It travels with each entry in the bound list.
            /// </summary>
            public int WellLogAreaUnits { get; set; }
            public int XType { get; set; }
        }
    }

}
