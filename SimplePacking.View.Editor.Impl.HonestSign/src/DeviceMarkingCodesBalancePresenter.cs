/*
 * Shows the marking code balances for each device. Refresh loads them from the service and binds
 * the rows, and RunAsync does this once before showing the view. A watch edit is saved, and if the
 * save fails the error is shown and the rows are reloaded. Export asks for a file name and writes
 * the rows there. Errors are shown with their raw messages joined by CRLF under the balances
 * title.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SimplePacking.Model.Common.Services.HonestSign.DeviceBalances;
using SimplePacking.Presenter.Base;
using SimplePacking.View.Base;
using SimplePacking.View.Base.ErrorHandling;
using SimplePacking.View.Editor.HonestSign.DeviceBalances;

namespace SimplePacking.View.Editor.Impl.HonestSign.DeviceBalances
{
    public interface IDeviceMarkingCodesBalancePresenter : IPresenter
    {
    }

    /// <summary>
    /// Refresh loads the balances, a watch edit saves it, export asks for a file and writes it.
    /// </summary>
    internal class DeviceMarkingCodesBalancePresenter : IDeviceMarkingCodesBalancePresenter
    {
        private readonly IDeviceMarkingCodesBalanceView _view;
        private readonly IViewAsync _viewAsync;
        private readonly IDeviceMarkingCodesBalanceService _service;
        private readonly IFilePickerPresenterFactory _filePickerPresenterFactory;

        public DeviceMarkingCodesBalancePresenter(IDeviceMarkingCodesBalanceView view, IDeviceMarkingCodesBalanceService service,
            IFilePickerPresenterFactory filePickerPresenterFactory)
        {
            _view = view;
            // The view must also implement IViewAsync, otherwise this cast throws when the
            // presenter is constructed.
            _viewAsync = (IViewAsync)view;
            _service = service;
            _filePickerPresenterFactory = filePickerPresenterFactory;
            // The handlers are async lambdas, so the view raises the event and does not wait for
            // the reload, save or export to finish.
            _view.RefreshClick += async (s, e) => await RefreshAsync();
            _view.WatchSettingsChanged += async (s, update) => await SaveWatchAsync(update);
            _view.ExportToExcelClick += async (s, e) => await ExportAsync();
        }

        public async Task RunAsync()
        {
            await RefreshAsync();
            await _viewAsync.ShowAsync();
        }

        internal async Task RefreshAsync()
        {
            // Passing CancellationToken.None means the load cannot be cancelled from here.
            var rows = await _service.GetBalancesAsync(CancellationToken.None);
            if (rows.IsFailed)
            {
                _viewAsync.ShowError(new ErrorInfo(string.Join("\r\n", rows.Errors.Select(error => error.Message)), Resource.DeviceMarkingCodesBalance_Title, ErrorSeverity.Error));
                // On failure the previously bound rows stay in the grid unchanged.
                return;
            }

            _view.BindRows(rows.Value);
        }

        internal async Task SaveWatchAsync(DeviceGtinWatchUpdate update)
        {
            var saved = await _service.SaveWatchSettingsAsync(update, CancellationToken.None);
            if (saved.IsFailed)
            {
                _viewAsync.ShowError(new ErrorInfo(string.Join("\r\n", saved.Errors.Select(error => error.Message)), Resource.DeviceMarkingCodesBalance_Title, ErrorSeverity.Error));
                // Reloading replaces the rows with the balances returned by the service, so the
                // grid stops showing the edit that failed to save.
                await RefreshAsync();
            }
        }

        internal async Task ExportAsync()
        {
            // With no rows the file dialog is never opened.
            if (!_view.HasRows)
                return;

            // The picker suggests "balances.xlsx" as the file name and uses the localized Excel
            // filter.
            var picker = _filePickerPresenterFactory.CreateSaveFilePickerPresenter(Resource.DeviceMarkingCodesBalance_ExcelFilter, "balances.xlsx");
            await picker.RunAsync();
            // Cancelling the picker writes nothing.
            if (!picker.IsCancelled)
                _view.ExportToExcel(picker.FileName);
        }
    }
}
