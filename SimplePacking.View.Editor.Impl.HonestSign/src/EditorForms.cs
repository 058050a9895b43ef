/*
 * Builds three WinForms dialogs on one shared two-column table layout, with captions in a fixed
 * 200-pixel column and controls in the rest. The dialogs only hold controls and raise events.
 * Presenters behind the view interfaces read and write their properties, bind arrays or lists to
 * the grids, and react to events such as Create, SendDocument or Select. The production task
 * dialog keeps the array its grid is bound to, so that a plan cell edit can report its item. The
 * circulation document dialog keeps its own list of controls showing an error, so HasErrors can
 * answer without querying the ErrorProvider.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.Vetis.Models;
using SimplePacking.Model.Services.License;
using SimplePacking.View.Base;
using SimplePacking.View.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.View.Editor.ProductionTasks;

namespace SimplePacking.View.Editor.Impl.HonestSign
{
    /// <summary>
    /// Rows of a caption and a control, and a grid filling the rest.
    /// </summary>
    internal static class FormLayout
    {
        /// <summary>
        /// Sets the form's client size, centres the form on screen, and docks a padded, scrollable
        /// two-column table over it. Column 0 stays 200 pixels wide for captions, and column 1
        /// takes all the remaining width. Callers then add rows through Row.
        /// </summary>
        public static TableLayoutPanel Table(Form form, Size size)
        {
            form.ClientSize = size;
            form.StartPosition = FormStartPosition.CenterScreen;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            form.Controls.Add(table);
            return table;
        }

        /// <summary>
        /// Places the control at row index RowCount and then increments RowCount, so rows appear in
        /// the order of the calls. With a caption, a label goes in column 0 and the control in
        /// column 1. With a null caption, the control starts in column 0 and spans both columns.
        /// For example, Row(table, null, grid, SizeType.Percent, 100) gives the grid a full-width
        /// row that takes the height left over by the auto-sized rows.
        /// </summary>
        public static T Row<T>(TableLayoutPanel table, string caption, T control, SizeType sizeType = SizeType.AutoSize, float height = 0) where T : Control
        {
            table.RowStyles.Add(new RowStyle(sizeType, height));
            // Buttons stay undocked so the Anchor that callers set decides where they sit; every
            // other control fills its cell.
            control.Dock = control is Button ? DockStyle.None : DockStyle.Fill;
            if (caption != null)
                table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
            table.Controls.Add(control, caption == null ? 0 : 1, table.RowCount);
            if (caption == null)
                table.SetColumnSpan(control, 2);
            table.RowCount++;
            return control;
        }

        /// <summary>
        /// Columns must be added by hand because nothing is generated from the bound type, users
        /// cannot append blank rows, and row headers are hidden.
        /// </summary>
        public static DataGridView Grid() => new DataGridView { AutoGenerateColumns = false, AllowUserToAddRows = false, RowHeadersVisible = false, Height = 160 };

        /// <summary>
        /// Builds a text column bound by property name; it is read-only and 150 pixels wide unless
        /// the caller says otherwise.
        /// </summary>
        public static DataGridViewTextBoxColumn Column(string property, string caption, bool readOnly = true, int width = 150)
            => new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = caption, ReadOnly = readOnly, Width = width };
    }

    /// <summary>
    /// The production task dialog: device, name, weight tolerance and the plan per product.
    /// </summary>
    internal class ProductionTaskCreationForm : FormViewBase, IProductionTaskCreationView
    {
        private readonly ComboBox _devices = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox _displayName = new TextBox();
        private readonly NumericUpDown _tolerance = new NumericUpDown { DecimalPlaces = 1, Maximum = 100 };
        private readonly DataGridView _items = FormLayout.Grid();
        private readonly Button _create = new Button { AutoSize = true };
        /// <summary>
        /// Holds the array last passed to SetItems, and the grid is bound to this same array, so a
        /// grid row index is also an index into it. It starts empty, so GetItems returns an empty
        /// array before SetItems is called.
        /// </summary>
        private ProductionTaskCreationItem[] _bound = new ProductionTaskCreationItem[0];
        /// <summary>
        /// This flag is true only while PlanQtyChanged handlers run, and GetItems checks it.
        /// </summary>
        private bool _raisingPlanQtyChanged;

        public event EventHandler Create;
        public event EventHandler<ProductionTaskPlanQtyChangedEventArgs> PlanQtyChanged;

        public ProductionTaskCreationForm()
        {
            var table = FormLayout.Table(this, new Size(720, 480));
            FormLayout.Row(table, Resource.ProductionTask_Device, _devices);
            FormLayout.Row(table, Resource.ProductionTask_Name, _displayName);
            FormLayout.Row(table, Resource.ProductionTask_Tolerance, _tolerance);
            _devices.DisplayMember = nameof(Device.Name);
            // Only the plan column is editable; product, GTIN and unit are shown read-only.
            _items.Columns.AddRange(FormLayout.Column(nameof(ProductionTaskCreationItem.ProductName), Resource.GridColumnName_Product, width: 260),
                FormLayout.Column(nameof(ProductionTaskCreationItem.Gtin), "GTIN", width: 130),
                FormLayout.Column(nameof(ProductionTaskCreationItem.UnitDisplayName), Resource.ProductionTask_Unit, width: 60),
                FormLayout.Column(nameof(ProductionTaskCreationItem.PlanQty), Resource.ProductionTask_Plan, readOnly: false, width: 100));
            // A row index below 0 means a header cell rather than a data row, and it raises
            // nothing.
            _items.CellValueChanged += (s, e) =>
            {
                if (e.RowIndex < 0)
                    return;
                // The edit is being committed: EndEdit in GetItems would raise this event again.
                _raisingPlanQtyChanged = true;
                // The row index picks the item from _bound, the array the grid is bound to.
                PlanQtyChanged?.Invoke(this, new ProductionTaskPlanQtyChangedEventArgs(_bound[e.RowIndex]));
                _raisingPlanQtyChanged = false;
            };
            // The grid gets the height left under the three auto-sized field rows.
            FormLayout.Row(table, null, _items, SizeType.Percent, 100);
            FormLayout.Row(table, null, _create).Anchor = AnchorStyles.Right | AnchorStyles.Top;
            _create.Click += (s, e) => Create?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This is null when nothing is selected or when the selected item is not a Device.
        /// </summary>
        public Device SelectedDevice => _devices.SelectedItem as Device;
        public string DisplayName { get => _displayName.Text; set => _displayName.Text = value; }
        /// <summary>
        /// The spinner allows 0 to 100 with one decimal place, and setting a value outside that
        /// range makes NumericUpDown throw.
        /// </summary>
        public decimal WeightTolerancePercent { get => _tolerance.Value; set => _tolerance.Value = value; }

        public void SetDevices(Device[] devices) => _devices.DataSource = devices;
        public void SetSelectedDevice(Device device) => _devices.SelectedItem = device;
        public void SetDeviceSelectionEnabled(bool enabled) => _devices.Enabled = enabled;

        /// <summary>
        /// The same array is stored and bound, so cell edits land in the objects that GetItems
        /// later returns.
        /// </summary>
        public void SetItems(ProductionTaskCreationItem[] items)
        {
            _bound = items;
            _items.DataSource = items;
        }

        public void SetCreateEnabled(bool enabled) => _create.Enabled = enabled;
        public void SetCreateButtonText(string text) => _create.Text = text;
        public void SetTitle(string text) => Text = text;

        /// <summary>
        /// Commits a cell still being edited, so a typed plan quantity reaches its item before the
        /// array is returned. The commit is skipped while a PlanQtyChanged handler is running.
        /// </summary>
        public ProductionTaskCreationItem[] GetItems()
        {
            if (!_raisingPlanQtyChanged)
                _items.EndEdit();
            return _bound;
        }
    }

    /// <summary>
    /// The dialog of a document putting goods into circulation.
    /// </summary>
    internal class PuttingIntoCirculationAddDocumentForm : FormViewBase, IPuttingIntoCirculationAddDocumentFormView
    {
        private readonly TextBox _producerInn = new TextBox();
        private readonly TextBox _ownerInn = new TextBox();
        private readonly TextBox _participantInn = new TextBox();
        /// <summary>
        /// The production type list offers two fixed codes, and the ProductionType property reads
        /// the selected string, which is null while none is chosen.
        /// </summary>
        private readonly ComboBox _productionType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Items = { "OWN_PRODUCTION", "CONTRACT_PRODUCTION" } };
        private readonly DateTimePicker _productionDate = new DateTimePicker { Format = DateTimePickerFormat.Short };
        private readonly TextBox _tnVed = new TextBox();
        private readonly TextBox _vsdNumber = new TextBox();
        private readonly Label _vsdHint = new Label { AutoSize = true, ForeColor = Color.DimGray };
        private readonly DataGridView _certificates = FormLayout.Grid();
        private readonly DataGridView _licences = FormLayout.Grid();
        /// <summary>
        /// This panel holds the licence grid, its buttons and its title, and DisplayFieldForWater
        /// shows or hides all of them together.
        /// </summary>
        private readonly Panel _water = new Panel { Height = 200 };
        private readonly ErrorProvider _errors = new ErrorProvider();
        /// <summary>
        /// Certificate type cells store the type's Code in CertificateType and show its
        /// DisplayName. Their choices are reloaded from CertificateTypes on each
        /// RefreshCertificatesGrid.
        /// </summary>
        private readonly DataGridViewComboBoxColumn _certificateType = new DataGridViewComboBoxColumn
            { DataPropertyName = nameof(CertificateDocumentData.CertificateType), HeaderText = Resource.PuttingIntoCirculation_Certificates, Width = 220, ValueMember = nameof(CertificateType.Code), DisplayMember = nameof(CertificateType.DisplayName) };
        /// <summary>
        /// Lists each control currently marked with an error, each at most once. HasErrors is true
        /// while the list is not empty.
        /// </summary>
        private readonly List<Control> _inError = new List<Control>();
        /// <summary>
        /// This flag is true while the ProductionDate setter changes the picker, so a change made
        /// in code raises no ProductionDateChanged.
        /// </summary>
        private bool _settingProductionDate;

        public event EventHandler AddCertificate;
        public event EventHandler DeleteCertificate;
        public event EventHandler AddLicence;
        public event EventHandler DeleteLicence;
        public event EventHandler SendDocument;
        public event EventHandler SelectVsd;
        public event EventHandler ProductionDateChanged;
        public event EventHandler Interacted;

        public PuttingIntoCirculationAddDocumentForm()
        {
            Text = Resource.PuttingIntoCirculation_Caption;
            var table = FormLayout.Table(this, new Size(760, 720));
            FormLayout.Row(table, Resource.PuttingIntoCirculation_ProducerInn, _producerInn);
            FormLayout.Row(table, Resource.PuttingIntoCirculation_OwnerInn, _ownerInn);
            FormLayout.Row(table, Resource.PuttingIntoCirculation_ParticipantInn, _participantInn);
            FormLayout.Row(table, Resource.PuttingIntoCirculation_ProductionType, _productionType);
            FormLayout.Row(table, Resource.PuttingIntoCirculation_ProductionDate, _productionDate);
            FormLayout.Row(table, Resource.PuttingIntoCirculation_TnVed, _tnVed);
            var vsd = new Button { Text = "…", Width = 32, Dock = DockStyle.Right };
            vsd.Click += (s, e) => SelectVsd?.Invoke(this, EventArgs.Empty);
            // The panel is as tall as the text box, so the VSD row stays one line high with the
            // "…" button docked at its right.
            var vsdPanel = new Panel { Height = _vsdNumber.Height };
            vsdPanel.Controls.Add(_vsdNumber);
            vsdPanel.Controls.Add(vsd);
            _vsdNumber.Dock = DockStyle.Fill;
            FormLayout.Row(table, Resource.PuttingIntoCirculation_Vsd, vsdPanel);
            // The hint label spans both columns directly under the VSD field.
            FormLayout.Row(table, null, _vsdHint);
            _certificates.Columns.AddRange(_certificateType,
                FormLayout.Column(nameof(CertificateDocumentData.CertificateNumber), "№", false, 160),
                FormLayout.Column(nameof(CertificateDocumentData.CertificateDate), Resource.PuttingIntoCirculation_CertificateDate, false, 120),
                FormLayout.Column(nameof(CertificateDocumentData.WellNumber), Resource.PuttingIntoCirculation_WellNumber, false, 120));
            // The Add and Delete buttons sit in the caption row, and the certificate grid follows
            // in its own full-width row.
            FormLayout.Row(table, Resource.PuttingIntoCirculation_Certificates, Buttons(() => AddCertificate, () => DeleteCertificate));
            FormLayout.Row(table, null, _certificates);
            _licences.Columns.AddRange(FormLayout.Column(nameof(Licence.LicenceNumber), "№", false, 200),
                FormLayout.Column(nameof(Licence.LicenceDate), Resource.PuttingIntoCirculation_LicenceDate, false, 120));
            // Inside the licence panel, the grid fills whatever space the two top-docked controls
            // leave.
            _licences.Dock = DockStyle.Fill;
            var licencesButtons = Buttons(() => AddLicence, () => DeleteLicence);
            licencesButtons.Dock = DockStyle.Top;
            _water.Controls.Add(_licences);
            _water.Controls.Add(licencesButtons);
            // Added last, the title docks first and so sits above the buttons.
            _water.Controls.Add(new Label { Text = Resource.PuttingIntoCirculation_Licences, Dock = DockStyle.Top });
            FormLayout.Row(table, null, _water);
            var send = FormLayout.Row(table, null, new Button { Text = Resource.PuttingIntoCirculation_Send, AutoSize = true });
            send.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            send.Click += (s, e) => SendDocument?.Invoke(this, EventArgs.Empty);
            // Only changes made by the user or by the picker itself reach ProductionDateChanged.
            _productionDate.ValueChanged += (s, e) =>
            {
                if (!_settingProductionDate)
                    ProductionDateChanged?.Invoke(this, EventArgs.Empty);
            };
            // As the fields, a grid's error goes when one of its cells is edited.
            _certificates.CellValueChanged += (s, e) => ClearError(_certificates);
            _licences.CellValueChanged += (s, e) => ClearError(_licences);
            // For each of the five text fields, a key press raises Interacted and any text change
            // clears that field's own error.
            foreach (var control in new Control[] { _producerInn, _ownerInn, _participantInn, _tnVed, _vsdNumber })
            {
                control.KeyPress += (s, e) => Interacted?.Invoke(this, EventArgs.Empty);
                // As an editor's error text, a field's error goes when the field changes.
                control.TextChanged += (s, e) => ClearError(control);
            }
        }

        /// <summary>
        /// Takes getters of the events rather than their handlers, so handlers subscribed after the
        /// constructor still run on click.
        /// </summary>
        private FlowLayoutPanel Buttons(Func<EventHandler> add, Func<EventHandler> delete)
        {
            var panel = new FlowLayoutPanel { AutoSize = true };
            var addButton = new Button { Text = Resource.PuttingIntoCirculation_Add, AutoSize = true };
            var deleteButton = new Button { Text = Resource.PuttingIntoCirculation_Delete, AutoSize = true };
            addButton.Click += (s, e) => add()?.Invoke(this, EventArgs.Empty);
            deleteButton.Click += (s, e) => delete()?.Invoke(this, EventArgs.Empty);
            panel.Controls.AddRange(new Control[] { addButton, deleteButton });
            return panel;
        }

        public string FormCaption { set => Text = value; }
        public string ProducerINN { get => _producerInn.Text; set => _producerInn.Text = value; }
        public string OwnerINN { get => _ownerInn.Text; set => _ownerInn.Text = value; }
        public string ParticipantINN { get => _participantInn.Text; set => _participantInn.Text = value; }
        public string ProductionType { get => _productionType.SelectedItem as string; set => _productionType.SelectedItem = value; }
        public string TnVed { get => _tnVed.Text; set => _tnVed.Text = value; }
        public string VsdNumber { get => _vsdNumber.Text; set => _vsdNumber.Text = value; }
        public string VsdHint { set => _vsdHint.Text = value; }

        public DateTime ProductionDate
        {
            // The getter drops the time of day.
            get => _productionDate.Value.Date;
            set
            {
                _settingProductionDate = true;
                // A year of 1 or less, which is how DateTime.MinValue marks an unset date, shows
                // today instead, because that value lies below the picker's minimum date.
                _productionDate.Value = value.Year <= 1 ? DateTime.Today : value;
                _settingProductionDate = false;
            }
        }

        /// <summary>
        /// Presenters edit these lists directly. The grids show copies taken at refresh, so added
        /// or removed entries appear only after the matching Refresh call.
        /// </summary>
        public List<CertificateDocumentData> Certificates { get; } = new List<CertificateDocumentData>();
        public List<Licence> Licences { get; } = new List<Licence>();
        public List<CertificateType> CertificateTypes { get; } = new List<CertificateType>();
        public bool HasErrors => _inError.Count > 0;

        /// <summary>
        /// This is null when the grid has no current row.
        /// </summary>
        public CertificateDocumentData? GetSelectedCertificate() => _certificates.CurrentRow?.DataBoundItem as CertificateDocumentData;
        public Licence? GetSelectedLicence() => _licences.CurrentRow?.DataBoundItem as Licence;

        /// <summary>
        /// Reloads the type choices before the rows, so the combo cells can find their codes when
        /// the rows bind. Setting the data source to null first forces the grid to drop the old
        /// binding.
        /// </summary>
        public void RefreshCertificatesGrid()
        {
            ClearError(_certificates);
            _certificateType.DataSource = CertificateTypes.ToList();
            _certificates.DataSource = null;
            _certificates.DataSource = Certificates.ToList();
        }

        public void RefreshLicencesGrid()
        {
            ClearError(_licences);
            _licences.DataSource = null;
            _licences.DataSource = Licences.ToList();
        }

        public void DisplayFieldForWater(bool visible) => _water.Visible = visible;
        public void ProducerINNSetError(string error) => SetError(_producerInn, error);
        public void OwnerINNSetError(string error) => SetError(_ownerInn, error);
        public void ParticipantINNSetError(string error) => SetError(_participantInn, error);
        public void TnVedSetError(string error) => SetError(_tnVed, error);
        public void VsdNumberSetError(string error) => SetError(_vsdNumber, error);
        public void CertificatesSetError(string error) => SetError(_certificates, error);
        /// <summary>
        /// The licence grid carries the error, even though the whole panel holds the licences.
        /// </summary>
        public void WaterSetError(string error) => SetError(_licences, error);

        /// <summary>
        /// Blanks the error text on every marked control, then empties the list, so HasErrors
        /// becomes false.
        /// </summary>
        public void ClearErrors()
        {
            _inError.ForEach(c => _errors.SetError(c, string.Empty));
            _inError.Clear();
        }

        /// <summary>
        /// Works even on a control that carries no error; the removal then does nothing.
        /// </summary>
        private void ClearError(Control control)
        {
            _errors.SetError(control, string.Empty);
            _inError.Remove(control);
        }

        /// <summary>
        /// A second error on the same control replaces its text without adding a duplicate to the
        /// list.
        /// </summary>
        private void SetError(Control control, string error)
        {
            _errors.SetError(control, error);
            if (!_inError.Contains(control))
                _inError.Add(control);
        }

        public override System.Threading.Tasks.Task ShowAsync()
        {
            // Binds both grids before the form shows, so lists filled before this call appear.
            RefreshCertificatesGrid();
            RefreshLicencesGrid();
            return base.ShowAsync();
        }
    }

    /// <summary>
    /// The list of received VSDs.
    /// </summary>
    internal class VetDocumentSelectForm : FormViewBase, IVetDocumentSelectView
    {
        private readonly DataGridView _documents = FormLayout.Grid();

        public event EventHandler Select;

        public VetDocumentSelectForm()
        {
            Text = Resource.Vsd_Title;
            var table = FormLayout.Table(this, new Size(760, 400));
            // Full-row selection makes the current row the chosen document.
            _documents.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _documents.Columns.AddRange(FormLayout.Column(nameof(VetDocumentInfo.Uuid), "UUID", width: 280),
                FormLayout.Column(nameof(VetDocumentInfo.ProductName), Resource.GridColumnName_Product, width: 220),
                FormLayout.Column(nameof(VetDocumentInfo.ProductionDate), Resource.PuttingIntoCirculation_ProductionDate, width: 110),
                FormLayout.Column(nameof(VetDocumentInfo.ExpiryDate), Resource.Vsd_ExpiryDate, width: 110));
            FormLayout.Row(table, null, _documents, SizeType.Percent, 100);
            var select = FormLayout.Row(table, null, new Button { Text = Resource.Vsd_Select, AutoSize = true });
            select.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            select.Click += (s, e) => Select?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This is null while no row is current.
        /// </summary>
        public VetDocumentInfo? SelectedDocument => _documents.CurrentRow?.DataBoundItem as VetDocumentInfo;

        /// <summary>
        /// The grid is bound to a copy of the given documents.
        /// </summary>
        public void SetDocuments(IReadOnlyList<VetDocumentInfo> documents) => _documents.DataSource = documents.ToList();
    }
}
