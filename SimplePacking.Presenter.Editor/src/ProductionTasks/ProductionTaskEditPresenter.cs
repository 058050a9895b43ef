/*
 * Edits an existing production task through a view and hands back a rebuilt copy in Result.
 * RunAsync first loads license info under the view's await scope. If that fails, or the license
 * lists no devices, it reports the problem and returns without showing the view; otherwise it
 * fills the view from the task, locks the device choice and shows it. The view's Create event runs
 * OnSave, which builds a new ProductionTask from the edited items. The copy keeps identity,
 * device, status and timestamps from the original and carries fact quantities over by nomenclature
 * id. Result is assigned only by OnSave.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.ProductionTasks;
using SimplePacking.Model.Services.License;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.Editor.ErrorHandling;
using SimplePacking.View.Base;
using SimplePacking.View.Editor.ProductionTasks;

namespace SimplePacking.Presenter.Editor.ProductionTasks
{
    internal class ProductionTaskEditPresenter: PresenterBase, IProductionTaskEditPresenter
    {
        private readonly IProductionTaskCreationView _view;
        private readonly ILicenseService _licenseService;
        private readonly ICurrentProjectService _currentProjectService;
        /// <summary>
        /// The task being edited; it is read for identity, lines and settings, and no member of it
        /// is assigned here.
        /// </summary>
        private readonly ProductionTask _productionTask;

        public ProductionTask Result { get; private set; }

        public ProductionTaskEditPresenter(
            IProductionTaskCreationView view,
            ProductionTask productionTask,
            ILicenseService licenseService,
            ICurrentProjectService currentProjectService)
            : base(view)
        {
            _view = view;
            _productionTask = productionTask ?? throw new ArgumentNullException(nameof(productionTask));
            _licenseService = licenseService;
            _currentProjectService = currentProjectService;

            _view.Create += OnSave;
            _view.PlanQtyChanged += OnPlanQtyChanged;
        }

        public override async Task RunAsync()
        {
            FluentResults.Result<LicenseInfo> resultLicense;
            // The awaiter's token is passed to the license request, and the scope ends before any
            // result reaches the view.
            using (var awaiter = _view.Await())
            {
                resultLicense = await _licenseService.GetLicenseInfoAsync(awaiter.CancellationToken);
            }

            if (resultLicense.IsFailed)
            {
                _view.ShowError(ErrorTranslator.Translate(resultLicense.Errors));
                return;
            }

            // A null or empty device list leaves nothing to assign the task to, so the view is
            // never shown.
            if (resultLicense.Value.Devices == null || resultLicense.Value.Devices.Count == 0)
            {
                _view.ShowMessage(new MessageInfo(Resource.ProductionTasks_Message_NoAvailableDevices,
                    Resource.ProductionTasks,
                    MessageType.Warning));
                return;
            }

            var devices = resultLicense.Value.Devices.ToArray();
            // Duplicate nomenclature ids collapse to the last line, so the dictionary build never
            // throws here; OnSave collapses them the same way.
            var existingLines = (_productionTask.Lines ?? new System.Collections.Generic.List<ProductionTaskLine>())
                .GroupBy(line => line.NomenclatureId)
                .ToDictionary(group => group.Key, group => group.Last());

            _view.SetDevices(devices);
            // This yields null when the task's device code is absent from the license, and the
            // view then gets no selection.
            _view.SetSelectedDevice(devices.FirstOrDefault(device => device.DeviceCode == _productionTask.DeviceCode));
            _view.SetDeviceSelectionEnabled(false);
            _view.DisplayName = _productionTask.DisplayName;
            // A tolerance of zero or below is treated as unset; for example, 0 shows the
            // evaluator's default instead.
            _view.WeightTolerancePercent = _productionTask.WeightTolerancePercent > 0
                ? _productionTask.WeightTolerancePercent
                : ProductionTaskCompletionEvaluator.DefaultWeightTolerancePercent;
            _view.SetItems(ProductionTaskLookupHelper.CollectItems(_currentProjectService, existingLines));
            _view.SetTitle(Resource.ProductionTasks_Title_Edit);
            _view.SetCreateButtonText(Resource.ProductionTasks_Button_Save);
            // The button starts enabled only if some existing line has a positive plan quantity,
            // matching the rule OnPlanQtyChanged applies later.
            _view.SetCreateEnabled(existingLines.Values.Any(line => line.PlanQty > 0));
            await _view.ShowAsync();
        }

        private void OnSave(object sender, EventArgs e)
        {
            // Null items and items with no positive plan are dropped, and for a repeated id the
            // last one wins; for example, A(5), A(3), B(0) becomes just A(3).
            var items = _view.GetItems()
                .Where(item => item != null && item.PlanQty > 0)
                .GroupBy(item => item.NomenclatureId)
                .Select(group => group.Last())
                .ToArray();
            // With nothing planned, save returns quietly: the view stays open and Result keeps its
            // previous value.
            if (items.Length == 0)
            {
                return;
            }

            var existingLines = (_productionTask.Lines ?? new System.Collections.Generic.List<ProductionTaskLine>())
                .GroupBy(line => line.NomenclatureId)
                .ToDictionary(group => group.Key, group => group.Last());
            var existingFacts = existingLines.ToDictionary(pair => pair.Key, pair => pair.Value.FactQty);
            // Once a task is past Draft, every existing line must still be present with a plan at
            // least as large. For example, reducing 10 to 8, or removing the line, shows the
            // warning and aborts.
            if (_productionTask.Status != ProductionTaskStatus.Draft)
            {
                var itemsById = items.ToDictionary(item => item.NomenclatureId);
                foreach (var line in existingLines.Values)
                {
                    if (!itemsById.TryGetValue(line.NomenclatureId, out var edited) || edited.PlanQty < line.PlanQty)
                    {
                        _view.ShowMessage(new MessageInfo(string.Format(
                                Resource.ProductionTasks_Message_PlanCannotBeReduced,
                                line.ProductName,
                                line.PlanQty),
                            Resource.ProductionTasks,
                            MessageType.Warning));
                        return;
                    }
                }
            }
            // Lines are rebuilt from the view, but FactQty comes from the old line with the same
            // id; new ids start at 0. UpdatedAt uses local time.
            Result = new ProductionTask
            {
                Id = _productionTask.Id,
                TaskId = _productionTask.TaskId,
                DisplayName = string.IsNullOrWhiteSpace(_view.DisplayName)
                    ? _productionTask.DisplayName
                    : _view.DisplayName.Trim(),
                DeviceCode = _productionTask.DeviceCode,
                Status = _productionTask.Status,
                CreatedAt = _productionTask.CreatedAt,
                SentAt = _productionTask.SentAt,
                UpdatedAt = System.DateTime.Now,
                WeightTolerancePercent = _view.WeightTolerancePercent,
                Lines = items.Select(item => new ProductionTaskLine
                {
                    NomenclatureId = item.NomenclatureId,
                    Gtin = item.Gtin,
                    ProductName = item.ProductName,
                    Unit = item.Unit,
                    PlanQty = item.PlanQty,
                    FactQty = existingFacts.TryGetValue(item.NomenclatureId, out var fact) ? fact : 0m
                }).ToList()
            };

            // The view closes only after Result is set, so a closed view with a null Result means
            // nothing was saved.
            _view.Close();
        }

        private void OnPlanQtyChanged(object sender, ProductionTaskPlanQtyChangedEventArgs e)
        {
            // Each plan change recomputes the button state from the view's current items.
            var canCreate = _view.GetItems().Any(item => item.PlanQty > 0);
            _view.SetCreateEnabled(canCreate);

        }
    }
}
