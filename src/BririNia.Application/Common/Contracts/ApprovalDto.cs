using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Utility;

namespace BririNia.Application.Common.Contracts;

public class ApprovalDto
{
    public int Id { get; set; }
    public string? Number { get; set; }
    public bool Accredited { get; set; }
    public string? Name { get; set; }
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public int ApprovalStatusId { get; set; }
    public DateTime? ValidToDate { get; set; }
    public string? Discriminator { get; set; }
    public List<ApprovalDuplicateDto> Duplicates { get; set; } = [];
    public List<ApprovalCoverageDto> CoveredCertificates { get; set; } = [];
    public List<ApprovalCoverageDto> CoveredBy { get; set; } = [];
}
