namespace SimplePacking.View.Editor.Impl.HonestSign
{
    /// <summary>
    /// Strongly typed access to Resource.resx.
    /// </summary>
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
            => resourceMan ??= new global::System.Resources.ResourceManager("SimplePacking.View.Editor.Impl.HonestSign.Resource", typeof(Resource).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string DeviceMarkingCodesBalance_ButtonRefresh => ResourceManager.GetString("DeviceMarkingCodesBalance_ButtonRefresh", Culture);
        internal static string DeviceMarkingCodesBalance_ButtonExcel => ResourceManager.GetString("DeviceMarkingCodesBalance_ButtonExcel", Culture);
        internal static string DeviceMarkingCodesBalance_ColumnDeviceName => ResourceManager.GetString("DeviceMarkingCodesBalance_ColumnDeviceName", Culture);
        internal static string DeviceMarkingCodesBalance_ColumnDeviceCode => ResourceManager.GetString("DeviceMarkingCodesBalance_ColumnDeviceCode", Culture);
        internal static string DeviceMarkingCodesBalance_ColumnGtin => ResourceManager.GetString("DeviceMarkingCodesBalance_ColumnGtin", Culture);
        internal static string GridColumnName_Product => ResourceManager.GetString("GridColumnName_Product", Culture);
        internal static string DeviceMarkingCodesBalance_ColumnRemaining => ResourceManager.GetString("DeviceMarkingCodesBalance_ColumnRemaining", Culture);
        internal static string DeviceMarkingCodesBalance_ColumnExpiringSoon => ResourceManager.GetString("DeviceMarkingCodesBalance_ColumnExpiringSoon", Culture);
        internal static string DeviceMarkingCodesBalance_ColumnWatch => ResourceManager.GetString("DeviceMarkingCodesBalance_ColumnWatch", Culture);
        internal static string DeviceMarkingCodesBalance_ColumnMinRemaining => ResourceManager.GetString("DeviceMarkingCodesBalance_ColumnMinRemaining", Culture);
        internal static string DeviceMarkingCodesBalance_ColumnCapturedAt => ResourceManager.GetString("DeviceMarkingCodesBalance_ColumnCapturedAt", Culture);
        internal static string DeviceMarkingCodesBalance_ColumnStatus => ResourceManager.GetString("DeviceMarkingCodesBalance_ColumnStatus", Culture);
        internal static string DeviceMarkingCodesBalance_Status_Ordering => ResourceManager.GetString("DeviceMarkingCodesBalance_Status_Ordering", Culture);
        internal static string DeviceMarkingCodesBalance_Status_WaitingExport => ResourceManager.GetString("DeviceMarkingCodesBalance_Status_WaitingExport", Culture);
        internal static string DeviceMarkingCodesBalance_Status_OrderError => ResourceManager.GetString("DeviceMarkingCodesBalance_Status_OrderError", Culture);
        internal static string DeviceMarkingCodesBalance_Title => ResourceManager.GetString("DeviceMarkingCodesBalance_Title", Culture);
        internal static string DeviceMarkingCodesBalance_ExcelFilter => ResourceManager.GetString("DeviceMarkingCodesBalance_ExcelFilter", Culture);
        internal static string ProductionTask_Device => ResourceManager.GetString("ProductionTask_Device", Culture);
        internal static string ProductionTask_Name => ResourceManager.GetString("ProductionTask_Name", Culture);
        internal static string ProductionTask_Tolerance => ResourceManager.GetString("ProductionTask_Tolerance", Culture);
        internal static string ProductionTask_Plan => ResourceManager.GetString("ProductionTask_Plan", Culture);
        internal static string ProductionTask_Unit => ResourceManager.GetString("ProductionTask_Unit", Culture);
        internal static string PuttingIntoCirculation_Caption => ResourceManager.GetString("PuttingIntoCirculation_Caption", Culture);
        internal static string PuttingIntoCirculation_ProducerInn => ResourceManager.GetString("PuttingIntoCirculation_ProducerInn", Culture);
        internal static string PuttingIntoCirculation_OwnerInn => ResourceManager.GetString("PuttingIntoCirculation_OwnerInn", Culture);
        internal static string PuttingIntoCirculation_ParticipantInn => ResourceManager.GetString("PuttingIntoCirculation_ParticipantInn", Culture);
        internal static string PuttingIntoCirculation_ProductionType => ResourceManager.GetString("PuttingIntoCirculation_ProductionType", Culture);
        internal static string PuttingIntoCirculation_ProductionDate => ResourceManager.GetString("PuttingIntoCirculation_ProductionDate", Culture);
        internal static string PuttingIntoCirculation_CertificateDate => ResourceManager.GetString("PuttingIntoCirculation_CertificateDate", Culture);
        internal static string PuttingIntoCirculation_WellNumber => ResourceManager.GetString("PuttingIntoCirculation_WellNumber", Culture);
        internal static string PuttingIntoCirculation_LicenceDate => ResourceManager.GetString("PuttingIntoCirculation_LicenceDate", Culture);
        internal static string PuttingIntoCirculation_TnVed => ResourceManager.GetString("PuttingIntoCirculation_TnVed", Culture);
        internal static string PuttingIntoCirculation_Vsd => ResourceManager.GetString("PuttingIntoCirculation_Vsd", Culture);
        internal static string PuttingIntoCirculation_Certificates => ResourceManager.GetString("PuttingIntoCirculation_Certificates", Culture);
        internal static string PuttingIntoCirculation_Licences => ResourceManager.GetString("PuttingIntoCirculation_Licences", Culture);
        internal static string PuttingIntoCirculation_Add => ResourceManager.GetString("PuttingIntoCirculation_Add", Culture);
        internal static string PuttingIntoCirculation_Delete => ResourceManager.GetString("PuttingIntoCirculation_Delete", Culture);
        internal static string PuttingIntoCirculation_Send => ResourceManager.GetString("PuttingIntoCirculation_Send", Culture);
        internal static string Vsd_Title => ResourceManager.GetString("Vsd_Title", Culture);
        internal static string Vsd_Select => ResourceManager.GetString("Vsd_Select", Culture);
        internal static string Vsd_ExpiryDate => ResourceManager.GetString("Vsd_ExpiryDate", Culture);
    }
}
