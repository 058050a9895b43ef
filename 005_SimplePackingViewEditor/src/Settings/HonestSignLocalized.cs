using SimplePacking.Model.Common.Services.HonestSign.Models;

namespace SimplePacking.View.Editor.Settings
{
    /// <summary>
    /// A product group with the name shown for it.
    /// </summary>
    public class HonestSignProductGroupLocalized
    {
        public HonestSignProductGroup ProductGroup { get; set; }
        public string DisplayName { get; set; }

        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// A signing certificate with the text shown for it.
    /// </summary>
    public class HonestSignCertificateLocalized
    {
        public string Thumbprint { get; set; }
        public string DisplayName { get; set; }

        public override string ToString() => DisplayName;
    }
}
