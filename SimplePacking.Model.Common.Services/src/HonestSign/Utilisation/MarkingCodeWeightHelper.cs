namespace SimplePacking.Model.Common.Services.HonestSign.Utilisation
{
    public static class MarkingCodeWeightHelper
    {
        private const string WeightMarker = "\u001D3103";

        /// <summary>
        /// The same rule as the order-code migration: GS + "3103" + six digits are cut out and the
        /// rest is kept; any other code is returned as it is.
        /// </summary>
        public static string ToOrderCode(string markingCode)
        {
            var index = markingCode?.IndexOf(WeightMarker, System.StringComparison.Ordinal) ?? -1;
            if (index < 0 || markingCode.Length < index + WeightMarker.Length + 6)
            {
                return markingCode;
            }

            for (var i = index + WeightMarker.Length; i < index + WeightMarker.Length + 6; i++)
            {
                if (markingCode[i] < '0' || markingCode[i] > '9')
                {
                    return markingCode;
                }
            }

            return markingCode.Substring(0, index) + markingCode.Substring(index + WeightMarker.Length + 6);
        }
    }
}
