namespace SimplePacking.Presenter.OperatorWorkplace
{
    /// <summary>
    /// Strongly typed access to Resource.resx.
    /// </summary>
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
            => resourceMan ??= new global::System.Resources.ResourceManager("SimplePacking.Presenter.OperatorWorkplace.Resource", typeof(Resource).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string Error_ProjectLoadingError => ResourceManager.GetString("Error_ProjectLoadingError", Culture);
        internal static string Error_ErrorSeverityError => ResourceManager.GetString("Error_ErrorSeverityError", Culture);
        internal static string Error_SubscriptionExpiredError => ResourceManager.GetString("Error_SubscriptionExpiredError", Culture);
        internal static string Error_SpbProjectFileNotFound => ResourceManager.GetString("Error_SpbProjectFileNotFound", Culture);
        internal static string Error_FailedToUpdateDevices => ResourceManager.GetString("Error_FailedToUpdateDevices", Culture);
        internal static string Error_DeviceIsNotAllowed => ResourceManager.GetString("Error_DeviceIsNotAllowed", Culture);
        internal static string Message_ExchangeDirectoryUnavailable => ResourceManager.GetString("Message_ExchangeDirectoryUnavailable", Culture);
        internal static string Error_ExchangeDirectoryPathMustBeAbsolute => ResourceManager.GetString("Error_ExchangeDirectoryPathMustBeAbsolute", Culture);
        internal static string Error_UnexpectedError => ResourceManager.GetString("Error_UnexpectedError", Culture);
        internal static string Warning_SubsriptionAboutToBeExpiredMessage => ResourceManager.GetString("Warning_SubsriptionAboutToBeExpiredMessage", Culture);
        internal static string Warning_SubsriptionAboutToBeExpiredTitle => ResourceManager.GetString("Warning_SubsriptionAboutToBeExpiredTitle", Culture);
        internal static string Exchange_UnclosedAggregationWarning => ResourceManager.GetString("Exchange_UnclosedAggregationWarning", Culture);
        internal static string Exchange => ResourceManager.GetString("Exchange", Culture);
        internal static string Exchange_Busy => ResourceManager.GetString("Exchange_Busy", Culture);
        internal static string ExchangeIsFail => ResourceManager.GetString("ExchangeIsFail", Culture);
        internal static string Exchange_Completed => ResourceManager.GetString("Exchange_Completed", Culture);
    }
}
