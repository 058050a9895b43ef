/*
 * A DevExpress grid view shows per-device marking-code balance rows and lets the user turn
 * watching on or off for each device and GTIN pair, along with a minimum-remaining threshold. The
 * view does not load, save or export data itself: refresh, export and watch edits go out as events
 * for its owner to handle. BindRows copies incoming rows into the binding source while a flag
 * mutes the cell-change handler, then re-evaluates whether the Excel button is enabled. Grid
 * handlers gate editing of the threshold, turn watch edits into DeviceGtinWatchUpdate events and
 * translate status codes into display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraPrinting;
using SimplePacking.Model.Common.Services.HonestSign.DeviceBalances;
using SimplePacking.View.Base;
using SimplePacking.View.Editor.HonestSign.DeviceBalances;

namespace SimplePacking.View.Editor.Impl.HonestSign.DeviceBalances
{
    internal class DeviceMarkingCodesBalanceView : UserControlViewBase, IDeviceMarkingCodesBalanceView,
        IViewAsync
    {
        private LayoutControl layoutControl;
        private LayoutControlGroup Root;
        private LayoutControlGroup layoutControlGroupActions;
        private SimpleButton simpleButtonRefresh;
        private SimpleButton simpleButtonExportExcel;
        private LayoutControlItem layoutControlItemRefresh;
        private LayoutControlItem layoutControlItemExportExcel;
        private LayoutControlItem layoutControlItemGrid;
        private GridControl gridControl;
        private GridView gridView;
        private BindingSource bindingSource;
        private GridColumn colDeviceName;
        private GridColumn colDeviceCode;
        private GridColumn colGtin;
        private GridColumn colProductName;
        private GridColumn colRemaining;
        private GridColumn colExpiringSoon;
        private GridColumn colWatchEnabled;
        private GridColumn colMinRemaining;
        private GridColumn colCapturedAt;
        private GridColumn colStatus;
        private RepositoryItemCheckEdit repositoryItemWatch;
        private RepositoryItemSpinEdit repositoryItemMinRemaining;
        private IContainer components;

        /// <summary>
        /// True only while BindRows is rebinding, so that cell-change notifications raised by the
        /// rebind do not reach WatchSettingsChanged as if the user had edited them.
        /// </summary>
        private bool _suppressWatchEvent;

        public event EventHandler RefreshClick;
        public event EventHandler ExportToExcelClick;
        public event EventHandler<DeviceGtinWatchUpdate> WatchSettingsChanged;

        public DeviceMarkingCodesBalanceView(IUserControlView userControlView) : base(userControlView)
        {
            InitializeComponent();
            LocalizeComponents();
            UpdateExportButton();
        }

        /// <summary>
        /// Exists for the designer only; at runtime it throws, so real instances must be built
        /// through the IUserControlView constructor.
        /// </summary>
        public DeviceMarkingCodesBalanceView()
        {
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                throw new InvalidOperationException();
            }

            InitializeComponent();
            LocalizeComponents();
            UpdateExportButton();
        }

        public bool HasRows
        {
            get
            {
                // The designer sets the data source to a type rather than a list, so the cast
                // fails and a freshly built view reports no rows, leaving export disabled until
                // BindRows supplies a non-empty list.
                List<DeviceMarkingCodesBalanceRow> rows = bindingSource.DataSource as List<DeviceMarkingCodesBalanceRow>;
                return rows != null && rows.Count > 0;
            }
        }

        public void BindRows(IReadOnlyList<DeviceMarkingCodesBalanceRow> rows)
        {
            // The flag is raised before the data source changes, and the finally block clears it
            // even if binding throws.
            _suppressWatchEvent = true;
            try
            {
                // A null argument becomes an empty list, and ToList gives the binding source its
                // own List, which is the shape HasRows checks for.
                bindingSource.DataSource = rows != null ? rows.ToList() : new List<DeviceMarkingCodesBalanceRow>();
                gridControl.RefreshDataSource();
                UpdateExportButton();
            }
            finally
            {
                _suppressWatchEvent = false;
            }
        }

        /// <summary>
        /// Renders the grid's current contents as a landscape A4 document and writes it as an xlsx
        /// file to the path chosen by the caller; the printing system is disposed once the write
        /// finishes.
        /// </summary>
        public void ExportToExcel(string filePath)
        {
            using (PrintingSystem ps = new PrintingSystem())
            {
                PrintableComponentLink link = new PrintableComponentLink(ps);
                link.Component = gridControl;
                link.Landscape = true;
                link.PaperKind = PaperKind.A4;
                link.CreateDocument(false);
                link.ExportToXlsx(filePath);
            }
        }

        private void LocalizeComponents()
        {
            simpleButtonRefresh.Text = Resource.DeviceMarkingCodesBalance_ButtonRefresh;
            simpleButtonExportExcel.Text = Resource.DeviceMarkingCodesBalance_ButtonExcel;

            colDeviceName.Caption = Resource.DeviceMarkingCodesBalance_ColumnDeviceName;
            colDeviceCode.Caption = Resource.DeviceMarkingCodesBalance_ColumnDeviceCode;
            colGtin.Caption = Resource.DeviceMarkingCodesBalance_ColumnGtin;
            colProductName.Caption = Resource.GridColumnName_Product;
            colRemaining.Caption = Resource.DeviceMarkingCodesBalance_ColumnRemaining;
            colExpiringSoon.Caption = Resource.DeviceMarkingCodesBalance_ColumnExpiringSoon;
            colWatchEnabled.Caption = Resource.DeviceMarkingCodesBalance_ColumnWatch;
            colMinRemaining.Caption = Resource.DeviceMarkingCodesBalance_ColumnMinRemaining;
            colCapturedAt.Caption = Resource.DeviceMarkingCodesBalance_ColumnCapturedAt;
            colStatus.Caption = Resource.DeviceMarkingCodesBalance_ColumnStatus;
        }

        private void UpdateExportButton()
        {
            simpleButtonExportExcel.Enabled = HasRows;
        }

        private void SimpleButtonRefresh_Click(object sender, EventArgs e)
        {
            RefreshClick?.Invoke(this, EventArgs.Empty);
        }

        private void SimpleButtonExportExcel_Click(object sender, EventArgs e)
        {
            ExportToExcelClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cancels editing when no row is focused, and blocks the minimum-remaining cell unless
        /// that row is watched; editability of other columns comes from their AllowEdit settings.
        /// </summary>
        private void GridView_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DeviceMarkingCodesBalanceRow row = gridView.GetFocusedRow() as DeviceMarkingCodesBalanceRow;
            if (row == null)
            {
                e.Cancel = true;
                return;
            }

            if (gridView.FocusedColumn == colMinRemaining && !row.WatchEnabled)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Only edits to the watch flag or the threshold produce an update; changes made during
        /// BindRows are dropped.
        /// </summary>
        private void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (_suppressWatchEvent)
            {
                return;
            }

            if (e.Column != colWatchEnabled && e.Column != colMinRemaining)
            {
                return;
            }

            DeviceMarkingCodesBalanceRow row = gridView.GetRow(e.RowHandle) as DeviceMarkingCodesBalanceRow;
            if (row == null)
            {
                return;
            }

            // Unchecking watch zeroes the threshold before the event is raised. For example, a row
            // watched at 500 that is unchecked sends WatchEnabled false with MinRemaining 0, while
            // checking a row keeps its current threshold.
            if (e.Column == colWatchEnabled && !row.WatchEnabled)
            {
                row.MinRemaining = 0;
            }

            // Each accepted edit raises one update, keyed by the row's device code and GTIN and
            // carrying both watch values as they stand after the edit.
            WatchSettingsChanged?.Invoke(this, new DeviceGtinWatchUpdate()
            {
                DeviceCode = row.DeviceCode,
                Gtin = row.Gtin,
                WatchEnabled = row.WatchEnabled,
                MinRemaining = row.MinRemaining
            });
        }

        /// <summary>
        /// Only the status column is rewritten. Empty or null shows blank, and the three known
        /// codes map to localized text. A value starting with "error:" shows the remainder, so
        /// "error:timeout" displays "timeout". Any other value keeps the grid's default text.
        /// </summary>
        private void GridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column != colStatus)
            {
                return;
            }

            string status = e.Value as string;
            if (string.IsNullOrEmpty(status))
            {
                e.DisplayText = string.Empty;
                return;
            }

            if (string.Equals(status, "ordering", StringComparison.Ordinal))
            {
                e.DisplayText = Resource.DeviceMarkingCodesBalance_Status_Ordering;
                return;
            }

            if (string.Equals(status, "waiting_export", StringComparison.Ordinal))
            {
                e.DisplayText = Resource.DeviceMarkingCodesBalance_Status_WaitingExport;
                return;
            }

            if (string.Equals(status, "order_error", StringComparison.Ordinal))
            {
                e.DisplayText = Resource.DeviceMarkingCodesBalance_Status_OrderError;
                return;
            }

            if (status.StartsWith("error:", StringComparison.Ordinal))
            {
                e.DisplayText = status.Substring("error:".Length);
            }
        }

        /// <summary>
        /// Builds the layout and wires the click and grid handlers. Only the watch and threshold
        /// columns are editable, and the threshold spin editor accepts whole numbers from 0 to
        /// 2,000,000.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            layoutControl = new LayoutControl();
            simpleButtonRefresh = new SimpleButton();
            simpleButtonExportExcel = new SimpleButton();
            gridControl = new GridControl();
            bindingSource = new BindingSource(components);
            gridView = new GridView();
            colDeviceName = new GridColumn();
            colDeviceCode = new GridColumn();
            colGtin = new GridColumn();
            colProductName = new GridColumn();
            colRemaining = new GridColumn();
            colExpiringSoon = new GridColumn();
            colWatchEnabled = new GridColumn();
            colMinRemaining = new GridColumn();
            colCapturedAt = new GridColumn();
            colStatus = new GridColumn();
            repositoryItemWatch = new RepositoryItemCheckEdit();
            repositoryItemMinRemaining = new RepositoryItemSpinEdit();
            Root = new LayoutControlGroup();
            layoutControlGroupActions = new LayoutControlGroup();
            layoutControlItemRefresh = new LayoutControlItem();
            layoutControlItemExportExcel = new LayoutControlItem();
            layoutControlItemGrid = new LayoutControlItem();
            ((ISupportInitialize)layoutControl).BeginInit();
            layoutControl.SuspendLayout();
            ((ISupportInitialize)gridControl).BeginInit();
            ((ISupportInitialize)bindingSource).BeginInit();
            ((ISupportInitialize)gridView).BeginInit();
            ((ISupportInitialize)repositoryItemWatch).BeginInit();
            ((ISupportInitialize)repositoryItemMinRemaining).BeginInit();
            ((ISupportInitialize)Root).BeginInit();
            ((ISupportInitialize)layoutControlGroupActions).BeginInit();
            ((ISupportInitialize)layoutControlItemRefresh).BeginInit();
            ((ISupportInitialize)layoutControlItemExportExcel).BeginInit();
            ((ISupportInitialize)layoutControlItemGrid).BeginInit();
            SuspendLayout();
            // 
            // layoutControl
            // 
            layoutControl.Controls.Add(simpleButtonRefresh);
            layoutControl.Controls.Add(simpleButtonExportExcel);
            layoutControl.Controls.Add(gridControl);
            layoutControl.Dock = DockStyle.Fill;
            layoutControl.Location = new Point(0, 0);
            layoutControl.Name = "layoutControl";
            layoutControl.Root = Root;
            layoutControl.Size = new Size(1453, 939);
            layoutControl.TabIndex = 0;
            // 
            // simpleButtonRefresh
            // 
            simpleButtonRefresh.Location = new Point(24, 45);
            simpleButtonRefresh.Name = "simpleButtonRefresh";
            simpleButtonRefresh.Size = new Size(150, 36);
            simpleButtonRefresh.StyleController = layoutControl;
            simpleButtonRefresh.TabIndex = 4;
            simpleButtonRefresh.Click += SimpleButtonRefresh_Click;
            // 
            // simpleButtonExportExcel
            // 
            simpleButtonExportExcel.Location = new Point(190, 45);
            simpleButtonExportExcel.Name = "simpleButtonExportExcel";
            simpleButtonExportExcel.Size = new Size(180, 36);
            simpleButtonExportExcel.StyleController = layoutControl;
            simpleButtonExportExcel.TabIndex = 5;
            simpleButtonExportExcel.Click += SimpleButtonExportExcel_Click;
            // 
            // gridControl
            // 
            gridControl.DataSource = bindingSource;
            gridControl.Location = new Point(12, 97);
            gridControl.MainView = gridView;
            gridControl.Name = "gridControl";
            gridControl.RepositoryItems.AddRange(new RepositoryItem[] { repositoryItemWatch, repositoryItemMinRemaining });
            gridControl.Size = new Size(1429, 830);
            gridControl.TabIndex = 6;
            gridControl.ViewCollection.AddRange(new BaseView[] { gridView });
            // 
            // bindingSource
            // 
            bindingSource.DataSource = typeof(DeviceMarkingCodesBalanceRow);
            // 
            // gridView
            // 
            gridView.Columns.AddRange(new GridColumn[]
            {
                colDeviceName, colDeviceCode, colGtin, colProductName, colRemaining,
                colExpiringSoon, colWatchEnabled, colMinRemaining, colCapturedAt, colStatus
            });
            gridView.GridControl = gridControl;
            gridView.Name = "gridView";
            gridView.OptionsBehavior.Editable = true;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.ShowingEditor += GridView_ShowingEditor;
            gridView.CellValueChanged += GridView_CellValueChanged;
            gridView.CustomColumnDisplayText += GridView_CustomColumnDisplayText;
            // 
            // colDeviceName
            // 
            colDeviceName.FieldName = "DeviceName";
            colDeviceName.Name = "colDeviceName";
            colDeviceName.OptionsColumn.AllowEdit = false;
            colDeviceName.Visible = true;
            colDeviceName.VisibleIndex = 0;
            colDeviceName.Width = 140;
            // 
            // colDeviceCode
            // 
            colDeviceCode.FieldName = "DeviceCode";
            colDeviceCode.Name = "colDeviceCode";
            colDeviceCode.OptionsColumn.AllowEdit = false;
            colDeviceCode.Visible = true;
            colDeviceCode.VisibleIndex = 1;
            colDeviceCode.Width = 110;
            // 
            // colGtin
            // 
            colGtin.FieldName = "Gtin";
            colGtin.Name = "colGtin";
            colGtin.OptionsColumn.AllowEdit = false;
            colGtin.Visible = true;
            colGtin.VisibleIndex = 2;
            colGtin.Width = 130;
            // 
            // colProductName
            // 
            colProductName.FieldName = "ProductName";
            colProductName.Name = "colProductName";
            colProductName.OptionsColumn.AllowEdit = false;
            colProductName.Visible = true;
            colProductName.VisibleIndex = 3;
            colProductName.Width = 180;
            // 
            // colRemaining
            // 
            colRemaining.FieldName = "Remaining";
            colRemaining.Name = "colRemaining";
            colRemaining.OptionsColumn.AllowEdit = false;
            colRemaining.Visible = true;
            colRemaining.VisibleIndex = 4;
            colRemaining.Width = 80;
            // 
            // colExpiringSoon
            // 
            colExpiringSoon.FieldName = "ExpiringSoon";
            colExpiringSoon.Name = "colExpiringSoon";
            colExpiringSoon.OptionsColumn.AllowEdit = false;
            colExpiringSoon.Visible = true;
            colExpiringSoon.VisibleIndex = 5;
            colExpiringSoon.Width = 120;
            // 
            // repositoryItemWatch
            // 
            repositoryItemWatch.Name = "repositoryItemWatch";
            repositoryItemWatch.ValueChecked = true;
            repositoryItemWatch.ValueUnchecked = false;
            // 
            // colWatchEnabled
            // 
            colWatchEnabled.ColumnEdit = repositoryItemWatch;
            colWatchEnabled.FieldName = "WatchEnabled";
            colWatchEnabled.Name = "colWatchEnabled";
            colWatchEnabled.Visible = true;
            colWatchEnabled.VisibleIndex = 6;
            colWatchEnabled.Width = 120;
            // 
            // repositoryItemMinRemaining
            // 
            repositoryItemMinRemaining.Name = "repositoryItemMinRemaining";
            repositoryItemMinRemaining.MinValue = decimal.Zero;
            repositoryItemMinRemaining.MaxValue = new decimal(2000000);
            repositoryItemMinRemaining.IsFloatValue = false;
            // 
            // colMinRemaining
            // 
            colMinRemaining.ColumnEdit = repositoryItemMinRemaining;
            colMinRemaining.FieldName = "MinRemaining";
            colMinRemaining.Name = "colMinRemaining";
            colMinRemaining.Visible = true;
            colMinRemaining.VisibleIndex = 7;
            colMinRemaining.Width = 130;
            // 
            // colCapturedAt
            // 
            colCapturedAt.FieldName = "CapturedAt";
            colCapturedAt.Name = "colCapturedAt";
            colCapturedAt.OptionsColumn.AllowEdit = false;
            colCapturedAt.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            colCapturedAt.DisplayFormat.FormatType = FormatType.DateTime;
            colCapturedAt.Visible = true;
            colCapturedAt.VisibleIndex = 8;
            colCapturedAt.Width = 130;
            // 
            // colStatus
            // 
            colStatus.FieldName = "Status";
            colStatus.Name = "colStatus";
            colStatus.OptionsColumn.AllowEdit = false;
            colStatus.Visible = true;
            colStatus.VisibleIndex = 9;
            colStatus.Width = 180;
            // 
            // Root
            // 
            Root.EnableIndentsWithoutBorders = DefaultBoolean.True;
            Root.GroupBordersVisible = false;
            Root.Items.AddRange(new BaseLayoutItem[] { layoutControlGroupActions, layoutControlItemGrid });
            Root.Name = "Root";
            Root.Size = new Size(1453, 939);
            Root.TextVisible = false;
            // 
            // layoutControlGroupActions
            // 
            layoutControlGroupActions.Items.AddRange(new BaseLayoutItem[] { layoutControlItemRefresh, layoutControlItemExportExcel });
            layoutControlGroupActions.Location = new Point(0, 0);
            layoutControlGroupActions.Name = "layoutControlGroupActions";
            layoutControlGroupActions.Size = new Size(1433, 85);
            layoutControlGroupActions.TextVisible = false;
            // 
            // layoutControlItemRefresh
            // 
            layoutControlItemRefresh.Control = simpleButtonRefresh;
            layoutControlItemRefresh.Location = new Point(0, 0);
            layoutControlItemRefresh.Name = "layoutControlItemRefresh";
            layoutControlItemRefresh.Size = new Size(166, 42);
            layoutControlItemRefresh.TextVisible = false;
            // 
            // layoutControlItemExportExcel
            // 
            layoutControlItemExportExcel.Control = simpleButtonExportExcel;
            layoutControlItemExportExcel.Location = new Point(166, 0);
            layoutControlItemExportExcel.Name = "layoutControlItemExportExcel";
            layoutControlItemExportExcel.Size = new Size(1243, 42);
            layoutControlItemExportExcel.TextVisible = false;
            // 
            // layoutControlItemGrid
            // 
            layoutControlItemGrid.Control = gridControl;
            layoutControlItemGrid.Location = new Point(0, 85);
            layoutControlItemGrid.Name = "layoutControlItemGrid";
            layoutControlItemGrid.Size = new Size(1433, 834);
            layoutControlItemGrid.TextVisible = false;
            // 
            // DeviceMarkingCodesBalanceView
            // 
            AutoScaleDimensions = new SizeF(12f, 25f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(layoutControl);
            Name = "DeviceMarkingCodesBalanceView";
            Size = new Size(1453, 939);
            ((ISupportInitialize)layoutControl).EndInit();
            layoutControl.ResumeLayout(false);
            ((ISupportInitialize)gridControl).EndInit();
            ((ISupportInitialize)bindingSource).EndInit();
            ((ISupportInitialize)gridView).EndInit();
            ((ISupportInitialize)repositoryItemWatch).EndInit();
            ((ISupportInitialize)repositoryItemMinRemaining).EndInit();
            ((ISupportInitialize)Root).EndInit();
            ((ISupportInitialize)layoutControlGroupActions).EndInit();
            ((ISupportInitialize)layoutControlItemRefresh).EndInit();
            ((ISupportInitialize)layoutControlItemExportExcel).EndInit();
            ((ISupportInitialize)layoutControlItemGrid).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Disposing the components container also releases the binding source created with it, and
        /// the base class then finishes disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
