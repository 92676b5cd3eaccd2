/*
 * Reads the approval fees, the control fee summary and the projects that carry control fees, each
 * as a separate call.
 */
using BririNia.Application.Features.Projects;

namespace BririNia.Application.Features.ControlFees;

public interface IControlFeeQuery
{
    Task<List<ApprovalFeeDto>> GetApprovalFeesAsync(CancellationToken cancellationToken);
    Task<ControlFeeAggregateDto> GetControlFeeAggregateAsync(CancellationToken cancellationToken);
    Task<List<ProjectDto>> GetProjectsWithControlFeesAsync(CancellationToken cancellationToken);
}
