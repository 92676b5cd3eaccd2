/*
 * Reads, creates and updates approval fees on CertContext, and saves each change at once. Creating
 * maps the input to a new entity and adds it. Updating changes an entity that the caller passes
 * in, so it is saved only if this context tracks that entity. An entity returned by
 * GetApprovalFeeAsync on the same context is tracked.
 */
using BririNia.Application.Features.ControlFees;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.ControlFees;

// Creates and updates approval fees through ControlFeeMapper's entity mappings.
public sealed class ControlFeeRepository(CertContext dbContext) : IControlFeeRepository
{
    public async Task<ApprovalFee?> GetApprovalFeeAsync(int approvalFeeId, CancellationToken cancellationToken)
    {
        // FindAsync returns the entity that the context already tracks without running a query,
        // and otherwise loads it. It gives null when no row has the id.
        return await dbContext.ApprovalFees.FindAsync([approvalFeeId], cancellationToken);
    }

    public async Task<ApprovalFeeDto> CreateApprovalFeeAsync(ApprovalFeeCreateUpdateDto approvalFee, CancellationToken cancellationToken)
    {
        var entity = ControlFeeMapper.ToApprovalFee(approvalFee);
        dbContext.ApprovalFees.Add(entity);
        // The DTO is mapped after saving, so it carries any key that the database generated.
        await dbContext.SaveChangesAsync(cancellationToken);
        return ControlFeeMapper.ToApprovalFeeDto(entity);
    }

    public async Task<ApprovalFeeDto> UpdateApprovalFeeAsync(ApprovalFee approvalFee, ApprovalFeeCreateUpdateDto update, CancellationToken cancellationToken)
    {
        ControlFeeMapper.UpdateApprovalFee(update, approvalFee);
        await dbContext.SaveChangesAsync(cancellationToken);
        return ControlFeeMapper.ToApprovalFeeDto(approvalFee);
    }
}
