/*
 * Shows the vet documents that match a GTIN and records which one the user picks. The list comes
 * from PresetDocuments when the caller sets it; otherwise it is fetched for the production date
 * under the view's busy indicator and stored in the list cache. RunAsync fills the view and awaits
 * it. The Select event stores the picked UUID and closes the view, so callers read SelectedUuid
 * and LoadedDocuments after RunAsync returns.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SimplePacking.Model.Common.Services.Vetis;
using SimplePacking.Model.Common.Services.Vetis.Models;
using SimplePacking.Presenter.Base;
using SimplePacking.View.Editor.HonestSign.PuttingIntoCirculation;

namespace SimplePacking.Presenter.Editor.HonestSign.PuttingIntoCirculation
{
    /// <summary>
    /// Loads the VSDs received for the production date (unless given a list), shows those of the
    /// GTIN and keeps the one chosen.
    /// </summary>
    internal class VetDocumentSelectPresenter : PresenterBase, IVetDocumentSelectPresenter
    {
        private readonly IVetDocumentSelectView _view;
        private readonly IVetisService _vetisService;
        private readonly IVetDocumentListCache _cache;

        public VetDocumentSelectPresenter(IVetDocumentSelectView view, IVetisService vetisService, IVetDocumentListCache cache)
            : base(view)
        {
            _view = view;
            _vetisService = vetisService;
            _cache = cache;
            // Subscribed once for the presenter's lifetime, so every Select raised by this view
            // updates SelectedUuid.
            _view.Select += OnSelect;
        }

        public DateTime ProductionDate { get; set; }
        public string TargetGtin { get; set; }
        public IReadOnlyList<VetDocumentInfo> PresetDocuments { get; set; }
        public string SelectedUuid { get; private set; }
        public IReadOnlyList<VetDocumentInfo> LoadedDocuments { get; private set; }

        public override async Task RunAsync()
        {
            var documents = PresetDocuments;
            // An unset DateTime has Year 1, so a date left at its default skips the service call
            // and documents stays at the preset value.
            if (documents == null && ProductionDate.Year > 1)
            {
                // The same filter object is the cache key below, so the cached list matches the
                // query window that produced it.
                var filter = VetDocumentQuery.BuildMatchWindowFilter(ProductionDate);
                using (var awaiter = _view.Await())
                {
                    var listResult = await _vetisService.GetVetDocumentListAsync(filter, awaiter.CancellationToken);
                    if (listResult.IsFailed)
                    {
                        _view.ShowError(ErrorHandling.ErrorTranslator.Translate(listResult.Errors));
                        // On a failed load the view is not shown, and SelectedUuid and
                        // LoadedDocuments stay unset.
                        return;
                    }

                    // LoadedDocuments is set only when this presenter fetched the list; it stays
                    // null when a preset list was used.
                    LoadedDocuments = documents = listResult.Value.Documents;
                    _cache.Store(filter, documents);
                }
            }

            // Only documents matching TargetGtin reach the view, whichever way the list was
            // obtained.
            _view.SetDocuments(VetDocumentQuery.FindByGtin(documents, TargetGtin));
            await _view.ShowAsync();
        }

        private void OnSelect(object sender, EventArgs e)
        {
            // With nothing selected the UUID becomes null, and the view closes either way.
            SelectedUuid = _view.SelectedDocument?.Uuid;
            _view.Close();
        }
    }
}
