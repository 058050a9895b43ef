namespace SimplePacking.Presenter.Editor
{
    /// <summary>
    /// Strongly typed access to Resource.resx.
    /// </summary>
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
            => resourceMan ??= new global::System.Resources.ResourceManager("SimplePacking.Presenter.Editor.Resource", typeof(Resource).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string ProductionTasks => ResourceManager.GetString("ProductionTasks", Culture);
        internal static string ProductionTasks_Message_NoAvailableDevices => ResourceManager.GetString("ProductionTasks_Message_NoAvailableDevices", Culture);
        internal static string ProductionTasks_Title_Edit => ResourceManager.GetString("ProductionTasks_Title_Edit", Culture);
        internal static string ProductionTasks_Button_Save => ResourceManager.GetString("ProductionTasks_Button_Save", Culture);
        internal static string ProductionTasks_Message_PlanCannotBeReduced => ResourceManager.GetString("ProductionTasks_Message_PlanCannotBeReduced", Culture);
        internal static string ProductionTasks_Unit_Pieces => ResourceManager.GetString("ProductionTasks_Unit_Pieces", Culture);
        internal static string ProductionTasks_Unit_Kg => ResourceManager.GetString("ProductionTasks_Unit_Kg", Culture);
        internal static string ProductionTasks_Status_Sent => ResourceManager.GetString("ProductionTasks_Status_Sent", Culture);
        internal static string ProductionTasks_Status_InProgress => ResourceManager.GetString("ProductionTasks_Status_InProgress", Culture);
        internal static string ProductionTasks_Status_Completed => ResourceManager.GetString("ProductionTasks_Status_Completed", Culture);
        internal static string ProductionTasks_Status_Cancelled => ResourceManager.GetString("ProductionTasks_Status_Cancelled", Culture);
        internal static string ProductionTasks_Status_Draft => ResourceManager.GetString("ProductionTasks_Status_Draft", Culture);
        internal static string HonestSign_PuttingIntoCirculation => ResourceManager.GetString("HonestSign_PuttingIntoCirculation", Culture);
        internal static string SendDocumentSuccessfuly => ResourceManager.GetString("SendDocumentSuccessfuly", Culture);
        internal static string PuttingIntoCirculation_FormCaption_Resend => ResourceManager.GetString("PuttingIntoCirculation_FormCaption_Resend", Culture);
        internal static string CertificateTypes_CONFORMITY_CERTIFICATE => ResourceManager.GetString("CertificateTypes_CONFORMITY_CERTIFICATE", Culture);
        internal static string CertificateTypes_CONFORMITY_DECLARATION => ResourceManager.GetString("CertificateTypes_CONFORMITY_DECLARATION", Culture);
        internal static string CertificateTypes_STATE_REGISTRATION_CERTIFICATE => ResourceManager.GetString("CertificateTypes_STATE_REGISTRATION_CERTIFICATE", Culture);
        internal static string Vsd_AutoSelectedHint => ResourceManager.GetString("Vsd_AutoSelectedHint", Culture);
        internal static string Vsd_MultipleExactHint => ResourceManager.GetString("Vsd_MultipleExactHint", Culture);
        internal static string Vsd_CandidatesHint => ResourceManager.GetString("Vsd_CandidatesHint", Culture);
        internal static string Vsd_NoneForGtin => ResourceManager.GetString("Vsd_NoneForGtin", Culture);
        internal static string Error_Title => ResourceManager.GetString("Error_Title", Culture);
        internal static string Error_LicenseServerUnavailable => ResourceManager.GetString("Error_LicenseServerUnavailable", Culture);
        internal static string Error_Unauthorized => ResourceManager.GetString("Error_Unauthorized", Culture);
        internal static string Error_UnexpectedError => ResourceManager.GetString("Error_UnexpectedError", Culture);
    }
}
