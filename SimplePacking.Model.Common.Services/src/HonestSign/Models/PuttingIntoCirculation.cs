using System;
using System.Collections.Generic;

namespace SimplePacking.Model.Common.Services.HonestSign.Models
{
    /// <summary>
    /// A document putting marked goods into circulation (TrueAPI LP_INTRODUCE_GOODS).
    /// </summary>
    public class PuttingIntoCirculation
    {
        public int PuttingIntoCirculationId { get; set; }
        public string Gtin { get; set; }
        public string ProducerINN { get; set; }
        public string OwnerINN { get; set; }
        public string ParticipantINN { get; set; }
        public DateTime ProductionDate { get; set; }
        public string ProductionType { get; set; }
        public string ProductGroup { get; set; }
        public DateTime? ReportExpirationDate { get; set; }
        public int? BulkIssueOrderId { get; set; }
        public string BulkIssueOrderName { get; set; }

        /// <summary>
        /// The document id TrueAPI gave on sending.
        /// </summary>
        public string Identifier { get; set; }
        public DateTime? SentDate { get; set; }
        public DocumentStatus Status { get; set; }
        public string? LastError { get; set; }
        public DateTime? LastErrorAt { get; set; }
        public List<PuttingIntoCirculationProduct> Products { get; set; } = new List<PuttingIntoCirculationProduct>();
    }

    public class PuttingIntoCirculationProduct
    {
        public int PuttingIntoCirculationProductId { get; set; }
        public string UitCode { get; set; }
        public bool VeterinaryControl { get; set; }
        public string TnvedCode { get; set; }

        /// <summary>
        /// The UUID of the veterinary document.
        /// </summary>
        public string VsdNumber { get; set; }
        public List<CertificateDocumentData> CertificateDocumentDatas { get; set; } = new List<CertificateDocumentData>();
        public List<Licence> Licences { get; set; } = new List<Licence>();
    }

    public class CertificateDocumentData
    {
        public int CertificateDocumentDataId { get; set; }
        public string CertificateType { get; set; }
        public string CertificateNumber { get; set; }
        public DateTime CertificateDate { get; set; }

        /// <summary>
        /// Number of the well, for drinking water.
        /// </summary>
        public string WellNumber { get; set; }
    }

    /// <summary>
    /// A licence for the use of subsoil, for drinking water.
    /// </summary>
    public class Licence
    {
        public int LicenceId { get; set; }
        public string LicenceNumber { get; set; }
        public DateTime LicenceDate { get; set; }
    }

    public class DocumentStatus
    {
        public string ApiName { get; set; }
    }

    public class DocumentStatuses
    {
        public static DocumentStatuses Instance { get; } = new DocumentStatuses();

        public DocumentStatus InProgress => new DocumentStatus { ApiName = "IN_PROGRESS" };
    }

    public class HonestSignSettings
    {
        /// <summary>
        /// API name of the product group used when the project names none.
        /// </summary>
        public string ProductGroup { get; set; }
    }

    /// <summary>
    /// An Honest Sign product group (TrueAPI product_group).
    /// </summary>
    public class HonestSignProductGroup
    {
        public HonestSignProductGroup(string apiName, bool isWater = false)
        {
            ApiName = apiName;
            IsWater = isWater;
        }

        public string ApiName { get; }
        public bool IsWater { get; }

        public static IReadOnlyList<HonestSignProductGroup> All { get; } = new[]
        {
            new HonestSignProductGroup("milk"),
            new HonestSignProductGroup("water", isWater: true),
            new HonestSignProductGroup("petfood"),
            new HonestSignProductGroup("meat"),
        };
    }
}
