/*
 * Declares the contracts that presenters use to drive the editor's views: the code balances view,
 * the circulation document dialog and the VSD selector. Views report user actions through events
 * and expose their fields as properties. Presenters fill the exposed lists and then call a refresh
 * method to show them, and they report validation through one SetError method per field, with
 * ClearErrors removing all marks.
 */
using System;
using System.Collections.Generic;
using SimplePacking.Model.Common.Services.HonestSign.DeviceBalances;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.Vetis.Models;
using SimplePacking.View.Base;

namespace SimplePacking.View.Editor.HonestSign.DeviceBalances
{
    /// <summary>
    /// Code balances per device and product, with the watch settings edited in place.
    /// </summary>
    public interface IDeviceMarkingCodesBalanceView
    {
        event EventHandler RefreshClick;
        event EventHandler ExportToExcelClick;
        /// <summary>
        /// Carries the watch setting the user edited in place in a row.
        /// </summary>
        event EventHandler<DeviceGtinWatchUpdate> WatchSettingsChanged;

        /// <summary>
        /// This lets a presenter check whether there is anything to export before asking for a
        /// file.
        /// </summary>
        bool HasRows { get; }
        void BindRows(IReadOnlyList<DeviceMarkingCodesBalanceRow> rows);
        void ExportToExcel(string filePath);
    }
}

namespace SimplePacking.View.Editor.HonestSign.PuttingIntoCirculation
{
    /// <summary>
    /// A kind of conformity document, by its TrueAPI code.
    /// </summary>
    public class CertificateType
    {
        /// <summary>
        /// Pairs a code with its shown name and is fixed once built. Dialogs store Code in a
        /// certificate and show DisplayName for it.
        /// </summary>
        public CertificateType(string code, string displayName)
        {
            Code = code;
            DisplayName = displayName;
        }

        public string Code { get; }
        public string DisplayName { get; }
    }

    /// <summary>
    /// The dialog of a document putting goods into circulation.
    /// </summary>
    public interface IPuttingIntoCirculationAddDocumentFormView : IViewAsync
    {
        event EventHandler AddCertificate;
        event EventHandler DeleteCertificate;
        event EventHandler AddLicence;
        event EventHandler DeleteLicence;
        event EventHandler SendDocument;
        event EventHandler SelectVsd;
        event EventHandler ProductionDateChanged;

        /// <summary>
        /// Any edit by the user.
        /// </summary>
        event EventHandler Interacted;

        /// <summary>
        /// These are write-only because the view only displays them.
        /// </summary>
        string FormCaption { set; }
        string ProducerINN { get; set; }
        string OwnerINN { get; set; }
        string ParticipantINN { get; set; }
        string ProductionType { get; set; }
        string TnVed { get; set; }
        string VsdNumber { get; set; }
        string VsdHint { set; }

        /// <summary>
        /// DateTime.MinValue while unset.
        /// </summary>
        DateTime ProductionDate { get; set; }
        /// <summary>
        /// These references never change; presenters edit the contents, and the grids show them
        /// after RefreshCertificatesGrid or RefreshLicencesGrid.
        /// </summary>
        List<CertificateDocumentData> Certificates { get; }
        List<Licence> Licences { get; }
        List<CertificateType> CertificateTypes { get; }
        /// <summary>
        /// This stays true while any field or grid still carries a mark from a SetError call.
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// This returns null when no row is current.
        /// </summary>
        CertificateDocumentData? GetSelectedCertificate();
        Licence? GetSelectedLicence();
        void RefreshCertificatesGrid();
        void RefreshLicencesGrid();
        void DisplayFieldForWater(bool visible);
        void ProducerINNSetError(string error);
        void OwnerINNSetError(string error);
        void ParticipantINNSetError(string error);
        void TnVedSetError(string error);
        void VsdNumberSetError(string error);
        void CertificatesSetError(string error);
        void WaterSetError(string error);
        /// <summary>
        /// Removes every error mark at once.
        /// </summary>
        void ClearErrors();
    }

    /// <summary>
    /// The list of received VSDs to choose from.
    /// </summary>
    public interface IVetDocumentSelectView : IViewAsync
    {
        event EventHandler Select;

        void SetDocuments(IReadOnlyList<VetDocumentInfo> documents);
        VetDocumentInfo? SelectedDocument { get; }
    }
}
