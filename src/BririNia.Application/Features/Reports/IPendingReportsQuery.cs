/*
 * Two unpaged report lists, contracts pending and renewals pending, each returned whole with
 * cancellation.
 */
namespace BririNia.Application.Features.Reports;

public interface IPendingReportsQuery
{
    Task<List<ContractPendingReportDto>> GetContractPendingReport(CancellationToken cancellationToken);

    Task<List<RenewalPendingReportDto>> GetRenewalPendingReport(CancellationToken cancellationToken);
}
