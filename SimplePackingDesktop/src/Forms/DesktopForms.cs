/*
 * Windows Forms views of the desktop station, built in code. MainForm gets its services from the
 * container. Its Exchange item asks the presenter factory for an exchange presenter and runs it.
 * Its two packing-list items read the aggregation tree, map it to box or pallet rows for the
 * current project and pass those rows to the preview service. ExchangeForm and
 * ExchangeSettingsForm hold no logic: their buttons raise events, and their data is read and
 * written through properties by whatever subscribes.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SimplePacking.Model.Common.Services.Aggregation;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.OperatorWorkplace.Services.Packing;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.OperatorWorkplace.Exchange;
using SimplePacking.View.Base;
using SimplePacking.View.OperatorWorkplace.Exchange;
using SimplePacking.View.OperatorWorkplace.Settings;

namespace SimplePackingDesktop.Forms
{
    /// <summary>
    /// The main window: its menu opens the exchange and the packing lists of the aggregation tree.
    /// </summary>
    internal class MainForm : Form
    {
        private readonly IPresentersFactory _presentersFactory;
        private readonly IAggregationService _aggregationService;
        private readonly IWorkStatusPrintMapper _mapper;
        private readonly IPackingListPreviewService _previewService;
        private readonly ICurrentProjectService _currentProjectService;

        public MainForm(IPresentersFactory presentersFactory, IAggregationService aggregationService, IWorkStatusPrintMapper mapper,
            IPackingListPreviewService previewService, ICurrentProjectService currentProjectService)
        {
            _presentersFactory = presentersFactory;
            _aggregationService = aggregationService;
            _mapper = mapper;
            _previewService = previewService;
            _currentProjectService = currentProjectService;
            Text = Resource.MainWindow_Title;
            Size = new Size(1024, 700);
            StartPosition = FormStartPosition.CenterScreen;
            var packingList = new ToolStripMenuItem(Resource.Menu_PackingList);
            // PreviewAsync is async void, so the click handler returns at once while the tree
            // loads.
            packingList.DropDownItems.Add(Resource.Menu_BoxPackingList, null, (s, e) => PreviewAsync(pallets: false));
            packingList.DropDownItems.Add(Resource.Menu_PalletPackingList, null, (s, e) => PreviewAsync(pallets: true));
            var menu = new MenuStrip();
            // A presenter is requested from the factory on every click, and the form keeps no
            // reference to it.
            menu.Items.Add(new ToolStripMenuItem(Resource.Menu_Exchange, null, async (s, e) => await _presentersFactory.CreatePresenter<IExchangePresenter>().RunAsync()));
            menu.Items.Add(packingList);
            // MainMenuStrip only marks the strip as the form's main menu; it must also be in
            // Controls to be drawn.
            MainMenuStrip = menu;
            Controls.Add(menu);
        }

        /// <summary>
        /// The preview's refusals (nothing to show, no template, no template file) are shown as
        /// messages.
        /// </summary>
        internal async void PreviewAsync(bool pallets)
        {
            // The tree is always read in aggregation-tree mode, whatever the station packs in, and
            // the read cannot be cancelled. It sits outside the try, so only the mapping and
            // preview steps below can end in the warning message.
            var tree = await _aggregationService.GetTreeDtoAsync(PackingMode.AggregationTree.ToAggregationMode(), CancellationToken.None);
            var project = _currentProjectService.Project;
            try
            {
                // true maps and previews pallets; false maps and previews boxes. Both calls get
                // the same project.
                if (pallets)
                    _previewService.PreviewPallets(_mapper.MapPallets(tree, project), project);
                else
                    _previewService.PreviewBoxes(_mapper.MapBoxes(tree, project), project);
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException becomes a message. Its text is shown as a warning
                // owned by this form, with the packing-list menu caption as the title.
                MessageBox.Show(this, ex.Message, Resource.Menu_PackingList, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }

    /// <summary>
    /// The exchange window.
    /// </summary>
    internal class ExchangeForm : FormViewBase, IExchangeView
    {
        /// <summary>
        /// Empty until ShowLastExchange fills it.
        /// </summary>
        private readonly Label _lastExchange = new Label { AutoSize = true, Location = new Point(16, 16) };

        public event EventHandler Settings;
        public event EventHandler Sync;

        public ExchangeForm()
        {
            Text = Resource.Exchange_Title;
            ClientSize = new Size(420, 110);
            StartPosition = FormStartPosition.CenterParent;
            var sync = new Button { Text = Resource.Exchange_Sync, AutoSize = true, Location = new Point(16, 56) };
            var settings = new Button { Text = Resource.Exchange_Settings, AutoSize = true, Location = new Point(220, 56) };
            // The null-conditional call makes a click with no subscriber do nothing.
            sync.Click += (s, e) => Sync?.Invoke(this, EventArgs.Empty);
            settings.Click += (s, e) => Settings?.Invoke(this, EventArgs.Empty);
            Controls.AddRange(new Control[] { _lastExchange, sync, settings });
        }

        /// <summary>
        /// The UTC time is converted to local time and then formatted with the current culture's
        /// short "g" pattern. For example, 14:30 UTC shows as 17:30 on a UTC+3 machine. Null shows
        /// the "never" text instead.
        /// </summary>
        public void ShowLastExchange(DateTime? lastExchangeUtc)
            => _lastExchange.Text = string.Format(Resource.Exchange_LastExchange,
                lastExchangeUtc.HasValue ? lastExchangeUtc.Value.ToLocalTime().ToString("g") : Resource.Exchange_Never);
    }

    /// <summary>
    /// The exchange settings dialog.
    /// </summary>
    internal class ExchangeSettingsForm : FormViewBase, IExchangeSettingsView
    {
        /// <summary>
        /// Both radio buttons sit directly on the form, so Windows Forms keeps them mutually
        /// exclusive when the user clicks.
        /// </summary>
        private readonly RadioButton _flashDrive = new RadioButton { Text = Resource.ExchangeSettings_FlashDrive, AutoSize = true, Location = new Point(16, 16) };
        private readonly RadioButton _fileSystem = new RadioButton { Text = Resource.ExchangeSettings_FileSystem, AutoSize = true, Location = new Point(16, 44) };
        private readonly TextBox _directory = new TextBox { Location = new Point(36, 72), Width = 360 };

        public event EventHandler Apply;

        public ExchangeSettingsForm()
        {
            Text = Resource.ExchangeSettings_Title;
            ClientSize = new Size(420, 150);
            StartPosition = FormStartPosition.CenterParent;
            var save = new Button { Text = Resource.ExchangeSettings_Save, AutoSize = true, Location = new Point(16, 108) };
            save.Click += (s, e) => Apply?.Invoke(this, EventArgs.Empty);
            // Keeps the directory box editable only while the file-system choice is checked, as
            // the user clicks.
            _fileSystem.CheckedChanged += (s, e) => _directory.Enabled = _fileSystem.Checked;
            Controls.AddRange(new Control[] { _flashDrive, _fileSystem, _directory, save });
        }

        public bool IsFlashDriveExchange
        {
            // Reads only the flash-drive button, so a form with neither button checked reads as
            // the file-system choice.
            get => _flashDrive.Checked;
            set
            {
                // Both buttons and the box are set explicitly, because CheckedChanged fires only
                // on a change. For example, with both buttons unchecked, setting true leaves
                // _fileSystem unchecked with no event, so without the line that sets the box the
                // directory would stay enabled.
                _flashDrive.Checked = value;
                _fileSystem.Checked = !value;
                _directory.Enabled = !value;
            }
        }

        /// <summary>
        /// The text is passed through as typed, with no trimming or check.
        /// </summary>
        public string ExchangeDirectory { get => _directory.Text; set => _directory.Text = value; }
    }
}
