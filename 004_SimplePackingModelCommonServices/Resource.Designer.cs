namespace SimplePacking.Model.Common.Services
{
    /// <summary>
    /// Strongly typed access to Resource.resx.
    /// </summary>
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
            => resourceMan ??= new global::System.Resources.ResourceManager("SimplePacking.Model.Common.Services.Resource", typeof(Resource).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string ProductionDate_ProjectNotLoaded => ResourceManager.GetString("ProductionDate_ProjectNotLoaded", Culture);
        internal static string ProductionDate_VariableNotFound => ResourceManager.GetString("ProductionDate_VariableNotFound", Culture);
        internal static string ProductionDate_NotSet => ResourceManager.GetString("ProductionDate_NotSet", Culture);
        internal static string ProductionDate_InvalidType => ResourceManager.GetString("ProductionDate_InvalidType", Culture);
        internal static string ProductionDate_Caption => ResourceManager.GetString("ProductionDate_Caption", Culture);
    }
}
