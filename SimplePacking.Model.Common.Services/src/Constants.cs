namespace SimplePacking.Model.Common
{
    public static class Constants
    {
        /// <summary>
        /// Folder under the application directory that holds the unpacked current project.
        /// </summary>
        public const string SPDCurrentProjectDir = "CurrentProject";

        /// <summary>
        /// Fonts folder, both inside an SPB package and under the current project folder.
        /// </summary>
        public const string FontsDir = "Fonts";
    }
}
