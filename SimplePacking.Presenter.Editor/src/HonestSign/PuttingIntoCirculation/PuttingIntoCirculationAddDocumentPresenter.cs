/*
 * Edits and sends a putting-into-circulation document for marked products, and looks up veterinary
 * documents (VSD) from Vetis in the background to fill or suggest the VSD number. The constructor
 * wires view events. RunAsync copies the document into the view, starts a background VSD
 * auto-select and waits until the form closes. SendDocument validates the view fields, copies them
 * back into the document, resolves the bulk issue order, sends the document and adds or updates it
 * in the database. The VSD flow shares per-form state: a set of in-flight GTIN/date keys, the last
 * loaded list with its key, and flags that stop duplicate loads, stale results, repeated dialogs
 * and unwanted warnings.
 */
using System.Collections.Generic;
using System.Linq;
using FluentResults;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SimplePacking.Presenter.Base;
using SimplePacking.View.Base;
using SimplePacking.View.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.Model.Common.Services.HonestSign;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Model.Common.Services.ForProject;
using System;
using System.Threading.Tasks;
using SimplePacking.Model.Common.Services.Vetis;
using SimplePacking.Model.Common.Services.Vetis.Models;

namespace SimplePacking.Presenter.Editor.HonestSign.PuttingIntoCirculation;

internal class PuttingIntoCirculationAddDocumentPresenter : IPuttingIntoCirculationAddDocumentPresenter
{
    /// <summary>
    /// Limit for one Vetis list request in LoadVsdDocumentsAsync. When it expires, the attempt is
    /// forgotten so it can run again, but Vetis is not marked unavailable.
    /// </summary>
    private const int VetisAutoSelectTimeoutSeconds = 10;

    private IPuttingIntoCirculationAddDocumentFormView _view;
    private ISettingsService _settingsService;
    private readonly IHonestSignService _honestSignService;
    private readonly IMarkingCodesService _markingCodesService;
    private readonly ICurrentProjectService _currentProjectService;
    private readonly IPresentersFactory _presentersFactory;
    private readonly ILogger<PuttingIntoCirculationAddDocumentPresenter> _logger;
    private readonly IVetisService _vetisService;
    private readonly IVetDocumentListCache _vetDocumentsCache;
    /// <summary>
    /// Keys built from GTIN and production date whose auto-select has started. A failed Add in
    /// TryPrepareVsdAutoSelect blocks a second run for the same key. ForgetVsdAttempt removes a key
    /// so a later run is allowed.
    /// </summary>
    private readonly HashSet<string> _handledVsdKeys = new HashSet<string>(StringComparer.Ordinal);
    private SimplePacking.Model.Common.Services.HonestSign.Models.PuttingIntoCirculation _document;
    /// <summary>
    /// Last loaded VSD list, paired with the key it was loaded for in _vsdDocumentsKey.
    /// GetKnownVsdDocuments reuses it only while that key still matches the current GTIN and date.
    /// FindSelectedVsd searches it for the expiry check.
    /// </summary>
    private IReadOnlyList<VetDocumentInfo> _vsdDocuments;
    private string _vsdDocumentsKey;
    /// <summary>
    /// UUID that auto-select wrote into the view. A date change clears the VSD field only while the
    /// field still holds this value, so a number the user typed or picked is kept.
    /// </summary>
    private string _autoFilledVsdNumber;
    /// <summary>
    /// Date-only value of the last production date that was handled. Repeated DatePicker events for
    /// the same day are ignored.
    /// </summary>
    private DateTime? _lastHandledProductionDate;
    /// <summary>
    /// Set while the selection dialog runs. It blocks new auto-selects and a second dialog.
    /// </summary>
    private bool _isVsdDialogOpen;
    private bool _isVsdLoading;
    /// <summary>
    /// Set once ShowAsync returns. Pending loads then treat their results as stale and stop
    /// touching the view.
    /// </summary>
    private bool _isFormClosed;
    /// <summary>
    /// Set by any user action or by opening the dialog. Once set, the dialog no longer opens by
    /// itself and the no-VSD warning is not shown.
    /// </summary>
    private bool _userInteracted;

    /// <summary>Тестовый контур Вет. аргус. Определяет, нужно ли автоподбирать ВСД для невет. продукации в песочнице.</summary>
    internal bool VetisUseSandbox { get; set; }

    public PuttingIntoCirculationAddDocumentPresenter(
        IPuttingIntoCirculationAddDocumentFormView view,
        ISettingsService settingsService,
        IHonestSignService honestSignService,
        IMarkingCodesService markingCodesService,
        ICurrentProjectService currentProjectService,
        IPresentersFactory presentersFactory,
        ILogger<PuttingIntoCirculationAddDocumentPresenter> logger,
        IVetisService vetisService,
        IVetDocumentListCache vetDocumentsCache,
        SimplePacking.Model.Common.Services.HonestSign.Models.PuttingIntoCirculation document)
    {
        _view = view;
        _settingsService = settingsService;
        _honestSignService = honestSignService;
        _markingCodesService = markingCodesService;
        _currentProjectService = currentProjectService;
        _presentersFactory = presentersFactory;
        _logger = logger;
        _vetisService = vetisService;
        _vetDocumentsCache = vetDocumentsCache;
        _document = document;

        // At least one product is required, because the presenter reads the first product's fields
        // through First() and [0] in many places.
        if (_document.Products.Count == 0)
        {
            throw new ArgumentException("Products are empty");
        }

        _view.AddCertificate += AddCertificate;
        _view.DeleteCertificate += DeleteCertificate;
        _view.AddLicence += AddLicence;
        _view.DeleteLicence += DeleteLicence;
        _view.SendDocument += SendDocument;
        _view.SelectVsd += SelectVsd;
        _view.ProductionDateChanged += OnProductionDateChanged;
        _view.Interacted += OnInteracted;
    }

    /// <summary>
    /// Event adapter for the view's VSD button. It awaits the task-based SelectVsdAsync.
    /// </summary>
    private async void SelectVsd(object? sender, EventArgs e)
    {
        await SelectVsdAsync();
    }

    /// <summary>Загрузка списка ВСД и выбор через форму «Список полученных ВСД».</summary>
    internal async Task SelectVsdAsync()
    {
        // Counts as user interaction, so background auto-select will not open the dialog or show
        // warnings from now on.
        _userInteracted = true;

        // Ignores clicks while a forced load or the dialog is already running.
        if (_isVsdLoading || _isVsdDialogOpen)
        {
            return;
        }

        // With an empty VSD field and a valid GTIN/date key, a fresh auto-select runs first, while
        // the view is disabled and shows a wait indicator. The dialog opens only if that run
        // filled nothing.
        if (string.IsNullOrWhiteSpace(_view.VsdNumber)
            && VetDocumentQuery.TryBuildKey(_document.Gtin, _view.ProductionDate, out var selectKey))
        {
            _isVsdLoading = true;
            try
            {
                using (_view.DisableView())
                using (_view.Await())
                {
                    // The key may already be in the in-flight set from the background run.
                    // Removing it lets TryPrepareVsdAutoSelect accept this run.
                    ForgetVsdAttempt(selectKey);
                    await RunVsdAutoSelectForDateAsync(_view.ProductionDate, forceRefresh: true);
                }
            }
            finally
            {
                _isVsdLoading = false;
            }

            if (!string.IsNullOrWhiteSpace(_view.VsdNumber))
            {
                return;
            }
        }

        // The dialog gets any list already loaded for the current GTIN and date, or null when none
        // is known.
        await ShowVsdSelectFormAsync(GetKnownVsdDocuments());
    }

    private void DeleteLicence(object? sender, EventArgs e)
    {
        var value = _view.GetSelectedLicence();
        if (value is not null)
        {
            _view.Licences.Remove(value);
            _view.RefreshLicencesGrid();
        }
    }

    private void DeleteCertificate(object? sender, EventArgs e)
    {
        var value = _view.GetSelectedCertificate();
        if (value is not null)
        {
            _view.Certificates.Remove(value);
            _view.RefreshCertificatesGrid();
        }
    }

    /// <summary>
    /// Runs with the view disabled. Any failed check returns early and leaves the form open. After
    /// a send, whether it succeeded or not, the form closes.
    /// </summary>
    private async void SendDocument(object? sender, EventArgs e)
    {
        using (_view.DisableView())
        {
            var settings = await _settingsService.GetSettingsAsync<HonestSignSettings>();
            var fallbackProductGroup = settings.Value.ProductGroup;

            // Product info is enriched before the product group is resolved from the products'
            // codes.
            SimplePacking.Model.Common.Services.HonestSign.Utilisation.UtilisationProductLookup
                .EnrichPuttingIntoCirculationProductInfo(_document, _currentProjectService.Project);

            // A non-null message means no usable product group was found for these codes. The
            // error is shown and nothing else is checked.
            var productGroupMessage = PuttingIntoCirculationSendChecks.ResolveProductGroupMessage(
                    _currentProjectService.Project,
                    _document.Products.Select(p => p.UitCode),
                    fallbackProductGroup, out var productGroup);
            if (productGroupMessage is not null)
            {
                _view.ShowMessage(new MessageInfo(
                    productGroupMessage,
                    Resource.HonestSign_PuttingIntoCirculation,
                    MessageType.Error));
                return;
            }

            // Each field check returns its own problem text or null. Every non-null problem is
            // marked on its field below, so several errors can show at once.
            var problems = PuttingIntoCirculationSendChecks.Check(
                _view.ProducerINN,
                _view.OwnerINN,
                _view.ParticipantINN,
                _view.ProductionType,
                _view.TnVed,
                _view.VsdNumber,
                _document.Products.First().VeterinaryControl,
                productGroup,
                _view.Certificates,
                _view.Licences);

            if (problems.ProducerInn is not null) _view.ProducerINNSetError(problems.ProducerInn);
            if (problems.OwnerInn is not null) _view.OwnerINNSetError(problems.OwnerInn);
            if (problems.ParticipantInn is not null) _view.ParticipantINNSetError(problems.ParticipantInn);
            if (problems.TnVed is not null) _view.TnVedSetError(problems.TnVed);
            if (problems.Vsd is not null) _view.VsdNumberSetError(problems.Vsd);
            else if (problems.ClearVsd) _view.VsdNumber = null;
            if (problems.Certificates is not null) _view.CertificatesSetError(problems.Certificates);
            if (problems.Water is not null) _view.WaterSetError(problems.Water);

            // Stops here if the view reports any field error, before the document is changed.
            if (_view.HasErrors)
            {
                return;
            }

            // The expiry check uses only a VSD found in the loaded list. A number that was typed
            // in and not found gives a null expiry date with Unknown precision.
            var selectedVsd = FindSelectedVsd();
            var vsdExpirationProblem = VsdExpirationCheck.Check(
                _document.ReportExpirationDate,
                selectedVsd?.ExpiryDate,
                selectedVsd?.ExpiryDatePrecision ?? VetDatePrecision.Unknown);
            if (vsdExpirationProblem is not null)
            {
                _view.ShowMessage(new MessageInfo(
                    vsdExpirationProblem,
                    Resource.HonestSign_PuttingIntoCirculation,
                    MessageType.Error));
                return;
            }

            // Contract production sends no participant INN, whatever the view holds.
            var isContract = IntroduceGoodsProductionTypes.IsContract(_view.ProductionType);

            _view.ClearErrors();

            _document.ProducerINN = _view.ProducerINN;
            _document.OwnerINN = _view.OwnerINN;
            _document.ParticipantINN = isContract ? null : _view.ParticipantINN;
            _document.ProductionDate = _view.ProductionDate;
            _document.ProductionType = _view.ProductionType;
            // The null-forgiving operator relies on ResolveProductGroupMessage returning a null
            // message only together with a resolved group.
            _document.ProductGroup = productGroup!.ApiName;
            _document.Products.ForEach(p =>
            {
                p.TnvedCode = _view.TnVed;
                p.VsdNumber = _view.VsdNumber;
            });

            // Copies the rows so the document does not share certificate and licence objects with
            // the view's lists.
            var certificates = _view.Certificates.Select(CloneCertificate).ToList();
            var licences = _view.Licences.Select(CloneLicence).ToList();

            // Only the first product carries certificates and licences; every other product gets
            // empty lists. RunAsync likewise reads them back from the first product only.
            var box = _document.Products[0];
            box.CertificateDocumentDatas = certificates;
            box.Licences = licences;

            for (var i = 1; i < _document.Products.Count; i++)
            {
                _document.Products[i].CertificateDocumentDatas = new List<CertificateDocumentData>();
                _document.Products[i].Licences = new List<Licence>();
            }

            var isMixedOrders = false;
            // A stored id above zero means the document was sent before. It then gets a database
            // update instead of an insert.
            var isResend = _document.PuttingIntoCirculationId > 0;
            long resolveMs = 0;
            long sendMs = 0;
            long saveMs = 0;

            var totalSw = System.Diagnostics.Stopwatch.StartNew();
            Result<string> documentIdResult;
            // The wait scope supplies the cancellation token for the order lookup, the send and
            // the save.
            using (var awaiter = _view.Await())
            {
                // The order id and name are written into the document before sending.
                // isMixedOrders reports codes that come from more than one order.
                var resolveSw = System.Diagnostics.Stopwatch.StartNew();
                (_document.BulkIssueOrderId, _document.BulkIssueOrderName, isMixedOrders)
                    = await ResolveBulkIssueOrderInfoAsync(awaiter.CancellationToken);
                resolveSw.Stop();
                resolveMs = resolveSw.ElapsedMilliseconds;

                var sendSw = System.Diagnostics.Stopwatch.StartNew();
                documentIdResult = await _honestSignService.SendPuttingIntoCirculationDocumentAsync(_document, awaiter.CancellationToken);
                sendSw.Stop();
                sendMs = sendSw.ElapsedMilliseconds;

                // Only a successful send stamps the returned identifier, sent time and in-progress
                // status, clears the last error and saves. A failed send leaves the database
                // untouched.
                if (documentIdResult.IsSuccess)
                {
                    _document.Identifier = documentIdResult.Value;
                    _document.SentDate = DateTime.Now;
                    _document.Status = DocumentStatuses.Instance.InProgress;
                    _document.LastError = null;
                    _document.LastErrorAt = null;
                    var saveSw = System.Diagnostics.Stopwatch.StartNew();
                    if (isResend)
                    {
                        await _honestSignService.UpdatePuttingIntoCirculationDocumentInDatabaseAsync(_document, awaiter.CancellationToken);
                    }
                    else
                    {
                        await _honestSignService.AddPuttingIntoCirculationDocumentToDatabaseAsync(_document, awaiter.CancellationToken);
                    }
                    saveSw.Stop();
                    saveMs = saveSw.ElapsedMilliseconds;
                }
            }

            totalSw.Stop();
            // Logs how long each phase took. A phase that did not run, such as the save after a
            // failed send, logs 0 ms.
            _logger.LogInformation(
                "PuttingIntoCirculation send completed in {TotalMs} ms (resolveOrder {ResolveMs}, TrueAPI {SendMs}, save {SaveMs}, products {ProductCount}, resend={IsResend})",
                totalSw.ElapsedMilliseconds,
                resolveMs,
                sendMs,
                saveMs,
                _document.Products?.Count ?? 0,
                isResend);

            // The mixed-orders warning is shown whether or not the send succeeded.
            if (isMixedOrders)
            {
                _view.ShowMessage(new MessageInfo(
                    "В документе обнаружены коды из разных больших заказов. Поле \"Заказ\" будет оставлено пустым.",
                    Resource.HonestSign_PuttingIntoCirculation,
                    MessageType.Warning));
            }

            if (documentIdResult.IsSuccess)
            {
                _view.ShowMessage(new MessageInfo(
                    Resource.SendDocumentSuccessfuly,
                    Resource.HonestSign_PuttingIntoCirculation,
                    MessageType.Information));
            }
            else
            {
                _view.ShowError(ErrorHandling.ErrorTranslator.Translate(documentIdResult.Errors));
            }

            // Closing the form lets the ShowAsync awaited in RunAsync return.
            _view.Close();
        }
    }

    /// <summary>
    /// A new licence row starts with the current date and takes its values from the grid.
    /// </summary>
    private void AddLicence(object? sender, EventArgs e)
    {
        var item = new Licence();
        item.LicenceDate = DateTime.Now;
        _view.Licences.Add(item);
        _view.RefreshLicencesGrid();
    }

    /// <summary>
    /// A new certificate row starts with the current date and takes its type and number from the
    /// grid.
    /// </summary>
    private void AddCertificate(object? sender, EventArgs e)
    {
        var item = new CertificateDocumentData();
        item.CertificateDate = DateTime.Now;
        _view.Certificates.Add(item);
        _view.RefreshCertificatesGrid();
    }


    /// <summary>
    /// Fills the view from the document and starts the background VSD lookup. It then waits for the
    /// form to close. Sandbox mode is on only when the Vetis settings load succeeds and UseSandbox
    /// is set.
    /// </summary>
    public async Task RunAsync()
    {
        var settings = await _settingsService.GetSettingsAsync<HonestSignSettings>();
        var fallbackProductGroup = settings.Value.ProductGroup;

        var vetisSettings = await _settingsService.GetSettingsAsync<VetisSettings>();
        VetisUseSandbox = vetisSettings.IsSuccess && vetisSettings.Value.UseSandbox;

        SimplePacking.Model.Common.Services.HonestSign.Utilisation.UtilisationProductLookup
            .EnrichPuttingIntoCirculationProductInfo(_document, _currentProjectService.Project);

        var productGroupValue = ProductGroupResolver.ResolveByGtin(
            _currentProjectService.Project,
            _document.Gtin,
            fallbackProductGroup);
        // The water field is shown only when the group resolved by GTIN is flagged as water. A
        // null group hides it.
        _view.DisplayFieldForWater(productGroupValue?.IsWater == true);

        if (_document.PuttingIntoCirculationId > 0)
        {
            _view.FormCaption = Resource.PuttingIntoCirculation_FormCaption_Resend;
        }

        _view.ProducerINN = _document.ProducerINN;
        _view.OwnerINN = _document.OwnerINN;
        _view.ParticipantINN = _document.ParticipantINN;
        // An empty production type defaults to OWN_PRODUCTION.
        _view.ProductionType = string.IsNullOrWhiteSpace(_document.ProductionType) ? "OWN_PRODUCTION" : _document.ProductionType;
        _view.TnVed = _document.Products.First().TnvedCode;
        _view.VsdNumber = _document.Products.First().VsdNumber;
        _view.ProductionDate = _document.ProductionDate;
        _view.Certificates.AddRange(_document.Products.First().CertificateDocumentDatas ?? Enumerable.Empty<CertificateDocumentData>());
        if (_document.Products.First().Licences != null)
        {
            _view.Licences.AddRange(_document.Products.First().Licences);
        }

        _view.CertificateTypes.Add(new CertificateType("CONFORMITY_CERTIFICATE", Resource.CertificateTypes_CONFORMITY_CERTIFICATE));
        _view.CertificateTypes.Add(new CertificateType("CONFORMITY_DECLARATION", Resource.CertificateTypes_CONFORMITY_DECLARATION));
        _view.CertificateTypes.Add(new CertificateType("STATE_REGISTRATION_CERTIFICATE", Resource.CertificateTypes_STATE_REGISTRATION_CERTIFICATE));

        _view.VsdHint = null;
        // Recording the current date first makes the DatePicker event raised while the form opens
        // a duplicate, so it does not start a second lookup.
        _lastHandledProductionDate = _view.ProductionDate.Date;
        // Each form opening clears any earlier Vetis-unavailable mark, so this form tries Vetis
        // again.
        _vetDocumentsCache.MarkVetisAvailable();
        // Runs in the background. ShowAsync below is not delayed by the Vetis request.
        StartVsdAutoSelect(forceRefresh: true);

        await _view.ShowAsync();
        _isFormClosed = true;
    }

    /// <summary>
    /// A new production date invalidates an auto-filled VSD and starts a fresh lookup for that
    /// date.
    /// </summary>
    private void OnProductionDateChanged(object sender, EventArgs e)
    {
        var productionDate = _view.ProductionDate.Date;
        // DatePicker дублирует события (автоматический + код при открытии), повтор не перезапускаем.
        if (_lastHandledProductionDate.HasValue && _lastHandledProductionDate.Value == productionDate)
        {
            return;
        }

        _lastHandledProductionDate = productionDate;
        _userInteracted = true;

        // Clears the VSD only while it still equals the auto-filled UUID. A value the user entered
        // or picked survives the date change.
        if (!string.IsNullOrWhiteSpace(_autoFilledVsdNumber)
            && _view.VsdNumber == _autoFilledVsdNumber)
        {
            _view.VsdNumber = null;
            _autoFilledVsdNumber = null;
        }

        // Forgetting the new date's key allows a retry even if that date was handled earlier in
        // this form.
        if (VetDocumentQuery.TryBuildKey(_document.Gtin, productionDate, out var dateChangeKey))
        {
            ForgetVsdAttempt(dateChangeKey);
        }
        _view.VsdHint = null;
        StartVsdAutoSelect(forceRefresh: true);
    }

    private void OnInteracted(object? sender, EventArgs e)
    {
        _userInteracted = true;
    }

    /// <summary>
    /// Background variant: the returned task is discarded. Load errors are caught and logged inside
    /// LoadVsdDocumentsAsync.
    /// </summary>
    private void StartVsdAutoSelect(bool forceRefresh = false)
    {
        var productionDate = _view.ProductionDate;
        if (!TryPrepareVsdAutoSelect(productionDate, out var key))
        {
            return;
        }

        _ = RunVsdAutoSelectAsync(key!, productionDate, forceRefresh);
    }

    /// <summary>Запуск авто-подбора с ожиданием результата; фоновый запуск — через <see cref="StartVsdAutoSelect"/>.</summary>
    internal Task RunVsdAutoSelectForDateAsync(DateTime productionDate, bool forceRefresh = false)
    {
        if (!TryPrepareVsdAutoSelect(productionDate, out var key))
        {
            return Task.CompletedTask;
        }

        return RunVsdAutoSelectAsync(key!, productionDate, forceRefresh);
    }

    /// <summary>
    /// Checks the conditions in order and produces the GTIN/date key only when a lookup should run.
    /// Returning true also registers the key as in flight.
    /// </summary>
    private bool TryPrepareVsdAutoSelect(DateTime productionDate, out string key)
    {
        key = null;
        // No lookup after close, while the dialog is open, or after Vetis was marked unavailable.
        if (_isFormClosed || _isVsdDialogOpen || _vetDocumentsCache.IsVetisUnavailable)
        {
            return false;
        }

        // Подсказку показываем и для Вет. аргус; для невет. продукации (песочница) без предупреждения.
        if (!IsVeterinaryControl() && !VetisUseSandbox)
        {
            return false;
        }

        // An existing VSD number is never replaced by auto-select.
        if (!string.IsNullOrWhiteSpace(_view.VsdNumber))
        {
            return false;
        }

        // Fails when no key can be built, for example for an unset date. In that case nothing is
        // registered.
        if (!VetDocumentQuery.TryBuildKey(_document.Gtin, productionDate, out key))
        {
            return false;
        }

        // Защита от параллельного двойного запуска по одной дате (повтор после ошибки снимается в ForgetVsdAttempt).
        return _handledVsdKeys.Add(key);
    }

    /// <summary>Загрузка списка ВСД и авто-выбор по GTIN/дате.</summary>
    internal async Task RunVsdAutoSelectAsync(string key, DateTime productionDate, bool forceRefresh = false)
    {
        // Recorded so a DatePicker event for the same day that arrives during the load is ignored.
        _lastHandledProductionDate = productionDate.Date;
        // Сначала — окно совпадения; если точных совпадений нет — один повтор в ±7 суток для подсказки.
        var (ok, documents) = await LoadVsdDocumentsAsync(key, VetDocumentQuery.BuildMatchWindowFilter(productionDate), forceRefresh);
        // On failure, LoadVsdDocumentsAsync has already logged the problem and forgotten the key.
        if (!ok)
        {
            return;
        }

        // Stale if the form closed or the GTIN/date key changed while the load was awaited. In
        // that case the result is dropped without touching the view.
        if (IsVsdSelectionStale(key))
        {
            return;
        }

        // Kept for the dialog and for the expiry check at send time.
        _vsdDocuments = documents;
        _vsdDocumentsKey = key;

        var exactBeforeFallback = VetDocumentQuery.FindExactMatches(documents, _document.Gtin, productionDate);
        _logger.LogInformation(
            "VSD auto-select for GTIN {Gtin} date {ProductionDate:yyyy-MM-dd}: matchLoaded {Loaded}, exact {Exact}, veterinary {Veterinary}",
            _document.Gtin,
            productionDate,
            documents?.Count ?? 0,
            exactBeforeFallback.Count,
            IsVeterinaryControl());

        // ApplyVsdAutoSelect recounts the exact matches. One match fills the field; several show a
        // hint and may open the dialog.
        if (exactBeforeFallback.Count >= 1)
        {
            ApplyVsdAutoSelect(key, productionDate, documents);
            return;
        }

        // No exact match, so the key is released and a later trigger for this date can run again.
        ForgetVsdAttempt(key);

        // The wider ±7-day load is not forced, so a cached result for that window can be used.
        var (okFallback, documentsWide) = await LoadVsdDocumentsAsync(key, VetDocumentQuery.BuildWindowFilter(productionDate, 7), forceRefresh: false);
        if (IsVsdSelectionStale(key))
        {
            return;
        }

        if (!okFallback || documentsWide == null)
        {
            return;
        }

        // Only a hint or warning is shown from the wide window; no VSD number is filled in.
        ApplyCandidateHints(documentsWide);
    }

    /// <summary>
    /// Returns a cached list for the filter unless a refresh is forced. A cached null counts as a
    /// miss. A Vetis failure or unexpected error marks Vetis unavailable, and then
    /// TryPrepareVsdAutoSelect refuses every later auto-select in this form.
    /// </summary>
    private async Task<(bool Success, IReadOnlyList<VetDocumentInfo> Documents)> LoadVsdDocumentsAsync(
        string key,
        VetDocumentListFilter filter,
        bool forceRefresh = false)
    {
        if (!forceRefresh && _vetDocumentsCache.TryGet(filter, out var cached) && cached is not null)
        {
            return (true, cached);
        }

        try
        {
            // Per-request timeout token. Expiry surfaces as OperationCanceledException below.
            using var cts = new System.Threading.CancellationTokenSource(
                TimeSpan.FromSeconds(VetisAutoSelectTimeoutSeconds));

            var listResult = await _vetisService.GetVetDocumentListAsync(filter, cts.Token);
            if (listResult.IsFailed)
            {
                ForgetVsdAttempt(key);
                _vetDocumentsCache.MarkVetisUnavailable();
                _logger.LogWarning(
                    "VSD auto-select disabled: Vetis list failed for GTIN {Gtin}: {Errors}",
                    _document.Gtin,
                    string.Join("; ", listResult.Errors.Select(error => error.Message)));
                return (false, null);
            }

            // Stores successful lists, so later non-forced loads and GetKnownVsdDocuments can
            // reuse them.
            _vetDocumentsCache.Store(filter, listResult.Value.Documents);
            return (true, listResult.Value.Documents);
        }
        catch (OperationCanceledException)
        {
            // A timeout only releases the key and logs. Vetis stays available for later attempts.
            ForgetVsdAttempt(key);

            _logger.LogInformation(
                "VSD auto-select skipped: Vetis list timed out for GTIN {Gtin}",
                _document.Gtin);
            return (false, null);
        }
        catch (Exception ex)
        {
            ForgetVsdAttempt(key);
            _vetDocumentsCache.MarkVetisUnavailable();
            _logger.LogWarning(ex,
                "VSD auto-select disabled: unexpected Vetis list error for GTIN {Gtin}",
                _document.Gtin);
            return (false, null);
        }
    }

    /// <summary>
    /// Exactly one exact match fills the VSD field unless it already holds a value. Several matches
    /// show a hint and may open the dialog. No match falls back to GTIN-only hints.
    /// </summary>
    private void ApplyVsdAutoSelect(
        string key,
        DateTime productionDate,
        IReadOnlyList<VetDocumentInfo> documents,
        bool allowAutoOpenSelectDialog = true)
    {
        var exactMatches = VetDocumentQuery.FindExactMatches(documents, _document.Gtin, productionDate);

        if (exactMatches.Count == 1)
        {
            if (!string.IsNullOrWhiteSpace(_view.VsdNumber))
            {
                return;
            }

            // Remembered so OnProductionDateChanged can clear this value if the date changes.
            _autoFilledVsdNumber = exactMatches[0].Uuid;
            _view.VsdNumber = _autoFilledVsdNumber;
            _view.VsdHint = string.Format(
                Resource.Vsd_AutoSelectedHint,
                exactMatches[0].ProductName ?? string.Empty);
            return;
        }

        // Every outcome other than a single match releases the key so the same date can be tried
        // again.
        ForgetVsdAttempt(key);
        if (exactMatches.Count > 1)
        {
            _view.VsdHint = Resource.Vsd_MultipleExactHint;
            // The dialog opens by itself only when the caller allows it, the user has not
            // interacted yet and no dialog is open. It is not awaited.
            if (allowAutoOpenSelectDialog && !_userInteracted && !_isVsdDialogOpen)
            {
                _ = ShowVsdSelectFormAsync(documents);
            }

            return;
        }

        ApplyCandidateHints(documents);
    }

    /// <summary>
    /// Any document with the same GTIN gives a hint that mentions the 7-day window. With none, a
    /// warning appears only for veterinary products and only before the user has interacted.
    /// </summary>
    private void ApplyCandidateHints(IReadOnlyList<VetDocumentInfo> documents)
    {
        var candidates = VetDocumentQuery.FindByGtin(documents, _document.Gtin);
        if (candidates.Count > 0)
        {
            _view.VsdHint = string.Format(Resource.Vsd_CandidatesHint, 7);
            return;
        }

        if (IsVeterinaryControl() && !_userInteracted)
        {
            _view.ShowMessage(new MessageInfo(
                Resource.Vsd_NoneForGtin,
                Resource.HonestSign_PuttingIntoCirculation,
                MessageType.Warning));
        }
    }

    /// <summary>
    /// Compares the key a load started with against the key built from the current GTIN and view
    /// date. If no key can be built now, the result also counts as stale.
    /// </summary>
    private bool IsVsdSelectionStale(string key)
    {
        if (_isFormClosed)
        {
            return true;
        }

        return !VetDocumentQuery.TryBuildKey(_document.Gtin, _view.ProductionDate, out var currentKey)
               || !string.Equals(currentKey, key, StringComparison.Ordinal);
    }

    private void ForgetVsdAttempt(string key)
    {
        _handledVsdKeys.Remove(key);
    }

    /// <summary>
    /// Year 1 or earlier means no date is set, and the dialog then gets nothing. Otherwise the
    /// stored list is returned while its key matches; if not, the cache entry for the match-window
    /// filter is returned.
    /// </summary>
    private IReadOnlyList<VetDocumentInfo> GetKnownVsdDocuments()
    {
        var productionDate = _view.ProductionDate;
        if (productionDate.Year <= 1)
        {
            return null;
        }

        if (_vsdDocuments is not null
            && VetDocumentQuery.TryBuildKey(_document.Gtin, productionDate, out var currentKey)
            && string.Equals(currentKey, _vsdDocumentsKey, StringComparison.Ordinal))
        {
            return _vsdDocuments;
        }

        return _vetDocumentsCache.TryGet(VetDocumentQuery.BuildMatchWindowFilter(productionDate), out var cached) ? cached : null;
    }

    /// <summary>
    /// Opens the selection dialog with the target GTIN, the date when one is set, and any preloaded
    /// list. The open flag is cleared in finally, so a failing dialog does not block later ones.
    /// </summary>
    private async Task ShowVsdSelectFormAsync(IReadOnlyList<VetDocumentInfo> presetDocuments)
    {
        if (_isVsdDialogOpen)
        {
            return;
        }

        var presenter = _presentersFactory.CreatePresenter<IVetDocumentSelectPresenter>();
        if (_view.ProductionDate.Year > 1)
        {
            presenter.ProductionDate = _view.ProductionDate;
        }

        presenter.TargetGtin = _document.Gtin;
        presenter.PresetDocuments = presetDocuments;

        // Opening the dialog counts as interaction, so auto-select will not open it again.
        _userInteracted = true;
        _isVsdDialogOpen = true;
        try
        {
            await presenter.RunAsync();
        }
        finally
        {
            _isVsdDialogOpen = false;
        }

        // No selection was made. If the field is still empty and the dialog loaded a list,
        // auto-select is tried on that list. Auto-opening is turned off so it cannot reopen the
        // dialog the user just closed.
        if (string.IsNullOrWhiteSpace(presenter.SelectedUuid))
        {
            if (string.IsNullOrWhiteSpace(_view.VsdNumber)
                && presenter.LoadedDocuments is not null
                && VetDocumentQuery.TryBuildKey(_document.Gtin, _view.ProductionDate, out var autoSelectKey))
            {
                _vsdDocuments = presenter.LoadedDocuments;
                _vsdDocumentsKey = autoSelectKey;
                ApplyVsdAutoSelect(autoSelectKey, _view.ProductionDate, presenter.LoadedDocuments, allowAutoOpenSelectDialog: false);
            }

            return;
        }

        // A picked UUID is not treated as auto-filled, so a later date change keeps it.
        _view.VsdNumber = presenter.SelectedUuid;
        _autoFilledVsdNumber = null;
        _view.VsdHint = null;

        // Keeps the dialog's list, so FindSelectedVsd can find the chosen document for the expiry
        // check.
        if (presenter.LoadedDocuments is not null)
        {
            _vsdDocuments = presenter.LoadedDocuments;
        }
    }

    /// <summary>
    /// Looks up the current VSD number in the loaded list, ignoring case. It returns null when the
    /// field is empty, no list is loaded or the number is not in the list.
    /// </summary>
    private VetDocumentInfo FindSelectedVsd()
    {
        var selectedUuid = _view.VsdNumber;
        if (string.IsNullOrWhiteSpace(selectedUuid) || _vsdDocuments is null)
        {
            return null;
        }

        return _vsdDocuments.FirstOrDefault(document =>
            document is not null
            && string.Equals(document.Uuid, selectedUuid, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Reads the veterinary-control flag from the first product only.
    /// </summary>
    private bool IsVeterinaryControl()
    {
        return _document.Products.First().VeterinaryControl;
    }

    /// <summary>
    /// Field-by-field copy, so the document gets its own certificate objects.
    /// </summary>
    private static CertificateDocumentData CloneCertificate(CertificateDocumentData source)
    {
        return new CertificateDocumentData
        {
            CertificateType = source.CertificateType,
            CertificateNumber = source.CertificateNumber,
            CertificateDate = source.CertificateDate,
            WellNumber = source.WellNumber
        };
    }

    private static Licence CloneLicence(Licence source)
    {
        return new Licence
        {
            LicenceNumber = source.LicenceNumber,
            LicenceDate = source.LicenceDate
        };
    }

    /// <summary>
    /// A known order id is kept, and its name is fetched only when missing. Otherwise up to 50
    /// sampled codes are mapped to order ids. Exactly one id gives that id and its name. Zero gives
    /// no order and no mix. Two or more, for example ids 12 and 15, give (null, null, true).
    /// </summary>
    internal async Task<(int? OrderId, string OrderName, bool IsMixedOrders)> ResolveBulkIssueOrderInfoAsync(
        System.Threading.CancellationToken cancellationToken)
    {
        if (_document.BulkIssueOrderId.HasValue)
        {
            var knownId = _document.BulkIssueOrderId.Value;
            var friendly = _document.BulkIssueOrderName;
            if (string.IsNullOrWhiteSpace(friendly))
            {
                var nameMap = await _honestSignService.GetBulkIssueOrderFriendlyNamesByIdsAsync(new[] { knownId }, cancellationToken);
                // When the service returns no name for the id, TryGetValue leaves the name as its
                // default.
                nameMap.TryGetValue(knownId, out friendly);
            }
            return (knownId, friendly, false);
        }

        var codes = BulkIssueOrderResolve.TakeSample(
            _document.Products.Select(p => p.UitCode),
            50);

        var orderIds = await _markingCodesService.GetDistinctBulkIssueOrderIdsByCodesAsync(codes, cancellationToken);
        if (orderIds.Count != 1)
        {
            return (
                default(int?),
                null,
                orderIds.Count > 1);
        }

        var orderIdValue = orderIds.First();
        var orderNames = await _honestSignService.GetBulkIssueOrderFriendlyNamesByIdsAsync(new[] { orderIdValue }, cancellationToken);
        orderNames.TryGetValue(orderIdValue, out var nameValue);

        return (orderIdValue, nameValue, false);
    }
}
