namespace SimplePackingDesktop
{
    /// <summary>
    /// Strongly typed access to Resource.resx.
    /// </summary>
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
            => resourceMan ??= new global::System.Resources.ResourceManager("SimplePackingDesktop.Resource", typeof(Resource).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string MainWindow_Title => ResourceManager.GetString("MainWindow_Title", Culture);
        internal static string Menu_Exchange => ResourceManager.GetString("Menu_Exchange", Culture);
        internal static string Menu_PackingList => ResourceManager.GetString("Menu_PackingList", Culture);
        internal static string Menu_BoxPackingList => ResourceManager.GetString("Menu_BoxPackingList", Culture);
        internal static string Menu_PalletPackingList => ResourceManager.GetString("Menu_PalletPackingList", Culture);
        internal static string Exchange_Title => ResourceManager.GetString("Exchange_Title", Culture);
        internal static string Exchange_Sync => ResourceManager.GetString("Exchange_Sync", Culture);
        internal static string Exchange_Settings => ResourceManager.GetString("Exchange_Settings", Culture);
        internal static string Exchange_LastExchange => ResourceManager.GetString("Exchange_LastExchange", Culture);
        internal static string Exchange_Never => ResourceManager.GetString("Exchange_Never", Culture);
        internal static string ExchangeSettings_Title => ResourceManager.GetString("ExchangeSettings_Title", Culture);
        internal static string ExchangeSettings_FlashDrive => ResourceManager.GetString("ExchangeSettings_FlashDrive", Culture);
        internal static string ExchangeSettings_FileSystem => ResourceManager.GetString("ExchangeSettings_FileSystem", Culture);
        internal static string ExchangeSettings_Save => ResourceManager.GetString("ExchangeSettings_Save", Culture);
        internal static string Report_Box => ResourceManager.GetString("Report_Box", Culture);
        internal static string Report_Pallet => ResourceManager.GetString("Report_Pallet", Culture);
        internal static string Report_Tpic => ResourceManager.GetString("Report_Tpic", Culture);
        internal static string Report_Product => ResourceManager.GetString("Report_Product", Culture);
        internal static string Report_Gtin => ResourceManager.GetString("Report_Gtin", Culture);
        internal static string Report_Boxes => ResourceManager.GetString("Report_Boxes", Culture);
        internal static string Report_Portions => ResourceManager.GetString("Report_Portions", Culture);
        internal static string Report_NetWeight => ResourceManager.GetString("Report_NetWeight", Culture);
        internal static string Report_GrossWeight => ResourceManager.GetString("Report_GrossWeight", Culture);
        internal static string Report_DateTime => ResourceManager.GetString("Report_DateTime", Culture);
    }
}
