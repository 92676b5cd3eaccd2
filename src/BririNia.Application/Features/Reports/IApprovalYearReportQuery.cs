/*
 * Yearly valid-approval counts for one approval type or for all types, each with an optional end
 * year and a year count defaulting to 12.
 */
namespace BririNia.Application.Features.Reports;

public interface IApprovalYearReportQuery
{
    Task<ValidApprovalsPerYearResponse> GetValidApprovalsCountPerYear(
        CancellationToken cancellationToken,
        int? endYear = null,
        int? numberOfYears = 12,
        string approvalType = "TG");

    Task<AllValidApprovalsPerYearResponse> GetAllValidApprovalsCountPerYear(
        CancellationToken cancellationToken,
        int? endYear = null,
        int? numberOfYears = 12);
}
