using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using BralaNex.Utils;

namespace BralaNex
{
    partial class VentsimNoteStationImporter
    {
        private GridColumn MineMappingColumn;
        private GridColumn LevelMappingColumn;
        private GridColumn GroupMappingColumn;
        private GridColumn UserMappingColumn;
        private GridColumn ReviewActionColumn;
        private GridColumn ReviewSourceStatusColumn;
        private GridColumn ReviewTargetStateColumn;

        /// <summary>
        /// The tabs, in the order the tab handler counts them: file, review, mappings, changes and
        /// the compare tab (the last, which reloads the stored stations). A summary and help strip
        /// sits under them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.xtraTabControl1 = new XtraTabControl();
            this.tabPageFile = new XtraTabPage();
            this.uiDuplicateGroupPage = new XtraTabPage();
            this.tabPageMapping = new XtraTabPage();
            this.tabPageChanges = new XtraTabPage();
            this.tabPageConflict = new XtraTabPage();
            this.xtraTabControl2 = new XtraTabControl();
            this.xtraTabPage1 = new XtraTabPage();
            this.xtraTabPage2 = new XtraTabPage();
            this.gridControl1 = new GridControl();
            this.gridView1 = new GridView();
            this.gridControl2 = new GridControl();
            this.gridView2 = new GridView();
            this.gridControl3 = new GridControl();
            this.gridView3 = new GridView();
            this.gridControl4 = new GridControl();
            this.gridView4 = new GridView();
            this.gridControl6 = new GridControl();
            this.gridView6 = new GridView();
            this.reviewGridControl = new GridControl();
            this.reviewGridView = new GridView();
            this.imageCollection1 = new ImageCollection(this.components);
            this.OpenNote = new SimpleButton();
            this.simpleButton1 = new SimpleButton();
            this.simpleButton2 = new SimpleButton();
            this.simpleButton3 = new SimpleButton();
            this.simpleButton4 = new SimpleButton();
            this.simpleButton5 = new SimpleButton();
            this.simpleButton6 = new SimpleButton();
            this.simpleButton7 = new SimpleButton();
            this.simpleButton8 = new SimpleButton();
            this.simpleButton9 = new SimpleButton();
            this.simpleButton10 = new SimpleButton();
            this.simpleButton11 = new SimpleButton();
            this.simpleButton12 = new SimpleButton();
            this.simpleButton13 = new SimpleButton();
            this.labelControl1 = new LabelControl();
            this.labelControl2 = new LabelControl();
            this.labelControl3 = new LabelControl();
            this.labelControl4 = new LabelControl();
            this.labelControl5 = new LabelControl();
            this.labelControl6 = new LabelControl();
            this.labelControl7 = new LabelControl();
            this.labelControl8 = new LabelControl();
            this.labelControl9 = new LabelControl();
            this.labelControl10 = new LabelControl();
            this.labelControl11 = new LabelControl();
            this.labelControl12 = new LabelControl();
            this.labelControl13 = new LabelControl();
            this.labelControl14 = new LabelControl();
            this.labelControl15 = new LabelControl();
            this.labelControl16 = new LabelControl();
            this.labelControl17 = new LabelControl();
            this.labelControl18 = new LabelControl();
            this.labelControl19 = new LabelControl();
            this.labelControl20 = new LabelControl();
            this.labelControl21 = new LabelControl();
            this.labelControl22 = new LabelControl();
            this.labelControl23 = new LabelControl();
            this.labelControl24 = new LabelControl();
            this.labelControl25 = new LabelControl();
            this.labelControl26 = new LabelControl();
            this.labelControl27 = new LabelControl();
            this.labelControl28 = new LabelControl();
            this.labelControl29 = new LabelControl();
            this.labelControl30 = new LabelControl();
            this.labelControl31 = new LabelControl();
            this.labelControl32 = new LabelControl();
            this.MineMappingColumn = new GridColumn { FieldName = "MineId", Caption = "Mine", Visible = true };
            this.LevelMappingColumn = new GridColumn { FieldName = "LevelId", Caption = "Level", Visible = true };
            this.GroupMappingColumn = new GridColumn { FieldName = "GroupId", Caption = "Group", Visible = true };
            this.UserMappingColumn = new GridColumn { FieldName = "RecordedById", Caption = "Recorded By", Visible = true };
            this.ReviewSourceStatusColumn = new GridColumn { FieldName = "Status", Caption = "Status", Visible = true };
            this.ReviewTargetStateColumn = new GridColumn { FieldName = "ExistingStationId", Caption = "Stored Station", Visible = true };
            this.ReviewActionColumn = new GridColumn { FieldName = "Action", Caption = "Action", Visible = true, Width = 90 };
            ((ISupportInitialize)this.gridControl1).BeginInit();
            ((ISupportInitialize)this.reviewGridControl).BeginInit();
            this.SuspendLayout();

            // Buttons and labels are laid out left to right in a strip at the top of their tab.
            FlowLayoutPanel Strip(params Control[] controls)
            {
                var strip = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4), WrapContents = true };
                foreach (var control in controls)
                {
                    control.Margin = new Padding(4);
                    if (control is SimpleButton button)
                        button.AutoSize = true;
                    strip.Controls.Add(control);
                }
                return strip;
            }
            void Grid(GridControl control, GridView view, string name)
            {
                control.Name = name;
                control.Dock = DockStyle.Fill;
                control.MainView = view;
                control.ViewCollection.AddRange(new BaseView[] { view });
                view.GridControl = control;
                view.OptionsView.ShowGroupPanel = false;
            }
            GridColumn Column(string fieldName, string caption, string name = null)
            {
                return new GridColumn { FieldName = fieldName, Caption = caption, Name = name, Visible = true, OptionsColumn = { AllowEdit = false } };
            }
            Panel Titled(LabelControl label, string text, GridControl grid)
            {
                label.Text = text;
                label.Dock = DockStyle.Top;
                var panel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(4) };
                panel.Controls.Add(grid);
                panel.Controls.Add(label);
                return panel;
            }

            //
            // tabPageFile: the rows read from the station files.
            //
            this.OpenNote.Text = "Open Files...";
            this.OpenNote.Click += new EventHandler(this.BrowseButton_Click);
            this.simpleButton1.Text = "Clear";
            this.simpleButton1.Click += new EventHandler(this.ClearButton_Click);
            this.simpleButton9.Text = "Station Template...";
            this.simpleButton9.Click += new EventHandler(this.TemplateButton_Click);
            this.labelControl1.Text = "Station files (.xlsx) made from the station template: one station per row of its 'Detail' sheet.";
            Grid(this.gridControl1, this.gridView1, "gridControl1");
            this.gridView1.Columns.AddRange(new[]
            {
                Column(nameof(ImportedStationRow.ExcelRowNumber), "Row"),
                Column(nameof(ImportedStationRow.StationName), "Station"),
                Column(nameof(ImportedStationRow.MineName), "Mine", "Mine"),
                Column(nameof(ImportedStationRow.LevelName), "Level", "Level"),
                Column(nameof(ImportedStationRow.GroupName), "Group", "Group"),
                Column(nameof(ImportedStationRow.RecordedByName), "Recorded By", "User"),
                Column(nameof(ImportedStationRow.X), "Easting"),
                Column(nameof(ImportedStationRow.Y), "Northing"),
                Column(nameof(ImportedStationRow.Z), "RL"),
                Column(nameof(ImportedStationRow.Description), "Description"),
                Column(nameof(ImportedStationRow.Area), "Area"),
                Column(nameof(ImportedStationRow.AreaUnit), "Area Unit"),
            });
            this.tabPageFile.Text = "1. Import File";
            this.tabPageFile.Controls.Add(this.gridControl1);
            this.tabPageFile.Controls.Add(Strip(this.OpenNote, this.simpleButton1, this.simpleButton9, this.labelControl1));
            //
            // uiDuplicateGroupPage: each row compared with the stored stations, with its action.
            //
            this.simpleButton3.Text = "Accept";
            this.simpleButton3.Click += new EventHandler(this.AcceptImporterChanges_Click);
            this.simpleButton4.Text = "Import Row";
            this.simpleButton4.Click += (s, e) => this.RecordNewDecision(ImportReviewAction.Import);
            this.simpleButton6.Text = "Ignore Row";
            this.simpleButton6.Click += (s, e) => this.RecordNewDecision(ImportReviewAction.Ignore);
            this.simpleButton11.Text = "Reset Row";
            this.simpleButton11.Click += (s, e) => this.RecordNewDecision(ImportReviewAction.Undecided);
            this.simpleButton7.Text = "Ignore Undecided";
            this.simpleButton7.Click += (s, e) => this.RecordExcludeDecision();
            this.simpleButton5.Text = "Process";
            this.simpleButton5.Click += new EventHandler(this.ProcessButton_Click);
            this.simpleButton8.Text = "Save All";
            this.simpleButton8.Click += new EventHandler(this.SaveButton_Click);
            this.labelControl3.ForeColor = Color.Firebrick;
            Grid(this.reviewGridControl, this.reviewGridView, "reviewGridControl");
            this.reviewGridView.Columns.AddRange(new[]
            {
                Column(nameof(StationImportReviewRow.ExcelRowNumber), "Row"),
                Column(nameof(StationImportReviewRow.StationName), "Station"),
                this.MineMappingColumn, this.LevelMappingColumn, this.GroupMappingColumn, this.UserMappingColumn,
                Column(nameof(StationImportReviewRow.X), "Easting"),
                Column(nameof(StationImportReviewRow.Y), "Northing"),
                Column(nameof(StationImportReviewRow.Z), "RL"),
                Column(nameof(StationImportReviewRow.Description), "Description"),
                this.ReviewSourceStatusColumn, this.ReviewTargetStateColumn, this.ReviewActionColumn,
            });
            foreach (var column in new[] { this.MineMappingColumn, this.LevelMappingColumn, this.GroupMappingColumn, this.UserMappingColumn, this.ReviewSourceStatusColumn, this.ReviewTargetStateColumn })
                column.OptionsColumn.AllowEdit = false;
            this.reviewGridView.CellValueChanged += new CellValueChangedEventHandler(this.ReviewGridView_CellValueChanged);
            this.uiDuplicateGroupPage.Text = "2. Review";
            this.uiDuplicateGroupPage.Controls.Add(this.reviewGridControl);
            this.uiDuplicateGroupPage.Controls.Add(Strip(this.simpleButton3, this.simpleButton4, this.simpleButton6, this.simpleButton11,
                this.simpleButton7, this.simpleButton5, this.simpleButton8, this.labelControl2, this.labelControl3));
            //
            // tabPageMapping: the stored mine, level, group and user chosen for each imported name.
            //
            this.simpleButton2.Text = "Clear Mappings";
            this.simpleButton2.Click += new EventHandler(this.ClearMappings_Click);
            this.simpleButton13.Text = "Ignore Unmapped Names";
            this.simpleButton13.Click += (s, e) =>
            {
                foreach (var mapping in this._mineMappings.Cast<IImportMappingSelection>().Concat(this._levelMappings).Concat(this._groupMappings).Concat(this._userMappings))
                    if (mapping.Status == ImportMappingStatus.Unmapped)
                        mapping.IgnoreMapping();
                this.gridControl2.RefreshDataSource();
                this.gridControl3.RefreshDataSource();
                this.gridControl4.RefreshDataSource();
                this.gridControl6.RefreshDataSource();
                this.SetAllWarningAppearance();
            };
            this.labelControl8.ForeColor = Color.Firebrick;
            Grid(this.gridControl2, this.gridView2, "gridControl2");
            Grid(this.gridControl3, this.gridView3, "gridControl3");
            Grid(this.gridControl4, this.gridView4, "gridControl4");
            Grid(this.gridControl6, this.gridView6, "gridControl6");
            var mappingTable = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            mappingTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            mappingTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            mappingTable.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            mappingTable.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            mappingTable.Controls.Add(Titled(this.labelControl4, "Mines", this.gridControl2), 0, 0);
            mappingTable.Controls.Add(Titled(this.labelControl5, "Levels", this.gridControl3), 1, 0);
            mappingTable.Controls.Add(Titled(this.labelControl6, "Groups", this.gridControl4), 0, 1);
            mappingTable.Controls.Add(Titled(this.labelControl7, "Recorded By (users)", this.gridControl6), 1, 1);
            this.tabPageMapping.Text = "3. Mappings";
            this.tabPageMapping.Controls.Add(mappingTable);
            this.tabPageMapping.Controls.Add(Strip(this.simpleButton2, this.simpleButton13, this.labelControl8));
            //
            // tabPageChanges: how many rows each decision covers.
            //
            this.labelControl9.Text = "Rows by the action chosen on the Review tab. Process saves the rows marked Import; Save All saves every row.";
            this.labelControl19.Text = "To import:";
            this.labelControl21.Text = "To ignore:";
            this.labelControl23.Text = "Undecided:";
            this.labelControl10.ForeColor = Color.Firebrick;
            this.simpleButton12.Text = "Close";
            this.simpleButton12.Click += (s, e) => this.Close();
            var changesTable = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(8) };
            changesTable.Controls.AddRange(new Control[] { this.labelControl19, this.labelControl20, this.labelControl21, this.labelControl22, this.labelControl23, this.labelControl24 });
            this.tabPageChanges.Text = "4. Changes";
            this.tabPageChanges.Controls.Add(Strip(this.simpleButton12));
            this.tabPageChanges.Controls.Add(Strip(this.labelControl10));
            this.tabPageChanges.Controls.Add(changesTable);
            this.tabPageChanges.Controls.Add(Strip(this.labelControl9));
            //
            // tabPageConflict: selecting it compares the import with the stored stations again.
            //
            this.labelControl25.Text = "Compare Again reloads the stored stations and compares the imported rows with them again (selecting this tab does so once after a file is opened).";
            this.labelControl26.Text = "A station with the same name in the same mine but other values is a Conflict: Import updates it, Ignore keeps the stored values.";
            this.simpleButton10.Text = "Compare Again";
            this.simpleButton10.Click += async (s, e) => await this.ProcessSelectedTabLoad(true);
            this.tabPageConflict.Text = "5. Compare";
            this.tabPageConflict.Controls.Add(Strip(this.simpleButton10));
            this.tabPageConflict.Controls.Add(Strip(this.labelControl26));
            this.tabPageConflict.Controls.Add(Strip(this.labelControl25));
            //
            // xtraTabControl1
            //
            this.xtraTabControl1.Dock = DockStyle.Fill;
            this.xtraTabControl1.TabPages.AddRange(new TabPage[] { this.tabPageFile, this.uiDuplicateGroupPage, this.tabPageMapping, this.tabPageChanges, this.tabPageConflict });
            this.xtraTabControl1.SelectedPageChanged += new TabPageChangedEventHandler(this.HandleTabPageSelectionEvent);
            //
            // xtraTabControl2: the counts of the last comparison, and the steps.
            //
            this.labelControl11.Text = "New stations:";
            this.labelControl13.Text = "Duplicates:";
            this.labelControl15.Text = "Conflicts:";
            this.labelControl17.Text = "Ignored rows:";
            var summaryTable = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 8, Padding = new Padding(8) };
            summaryTable.Controls.AddRange(new Control[] { this.labelControl11, this.labelControl12, this.labelControl13, this.labelControl14, this.labelControl15, this.labelControl16, this.labelControl17, this.labelControl18 });
            this.xtraTabPage1.Text = "Summary";
            this.xtraTabPage1.Controls.Add(summaryTable);
            this.labelControl27.Text = "1. Open station files (.xlsx) made from the station template.";
            this.labelControl28.Text = "2. Choose the stored mine, level, group and user for each imported name on the Mappings tab.";
            this.labelControl29.Text = "3. Accept, then choose Import or Ignore for each row on the Review tab.";
            this.labelControl30.Text = "4. Process saves the rows marked Import; Save All saves every row.";
            this.labelControl31.Text = "Rows are matched with stored stations by mine and station name.";
            this.labelControl32.Text = "A match with the same values is a Duplicate; one with other values is a Conflict.";
            var help = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(4), AutoScroll = true };
            help.Controls.AddRange(new Control[] { this.labelControl27, this.labelControl28, this.labelControl29, this.labelControl30, this.labelControl31, this.labelControl32 });
            this.xtraTabPage2.Text = "Help";
            this.xtraTabPage2.Controls.Add(help);
            this.xtraTabControl2.Dock = DockStyle.Bottom;
            this.xtraTabControl2.Height = 130;
            this.xtraTabControl2.TabPages.AddRange(new TabPage[] { this.xtraTabPage1, this.xtraTabPage2 });
            //
            // VentsimNoteStationImporter
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1100, 650);
            this.Controls.Add(this.xtraTabControl1);
            this.Controls.Add(this.xtraTabControl2);
            this.Name = "VentsimNoteStationImporter";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Import Stations";
            ((ISupportInitialize)this.gridControl1).EndInit();
            ((ISupportInitialize)this.reviewGridControl).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
