using System.IO;
using Newtonsoft.Json;

namespace SimplePackingDesktop
{
    /// <summary>
    /// The station's own settings, kept in Settings.json under Utils.SPDDir; read on first use.
    /// </summary>
    public class Settings
    {
        private static Settings _instance;

        public static Settings Instance => _instance ??= Load();

        /// <summary>
        /// "English" or "Russian"; anything else leaves the culture as it is.
        /// </summary>
        public string Language { get; set; }
        public bool IsUsedPLUKeyboard { get; set; }

        /// <summary>
        /// Device id of the PLU keyboard.
        /// </summary>
        public string PLUKeyboard { get; set; }

        private static string FileName => Path.Combine(Utils.SPDDir, "Settings.json");

        private static Settings Load()
            => File.Exists(FileName) ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(FileName)) ?? new Settings() : new Settings();
    }
}
