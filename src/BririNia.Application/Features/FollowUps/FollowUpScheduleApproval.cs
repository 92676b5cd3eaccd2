/*
 * One approval's scheduling inputs: its dates, inspection and control settings (each given as id,
 * frequency and interval), and its products.
 */
namespace BririNia.Application.Features.FollowUps;

public sealed record FollowUpScheduleApproval(
    int ApprovalId,
    int? ProjectId,
    DateTime? IssuedDate,
    DateTime? CertificateExpirationDate,
    int InspectionFrequencyId,
    int InspectionFrequency,
    int InspectionInterval,
    int ControlFrequencyId,
    int ControlFrequency,
    int ControlInterval,
    IReadOnlyList<FollowUpScheduleProduct> Products);
