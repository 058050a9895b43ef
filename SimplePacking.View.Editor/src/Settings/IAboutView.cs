using SimplePacking.View.Base;

namespace SimplePacking.View.Editor.Settings
{
    /// <summary>
    /// Read-only information screen whose values are set by the presenter.
    /// </summary>
    public interface IAboutView : IViewAsync
    {
        string AppName { get; set; }
        string Version { get; set; }
        string CopyRight { get; set; }
        /// <summary>
        /// License text is passed as RTF markup, not plain text.
        /// </summary>
        string LicenseRtf { get; set; }
    }
}
