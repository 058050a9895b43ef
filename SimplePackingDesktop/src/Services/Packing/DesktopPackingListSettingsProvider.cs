using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Model.OperatorWorkplace.Services.Packing;

namespace SimplePackingDesktop.Services.Packing
{
    /// <summary>
    /// The packing-list settings; a mode with no template set gets the default one that
    /// Utils.UploadDefaultPackingLists writes.
    /// </summary>
    internal sealed class DesktopPackingListSettingsProvider : IPackingListSettingsProvider
    {
        private readonly ISettingsService _settingsService;

        public DesktopPackingListSettingsProvider(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public async Task<PackingListSettings> GetAsync(CancellationToken cancellationToken)
        {
            // Read off the caller's context, so a caller that waits on the UI thread is not left
            // waiting for that thread.
            var settings = (await Task.Run(() => _settingsService.GetSettingsAsync<PackingListSettings>(cancellationToken)).ConfigureAwait(false)).Value;
            foreach (PackingMode mode in System.Enum.GetValues(typeof(PackingMode)))
            {
                if (!settings.BoxTemplates.ContainsKey(mode))
                    settings.BoxTemplates[mode] = Path.Combine(Utils.PackingListTemplatesDir, "Box", "Default", "Шаблон упаковочного листа на ящик.repx");
                if (!settings.PalletTemplates.ContainsKey(mode))
                    settings.PalletTemplates[mode] = Path.Combine(Utils.PackingListTemplatesDir, "Pallete", "Default", "Шаблон упаковочного листа на паллету (1).repx");
            }

            return settings;
        }
    }
}
