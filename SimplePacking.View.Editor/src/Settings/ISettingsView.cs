/*
 * Contract for the application settings form, exposing read-write credentials and options for
 * license login, HonestSign, Ozon, Wildberries, file exchange and Vetis. It raises events to apply
 * settings, open About, call LinkVetisActivityLocation and CreateSandboxProductionVsd, and report
 * exchange checkbox changes. In return, the listener supplies the HonestSign product group and
 * certificate choices, enables the file system controls and can ask for confirmation.
 */
using SimplePacking.View.Base;
using System;

namespace SimplePacking.View.Editor.Settings
{
    public interface ISettingsView : IViewAsync
    {
        event EventHandler<EventArgs> ApplySettings;
        event EventHandler<EventArgs> About;

        string SpLicLogin { get; set; }
        string SpLicPassword { get; set; }

        string HonestSignOMSID { get; set; }
        string HonestSignConnectionId { get; set; }
        string HonestSignOrganizationInn { get; set; }
        bool HonestSignUseSandbox { get; set; }
        HonestSignProductGroupLocalized SelectedHonestSignProductGroup { get; set; }
        HonestSignCertificateLocalized SelectedHonestSignCertificate { get; set; }

        string OzonClientId { get; set; }
        string OzonApiKey { get; set; }
        string WildberriesToken { get; set; }

        /// <summary>
        /// Each exchange mode flag has its own checked-changed event further down, and
        /// SetFileSystemControlEnabled works alongside them.
        /// </summary>
        bool IsFlashDriverExchange { get; set; }
        bool IsFileSystemExchange { get; set; }
        string ExchangeDirectory { get; set; }

        string VetisLogin { get; set; }
        string VetisPassword { get; set; }
        string VetisApiKey { get; set; }
        string VetisServiceId { get; set; }
        string VetisIssuerId { get; set; }
        string VetisMercuryLogin { get; set; }
        string VetisEnterpriseGuid { get; set; }
        bool VetisUseSandbox { get; set; }
        event EventHandler<EventArgs> LinkVetisActivityLocation;
        event EventHandler<EventArgs> CreateSandboxProductionVsd;

        /// <summary>
        /// The Selected* properties above pick from the arrays passed to these two setters.
        /// </summary>
        void SetHonestSignAvailableProductGroups(HonestSignProductGroupLocalized[] productGroups);
        void SetHonestSignAvailableCertificates(HonestSignCertificateLocalized[] certificates);
        event EventHandler<EventArgs> FlashDriveCheckedChanged;
        event EventHandler<EventArgs> FileSystemCheckedChanged;
        bool AskConfirmation(string message, string title);
        void SetFileSystemControlEnabled(bool enabled);
    }
}
