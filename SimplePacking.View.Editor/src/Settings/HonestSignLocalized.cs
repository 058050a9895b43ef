namespace SimplePacking.View.Editor.Settings
{
    /// <summary>
    /// A product group with the name shown for it.
    /// </summary>
    public class HonestSignProductGroupLocalized
    {
    }

    /// <summary>
    /// A signing certificate with the text shown for it.
    /// </summary>
    public class HonestSignCertificateLocalized
    {
    }
}
