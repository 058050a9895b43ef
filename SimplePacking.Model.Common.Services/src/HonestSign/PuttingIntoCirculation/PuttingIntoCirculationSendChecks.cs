/*
 * Checks a putting-into-circulation document before sending and returns one message per problem
 * field instead of failing. ResolveProductGroupMessage maps each marking code to its GTIN, then
 * through the project's Products table to a product group, and requires all codes to share one
 * group. The group it yields goes into Check, where only the water-licence rule reads it.
 * VsdExpirationCheck compares the document's expiration date with a VSD's expiry at the precision
 * the VSD gives. Each check returns null for a field that is fine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.Vetis.Models;

namespace SimplePacking.Model.Common.Services.HonestSign
{
    /// <summary>
    /// One message per field of the document, or null where the field is fine.
    /// </summary>
    public class PuttingIntoCirculationSendProblems
    {
        public string? ProducerInn { get; set; }
        public string? OwnerInn { get; set; }
        public string? ParticipantInn { get; set; }
        public string? TnVed { get; set; }
        public string? Vsd { get; set; }

        /// <summary>
        /// The VSD field holds no valid UUID for goods that need none: it is emptied, not flagged.
        /// </summary>
        public bool ClearVsd { get; set; }
        public string? Certificates { get; set; }
        public string? Water { get; set; }
    }

    public static class PuttingIntoCirculationSendChecks
    {
        /// <summary>
        /// The one product group of the GTINs inside the codes; a message when a group is unknown
        /// or the codes belong to several.
        /// </summary>
        public static string? ResolveProductGroupMessage(global::Common.Project project, IEnumerable<string> uitCodes, string fallbackProductGroup,
            out HonestSignProductGroup? productGroup)
        {
            // A code with no readable GTIN passes a null GTIN, so the project lookup finds no row
            // and the fallback group name decides; a name that matches no known group yields null
            // for that code.
            var groups = uitCodes
                .Select(code => ProductGroupResolver.ResolveByGtin(project, ProductGroupResolver.GtinOfCode(code), fallbackProductGroup))
                .ToList();
            productGroup = groups.FirstOrDefault();
            // An empty code list counts as unknown, as does any code whose group could not be
            // resolved; the out value is reset so the caller gets no partial group with a message.
            if (groups.Count == 0 || groups.Any(g => g == null))
            {
                productGroup = null;
                return Resource.SendCheck_ProductGroupUnknown;
            }

            // Groups are compared by ApiName. Example: codes that resolve to groups A, A and B
            // give two distinct names, so the mixed-group message is returned.
            if (groups.Select(g => g.ApiName).Distinct().Count() > 1)
            {
                productGroup = null;
                return Resource.SendCheck_ProductGroupMixed;
            }

            return null;
        }

        public static PuttingIntoCirculationSendProblems Check(string producerInn, string ownerInn, string participantInn, string productionType,
            string tnVed, string vsdNumber, bool veterinaryControl, HonestSignProductGroup? productGroup,
            List<CertificateDocumentData> certificates, List<Licence> licences)
        {
            // Parsed once and used twice: for the Vsd message and for the ClearVsd flag.
            var vsdValid = Guid.TryParse(vsdNumber, out _);
            // ParticipantInn may be blank only for contract production, and TNVED must be exactly
            // ten digits. A VSD is required and must parse as a GUID only under veterinary
            // control. Without veterinary control, a non-empty value that is not a GUID sets
            // ClearVsd instead of giving a message. A certificate with a blank type or number, or
            // a date in year 1 (an unset DateTime), makes the list incomplete. For water goods, a
            // missing or empty licence list, or any licence without a number or date, gives the
            // licence message.
            return new PuttingIntoCirculationSendProblems
            {
                ProducerInn = CheckInn(producerInn, required: true),
                OwnerInn = CheckInn(ownerInn, required: true),
                ParticipantInn = CheckInn(participantInn, required: !IntroduceGoodsProductionTypes.IsContract(productionType)),
                TnVed = string.IsNullOrWhiteSpace(tnVed) ? Resource.SendCheck_TnVedRequired
                    : IsDigits(tnVed, 10) ? null : Resource.SendCheck_TnVedInvalid,
                Vsd = !veterinaryControl || vsdValid ? null
                    : string.IsNullOrWhiteSpace(vsdNumber) ? Resource.SendCheck_VsdRequired : Resource.SendCheck_VsdInvalid,
                ClearVsd = !veterinaryControl && !vsdValid && !string.IsNullOrEmpty(vsdNumber),
                Certificates = (certificates ?? new List<CertificateDocumentData>())
                    .Any(c => string.IsNullOrWhiteSpace(c.CertificateType) || string.IsNullOrWhiteSpace(c.CertificateNumber) || c.CertificateDate.Year <= 1)
                    ? Resource.SendCheck_CertificatesIncomplete : null,
                Water = productGroup?.IsWater == true
                    && (licences == null || licences.Count == 0 || licences.Any(l => string.IsNullOrWhiteSpace(l.LicenceNumber) || l.LicenceDate.Year <= 1))
                    ? Resource.SendCheck_WaterLicenceRequired : null,
            };
        }

        /// <summary>
        /// A blank INN is a problem only when it is required; a filled one must be 10 or 12 digits.
        /// Example: an 8-digit value gives the invalid message.
        /// </summary>
        private static string? CheckInn(string inn, bool required)
        {
            if (string.IsNullOrWhiteSpace(inn))
                return required ? Resource.SendCheck_InnRequired : null;
            return IsDigits(inn, 10) || IsDigits(inn, 12) ? null : Resource.SendCheck_InnInvalid;
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only ASCII 0–9.
        /// </summary>
        private static bool IsDigits(string value, int length) => value.Length == length && value.All(char.IsDigit);
    }

    public static class VsdExpirationCheck
    {
        /// <summary>
        /// A message when the document's expiration date falls after the VSD's expiry, compared at
        /// the precision the VSD gives; null when either date or the precision is unknown.
        /// </summary>
        public static string? Check(DateTime? reportExpirationDate, DateTime? vsdExpiryDate, VetDatePrecision precision)
        {
            // With either date missing or an unknown precision there is nothing to compare, so
            // there is no message.
            if (reportExpirationDate == null || vsdExpiryDate == null || precision == VetDatePrecision.Unknown)
                return null;

            // Both dates are cut to the same precision, so finer parts of a date cannot cause a
            // mismatch. Example at Month precision: a report date on the 20th and a VSD expiry on
            // the 3rd of the same month both become the 1st, so there is no message. A report date
            // in the following month gives one.
            DateTime Truncate(DateTime date) => precision == VetDatePrecision.Year ? new DateTime(date.Year, 1, 1)
                : precision == VetDatePrecision.Month ? new DateTime(date.Year, date.Month, 1) : date.Date;
            // The message shows the VSD expiry only as precisely as it is known.
            var format = precision == VetDatePrecision.Year ? "yyyy" : precision == VetDatePrecision.Month ? "MM.yyyy" : "dd.MM.yyyy";
            return Truncate(reportExpirationDate.Value) > Truncate(vsdExpiryDate.Value)
                ? string.Format(Resource.Vsd_ExpiresBeforeReport, vsdExpiryDate.Value.ToString(format))
                : null;
        }
    }
}
