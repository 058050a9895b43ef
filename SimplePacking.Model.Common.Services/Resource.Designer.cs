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
        internal static string SendCheck_ProductGroupUnknown => ResourceManager.GetString("SendCheck_ProductGroupUnknown", Culture);
        internal static string SendCheck_ProductGroupMixed => ResourceManager.GetString("SendCheck_ProductGroupMixed", Culture);
        internal static string SendCheck_InnRequired => ResourceManager.GetString("SendCheck_InnRequired", Culture);
        internal static string SendCheck_InnInvalid => ResourceManager.GetString("SendCheck_InnInvalid", Culture);
        internal static string SendCheck_TnVedRequired => ResourceManager.GetString("SendCheck_TnVedRequired", Culture);
        internal static string SendCheck_TnVedInvalid => ResourceManager.GetString("SendCheck_TnVedInvalid", Culture);
        internal static string SendCheck_VsdRequired => ResourceManager.GetString("SendCheck_VsdRequired", Culture);
        internal static string SendCheck_VsdInvalid => ResourceManager.GetString("SendCheck_VsdInvalid", Culture);
        internal static string SendCheck_CertificatesIncomplete => ResourceManager.GetString("SendCheck_CertificatesIncomplete", Culture);
        internal static string SendCheck_WaterLicenceRequired => ResourceManager.GetString("SendCheck_WaterLicenceRequired", Culture);
        internal static string Vsd_ExpiresBeforeReport => ResourceManager.GetString("Vsd_ExpiresBeforeReport", Culture);
    }
}
