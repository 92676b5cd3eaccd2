/*
 * Loads an approval fee by id and creates or updates one; update takes the loaded entity, so a
 * caller fetches it first and checks for null.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.ControlFees;

public interface IControlFeeRepository
{
    Task<ApprovalFee?> GetApprovalFeeAsync(int approvalFeeId, CancellationToken cancellationToken);
    Task<ApprovalFeeDto> CreateApprovalFeeAsync(ApprovalFeeCreateUpdateDto approvalFee, CancellationToken cancellationToken);
    Task<ApprovalFeeDto> UpdateApprovalFeeAsync(ApprovalFee approvalFee, ApprovalFeeCreateUpdateDto update, CancellationToken cancellationToken);
}
