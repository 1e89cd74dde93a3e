using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BralaNex.DataAccess;
using BralaNex.Model;

namespace BralaNex.Utils
{
    /// <summary>
    /// Helper class for DataGrid validation and error highlighting.
    /// </summary>
    public class DataGridValidationHelper
    {
        /// <summary>
        /// May be null; then Grid_ShowingEditor_RestrictOfflineEdits never cancels an edit.
        /// </summary>
        private readonly INotesDataAccess dataAccess;
        /// <summary>
        /// The list the grid shows; Grid_KeyDownForDelete removes rows through it instead of
        /// through the view.
        /// </summary>
        private readonly BindingSource bindingSource;
        private readonly Func<TrackChangeProperties, bool> _canFullEditDeleteRow;
        private bool _isShowingErrorCellStyle = false;

        // Dictionary to store tooltips per column per record
        private readonly Dictionary<string, Dictionary<string, ToolTipInfo>> _recordTooltips = new();

        // Fonts made for the cell style event, per base font and style, reused on every repaint
        private readonly Dictionary<(Font, FontStyle), Font> _cellFonts = new();

        /// <summary>
        /// canFullEditDeleteRow decides which rows may be deleted, and which may be edited while
        /// offline; null allows every row.
        /// </summary>
        public DataGridValidationHelper(INotesDataAccess dataAccess, BindingSource bindingSource, Func<TrackChangeProperties, bool> canFullEditDeleteRow = null)
        {
            this.dataAccess = dataAccess;
            this.bindingSource = bindingSource;
            // Default to allowing edits if no predicate is provided
            _canFullEditDeleteRow = canFullEditDeleteRow ?? new Func<TrackChangeProperties, bool>(AllowAllRows);
        }

        private bool AllowAllRows(TrackChangeProperties row)
        {
            return true;
        }
        
        /// <summary>
        /// Clears all tooltips for all records
        /// </summary>
        public void ClearAllTooltips()
        {
            _recordTooltips.Clear();
        }
        
        /// <summary>
        /// Clears tooltips for a specific record when it's deleted
        /// </summary>
        /// <param name="idString">The ID string of the deleted record</param>
        public void RemoveTooltipsForRecordId(string idString)
        {
            // Removing an absent key does nothing; a null idString throws, since Dictionary keys
            // cannot be null.
            _recordTooltips.Remove(idString);
        }

        /// <summary>
        /// Sets up tooltip controller on a grid control to use our persistent tooltip storage
        /// </summary>
        /// <param name="gridControl">The grid control to setup tooltips for</param>
        public void SetToolTipController(DevExpress.XtraGrid.GridControl gridControl)
        {
            if (gridControl != null)
            {
                // Each call replaces the grid's tooltip controller and adds another MouseMove
                // handler, so call it once per grid. With AllowHtmlText the tip text is read as
                // HTML markup.
                var toolTipController = new DevExpress.Utils.ToolTipController
                {
                    AllowHtmlText = true,
                    ShowBeak = true
                };
                gridControl.ToolTipController = toolTipController;
                
                // Add mouse hover event handler for our persistent tooltips
                gridControl.MouseMove += GridControl_MouseMove;
                
            }
        }

        /// <summary>
        /// Modify to accommodate a list of data access objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="editingList"></param>
        /// <returns></returns>
        public bool RowValidation<T>(List<T> editingList) where T : TrackChangeProperties
        {
            // A row with a missing field makes the result false, but every row is still checked so
            // each can get its error tip.
            var allValid = true;
            if (editingList is not null)
            {
                // For multi-object support, validate all
                foreach (var editing in editingList)
                {
                    if (editing != null)
                    {
                        // Clear tooltips for this record at the start of validation
                        if (_recordTooltips.ContainsKey(editing.IdString))
                        {
                            // Only the flags are cleared and the texts stay. ErrorTip reads null
                            // until validation sets it again, so a field fixed since the last run
                            // loses its pink style.
                            foreach (var fieldKey in _recordTooltips[editing.IdString].Keys.ToList())
                            {
                                _recordTooltips[editing.IdString][fieldKey].HasErrorTip = false;
                                _recordTooltips[editing.IdString][fieldKey].HasOriginalValueTip = false;
                            }
                        }
                        
                        // Check required field validation
                        if (!ValidateRequiredFields(editing, out var requiredErrorMessage))
                        {
                            // The message is dropped here; it survives as the error tip of the
                            // first missing field.
                            allValid = false;
                        }
                    }
                }
            }

            return allValid;
        }
        
        /// <summary>
        /// Checks if a value is invalid for required fields (null, empty string, or default value)
        /// </summary>
        /// <param name="property">The property being checked</param>
        /// <param name="value">The value to check</param>
        /// <returns>True if the value is invalid for a required field, false otherwise</returns>
        public bool IsInvalidRequiredValue(PropertyInfo property, object value)
        {
            // Check for null or empty string
            if (value == null || (value is string stringValue && string.IsNullOrWhiteSpace(stringValue)))
            {
                return true;
            }
            
            // For DateTime, check if it's default value
            if (property.PropertyType == typeof(DateTime) && value is DateTime dtValue)
            {
                // Only the exact type DateTime is checked; a DateTime? property holding MinValue
                // passes.
                return dtValue == DateTime.MinValue;
            }
            
            // For integer types, check if value is 0 (default)
            var type = property.PropertyType;
            // Stricter than ValidateRequiredFields: zero counts as missing for these non-nullable
            // integer types. Each cast follows the property type, so value must be boxed as that
            // exact type. Nullable numeric properties never match and pass with 0.
            if ((type == typeof(int) && (int)value == 0) || 
                (type == typeof(uint) && (uint)value == 0) ||
                (type == typeof(long) && (long)value == 0L) ||
                (type == typeof(ulong) && (ulong)value == 0UL) ||
                (type == typeof(short) && (short)value == 0) ||
                (type == typeof(ushort) && (ushort)value == 0) ||
                (type == typeof(sbyte) && (sbyte)value == 0) ||
                (type == typeof(byte) && (byte)value == 0))
            {
                return true;
            }
            
            // For floating point types, check if value is 0.0 (default)
            if ((type == typeof(float) && (float)value == 0.0f) ||
                (type == typeof(double) && (double)value == 0.0) ||
                (type == typeof(decimal) && (decimal)value == 0.0m))
            {
                return true;
            }
            
            // Any other type, such as bool, enum, Guid or a nullable number, is valid once it is
            // not null.
            return false;
        }

        /// <summary>
        /// Validate required fields and return error message if invalid
        /// This method only validates that required fields have values.
        /// </summary>
        /// <typeparam name="T">Type of data model</typeparam>
        /// <param name="row">The row to validate</param>
        /// <param name="errorMessage">Error message if invalid</param>
        /// <returns>True if valid, false if invalid</returns>
        public bool ValidateRequiredFields<T>(T row, out string errorMessage) where T : TrackChangeProperties
        {
            errorMessage = null;

            // Uses the runtime type, so attributes on a derived model are seen even when T is a
            // base type.
            var properties = row.GetType().GetProperties();

            foreach (var property in properties)
            {
                // Check if this property has the RequiredField attribute
                var requiredAttr = property.GetCustomAttribute<RequiredAttribute>();
                // Only null or whitespace text counts as missing here; zero numbers pass, unlike
                // in IsInvalidRequiredValue.
                if (requiredAttr is not null)
                {
                    var name = property.Name;
                    var value = property.GetValue(row);

                    // Check if the required field is missing (null or empty string)
                    bool isMissing = value == null || (value is string str && string.IsNullOrWhiteSpace(str));
                    if (isMissing)
                    {
                        errorMessage = $"Required field '{name}' is missing a value.  Please enter a value for this field.";

                        // Add error tooltip for this record and field
                        GetOrCreateToolTipInfo(row.IdString, name).ErrorTip = errorMessage;

                        // Stops at the first missing property in GetProperties order, which .NET
                        // does not guarantee. Each call sets one error tip; other missing fields
                        // get theirs only after this one is filled.
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Highlights invalid required fields by changing their back color to light red
        /// </summary>
        /// <typeparam name="T">Type of data model</typeparam>
        /// <param name="control">The control to highlight</param>
        /// <param name="dataModel">The data model containing the field</param>
        public void HighlightInvalidRequiredField<T>(Control control, T dataModel) where T : TrackChangeProperties
        {
            if (control == null || dataModel == null) return;
            
            // Get the property name associated with this control
            string propertyName = control.DataBindings.Count > 0 ? control.DataBindings[0].BindingMemberInfo.BindingField : null;
            // Only the control's first binding is considered, and its BindingField must equal a
            // property name of the model.
            if (string.IsNullOrEmpty(propertyName)) return;
            
            var properties = dataModel.GetType().GetProperties();
            foreach (var property in properties)
            {
                // Check if this property matches the control's binding
                if (property.Name != propertyName) continue;
                
                // Check if this property has required field validation
                var requiredAttr = property.GetCustomAttribute<RequiredAttribute>();
                if (requiredAttr != null)
                {
                    var value = property.GetValue(dataModel);
                    
                    // Check if the field is invalid
                    if (IsInvalidRequiredValue(property, value))
                    {
                        // Highlight this control with light red background to indicate error
                        // Use a lighter red color that won't require dark text
                        control.BackColor = Color.FromArgb(255, 224, 224); // Light red background (custom)
                        // The Tag marker records that this helper set the colour, so only such
                        // controls are reset below; any other Tag value is overwritten.
                        control.Tag = "RequiredFieldHighlighted";
                    }
                    else if (control.Tag?.ToString() == "RequiredFieldHighlighted")
                    {
                        // Remove lighter red background if it now has a valid value
                        control.BackColor = SystemColors.Window; // Default background
                        control.Tag = null;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// DevExpress event handler for grid cell styling
        /// </summary>
        public void Grid_RowCellStyle_TrackChangeProperties(object sender, RowCellStyleEventArgs e)
        {
            var gridView = sender as GridView;
            if (!(gridView?.GetRow(e.RowHandle) is TrackChangeProperties row)) return;

            // Called first because, besides building the text, it copies the current original
            // value into a stored ToolTipInfo, which the hover handler then shows.
            var toolTip = GetToolTipForCell(gridView, e, row);

            // Base style for every cell, which the branches below only override, so a cell whose
            // error or edit is gone returns to plain text.
            e.Appearance.ForeColor = SystemColors.ControlText;
            e.Appearance.Font = CellFont(e.Appearance.Font, FontStyle.Regular);
            e.Appearance.Options.UseForeColor = true;
            e.Appearance.Options.UseFont = true;
            e.Appearance.Options.UseBackColor = true;

            // A null IdString is looked up as the empty string, because Dictionary lookups throw
            // on a null key.
            var hasErrorTip = _recordTooltips.TryGetValue(row.IdString ?? "", out var fields)
                              && fields.TryGetValue(e.Column.FieldName, out var toolTipInfo)
                              && toolTipInfo.HasErrorTip;

            // Error styling takes priority over the green edited-cell style.
            if (_isShowingErrorCellStyle || hasErrorTip)
            {
                e.Appearance.BackColor = Color.Pink;
                e.Appearance.ForeColor = SystemColors.GrayText;
                e.Appearance.Font = CellFont(e.Appearance.Font, FontStyle.Italic);
                e.Appearance.Options.UseForeColor = true;
                e.Appearance.Options.UseFont = true;
            }
            else if (!string.IsNullOrEmpty(toolTip))
            {
                // Green marks a cell with tooltip text but no error, such as an edited value.
                e.Appearance.BackColor = Color.LightGreen;
            }
        }

        /// <summary>
        /// The font in the given style, made once per base font and style, so a repaint makes no
        /// new GDI font.
        /// </summary>
        private Font CellFont(Font font, FontStyle style)
        {
            // The key uses Font equality, so equal fonts share one entry. Fonts made here live as
            // long as the helper and are never disposed; the cache grows by one per distinct base
            // font and style. At the italic call the base font is already the regular one set just
            // before, so the key is (regular, Italic).
            if (!_cellFonts.TryGetValue((font, style), out var cellFont))
                _cellFonts[(font, style)] = cellFont = new Font(font, style);
            return cellFont;
        }
        
        /// <summary>
        /// Gets the tooltip text for a cell, including its original value if it was changed
        /// </summary>
        private string GetToolTipForCell(GridView gridView, RowCellStyleEventArgs e, TrackChangeProperties row)
        {
            if (gridView is null || row is null) return null;
            
            var columnName = e.Column.FieldName;

            var originalValueString = GetOriginalValueTip(row, columnName);
            
            // Get ToolTipInfo for this record and field (don't create if doesn't exist)
            if (_recordTooltips.TryGetValue(row.IdString ?? "", out var fields) && fields.TryGetValue(columnName, out var toolTipInfo)) {
                // An empty original value leaves any stored one in place.
                if (!string.IsNullOrEmpty(originalValueString)) {
                    toolTipInfo.OriginalValueTip = originalValueString;
                }
                return toolTipInfo.GetCombinedToolTip();
            }

            // Without a stored entry the text is still returned but nothing is created, so
            // painting never adds to _recordTooltips.
            return string.IsNullOrEmpty(originalValueString) ? null : originalValueString;
        }

        /// <summary>
        /// Event handler for mouse moves over the grid
        /// </summary>
        private void GridControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a GridView main view is handled; other view types never get these hints.
            if (!(sender is GridControl gridControl) || !(gridControl.MainView is GridView gridView)) return;

            string toolTip = null;
            var hitInfo = gridView.CalcHitInfo(e.Location);
            if (hitInfo.InRow && hitInfo.Column != null && gridView.GetRow(hitInfo.RowHandle) is TrackChangeProperties row)
            {
                var columnName = hitInfo.Column.FieldName;
                // A stored entry takes precedence. Without one the original value is computed
                // directly, so edited cells show their tip even before any validation.
                toolTip = _recordTooltips.TryGetValue(row.IdString ?? "", out var fields) && fields.TryGetValue(columnName, out var toolTipInfo)
                    ? toolTipInfo.GetCombinedToolTip()
                    : GetOriginalValueTip(row, columnName);
            }

            // Runs on every move, so the hint hides as soon as the pointer leaves a cell with
            // text, including outside rows.
            if (string.IsNullOrEmpty(toolTip))
                gridControl.ToolTipController?.HideHint();
            else
                gridControl.ToolTipController?.ShowHint(toolTip, gridControl.PointToScreen(e.Location));
        }

        /// <summary>
        /// The original value of an edited cell, as tooltip text; null for a cell not edited.
        /// </summary>
        private static string GetOriginalValueTip(TrackChangeProperties row, string columnName)
        {
            // Example: a field changed from 5 gives "Original value: 5"; a null original gives
            // "Original value: ".
            return row.IsFieldModified(columnName) ? $"Original value: {row.GetOriginalValue(columnName)}" : null;
        }

        /// <summary>
        /// Starts validation for rows just bound to the grid: tooltips of the rows shown before
        /// are dropped.
        /// </summary>
        public void InitializeAfterBinding()
        {
            ClearAllTooltips();
        }

        /// <summary>
        /// Validates the focused row of the view; true when its required fields hold values.
        /// </summary>
        public bool ValidateGridRow(GridView gridView)
        {
            // No focused row, or a row of another type, counts as valid. Sets the first missing
            // field's error tip like ValidateRequiredFields, but does not clear old flags first as
            // RowValidation does.
            return !(gridView.GetRow(gridView.FocusedRowHandle) is TrackChangeProperties row)
                   || ValidateRequiredFields(row, out _);
        }
       
        /// <summary>
        /// Gets or creates tooltip info for a specific record and field
        /// </summary>
        private ToolTipInfo GetOrCreateToolTipInfo(string idString, string fieldName)
        {
            // Get or create tooltip info for this record ID
            if (!_recordTooltips.TryGetValue(idString, out var fields)) {
                // Entries are created only here, from validation; painting and hovering only read
                // them.
                fields = new Dictionary<string, ToolTipInfo>();
                _recordTooltips[idString] = fields;
            }

            if (!fields.TryGetValue(fieldName, out var tooltipInfo)) {
                tooltipInfo = new ToolTipInfo();
                fields[fieldName] = tooltipInfo;
            }
            
            return tooltipInfo;
        }

        /// <summary>
        /// Offline, the server cannot check rights, so a row the form does not allow to be fully
        /// edited is not opened for editing.
        /// </summary>
        public void Grid_ShowingEditor_RestrictOfflineEdits(object sender, CancelEventArgs e)
        {
            // Online, or with no data access, every row stays editable; the predicate is consulted
            // only offline.
            if (dataAccess != null && !dataAccess.OnlineMode && sender is GridView gridView
                && gridView.GetRow(gridView.FocusedRowHandle) is TrackChangeProperties row && !_canFullEditDeleteRow(row))
            {
                e.Cancel = true;
            }
        }
        
        /// <summary>
        /// Highlights invalid required fields by changing their back color to light red for all applicable controls in a container
        /// </summary>
        /// <typeparam name="T">Type of data model</typeparam>
        /// <param name="parent">The parent control containing the fields</param>
        /// <param name="dataModel">The data model containing the fields</param>
        public void HighlightInvalidRequiredFields<T>(Control parent, T dataModel) where T : TrackChangeProperties
        {
            if (parent == null || dataModel == null) return;
            
            // Process all child controls recursively
            foreach (Control control in parent.Controls)
            {
                // Every bound control at every depth is checked, whatever its type, not only those
                // wired by WireUpRequiredFieldValidation.
                HighlightInvalidRequiredField(control, dataModel);
                
                // Recursively process child controls
                if (control.HasChildren)
                {
                    HighlightInvalidRequiredFields(control, dataModel);
                }
            }
        }

        /// <summary>
        /// Wires up validation events for required fields
        /// </summary>
        /// <typeparam name="T">Type of data model</typeparam>
        /// <param name="parent">The parent control containing the fields</param>
        /// <param name="dataModel">The data model containing the fields</param>
        public void WireUpRequiredFieldValidation<T>(Control parent, T dataModel) where T : TrackChangeProperties
        {
            if (parent == null || dataModel == null) return;
            
            foreach (Control control in parent.Controls)
            {
                // Find the property bound to this control
                string propertyName = control.DataBindings.Count > 0 ? control.DataBindings[0].BindingMemberInfo.BindingField : null;
                // Uses the static type T, unlike HighlightInvalidRequiredField, which uses the
                // model's runtime type; a property declared only on a derived type is not found
                // here.
                var propInfo = string.IsNullOrEmpty(propertyName) ? null : typeof(T).GetProperty(propertyName);
                
                // Check if property has RequiredField attribute
                bool isRequired = propInfo?.GetCustomAttribute<RequiredAttribute>() != null;
                
                if (isRequired)
                {
                    // Only TextBoxBase and ListControl descendants are wired; other editors bound
                    // to a required property get no Validated handler. Each call subscribes again,
                    // so a second call adds a second handler.
                    switch (control)
                    {
                        case TextBoxBase textBox:
                            textBox.Validated += RequiredField_Validated;
                            break;
                            
                        case ListControl listControl:
                            listControl.Validated += RequiredField_Validated;
                            break;
                    }
                }

                // Recursively process child controls
                if (control.HasChildren)
                {
                    // dataModel only fixes T here; the handler later reads the row from the
                    // binding.
                    WireUpRequiredFieldValidation(control, dataModel);
                }
            }        
        }
        
        /// <summary>
        /// Handler for when a required field is validated
        /// </summary>
        public void RequiredField_Validated(object sender, EventArgs e)
        {
            // The row is the binding's current item at validation time, so the highlight follows
            // record navigation, not the model passed at wiring.
            if (sender is Control control && control.DataBindings.Count > 0
                && control.DataBindings[0].BindingManagerBase?.Current is TrackChangeProperties dataModel)
            {
                HighlightInvalidRequiredField(control, dataModel);
            }
        }

        /// <summary>
        /// Event handler for keyboard events on grids with deletion support
        /// </summary>
        public void Grid_KeyDownForDelete<T>(object sender, KeyEventArgs e,
                                          IList<T> deletedItems)
                                          where T : TrackChangeProperties
        {
            if (e.Handled) return; // The event has already been handled

            if (e.KeyCode == Keys.Delete && sender is GridView view) {
                // Remove from the last selected row upwards so the remaining row handles stay valid
                foreach (var rowHandle in view.GetSelectedRows().OrderByDescending(r => r)) {
                    // Rows the predicate refuses are skipped without a message, unlike in
                    // Grid_RowDeleting.
                    if (view.GetRow(rowHandle) is T row && _canFullEditDeleteRow(row)) {
                        // Added without a Contains check; Grid_RowDeleting checks before adding.
                        deletedItems.Add(row);
                        RemoveTooltipsForRecordId(row.IdString); // Remove tooltips for deleted records
                        bindingSource.Remove(row);
                    }
                }
                // Set even when every selected row was skipped, so the Delete key never reaches
                // the grid's own handling.
                e.Handled = true; // Mark event as handled to prevent default row deletion
            }
        }

        /// <summary>
        /// Event handler for pre-delete row validation
        /// </summary>
        public void Grid_RowDeleting<T>(object sender, RowDeletingEventArgs e,
                                       IList<T> deletedItems)
                                       where T : TrackChangeProperties
        {
            if (e.Row is T row) 
            {
                if (!_canFullEditDeleteRow(row)) {
                    e.Cancel = true; // prevent the delete
                    MessageBox.Show("You do not have editing permissions for the selected record.", "Validation Failed");
                    return;
                }

                // The row may already be listed, for instance by Grid_KeyDownForDelete, so it is
                // added only once.
                if (!deletedItems.Contains(row)) {
                    deletedItems.Add(row);
                }
                RemoveTooltipsForRecordId(row.IdString);
            } 
        }
    }

    /// <summary>
    /// Object for storing tooltips for a specific record
    /// </summary>
    public class ToolTipInfo
    {
        private string _errorTip;
        private bool _hasErrorTip = false;
        private string _originalValueTip;
        private bool _hasOriginalValueTip = false;

        /// <summary>
        /// The error tooltip text (from validation failures)
        /// </summary>
        public string ErrorTip { 
            // The text survives while the flag is false; setting HasErrorTip back to true shows
            // the old text again.
            get => _hasErrorTip ? _errorTip : null;
            // Null or empty text clears the flag.
            set { _errorTip = value; _hasErrorTip = !string.IsNullOrEmpty(value); }
        }

        /// <summary>
        /// Flag to indicate if errorTip has been defined
        /// </summary>
        public bool HasErrorTip { 
            get => _hasErrorTip; 
            set => _hasErrorTip = value;
        }

        /// <summary>
        /// The original field value tooltip text (for cell override indication)
        /// </summary>
        public string OriginalValueTip { 
            get => _hasOriginalValueTip ? _originalValueTip : null;
            // Null or empty text clears the flag; the text survives while HasOriginalValueTip is
            // false.
            set { _originalValueTip = value; _hasOriginalValueTip = !string.IsNullOrEmpty(value); }
        }

        /// <summary>
        /// Flag to indicate if originalValueTip has been defined
        /// </summary>
        public bool HasOriginalValueTip { 
            get => _hasOriginalValueTip; 
            set => _hasOriginalValueTip = value;
        }

        /// <summary>
        /// Creates a new empty tooltip info
        /// </summary>
        public ToolTipInfo() { }
        
        /// <summary>
        /// Creates a tooltip info with error and original value tooltips
        /// </summary>
        public ToolTipInfo(string errorTip, string originalValueTip)
        {
            ErrorTip = errorTip;
            OriginalValueTip = originalValueTip;
        }
        
        /// <summary>
        /// Gets the combined tooltip text, suitable for simple display
        /// </summary>
        public string GetCombinedToolTip()
        {
            var parts = new List<string>();
            
            if (!string.IsNullOrEmpty(ErrorTip))
                parts.Add(ErrorTip);
                
            if (!string.IsNullOrEmpty(OriginalValueTip))
                parts.Add(OriginalValueTip);
                
            // The error comes first, then the original value, one per line, e.g. "Required field
            // 'Name' is missing a value. ..." above "Original value: 5". Returns the empty string,
            // not null, when neither is set, and callers treat that as no tooltip.
            return parts.Count > 0 ? string.Join(Environment.NewLine, parts) : string.Empty;
        }
    }
}
