/*
 * Exposes the localized caption for the production-date dialog through a public static property.
 */
namespace SimplePacking.Model.Common.Services.ProductionDate
{
    public static class ProductionDateResources
    {
        public static string DialogCaption => Resource.ProductionDate_Caption;
    }
}
