/*
 * Answers yes-or-no existence questions against the database. Each method runs a no-tracking
 * AnyAsync query for one id in one table of the injected CertContext, and returns that task
 * without awaiting it. Issuer and employer checks both query Companies, so one id gives the same
 * answer to both.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

/// <summary>
/// The context comes from the primary constructor and is shared by every method. The class holds no
/// other state.
/// </summary>
public sealed class PersonApprovalMutationFacts(CertContext dbContext)
    : IPersonApprovalMutationFacts
{

    /// <summary>
    /// AsNoTracking keeps these lookups from attaching entities to the context, and AnyAsync asks
    /// only whether a match exists.
    /// </summary>
    public Task<bool> IssuerExistsAsync(
        Int32 issuerId,
        CancellationToken cancellationToken = default)
    {
        return dbContext.Companies
            .AsNoTracking()
            .AnyAsync(
                company => company.Id == issuerId,
                cancellationToken);
    }

    /// <summary>
    /// Any company row counts as an employer.
    /// </summary>
    public Task<bool> EmployerExistsAsync(
        Int32 employerId,
        CancellationToken cancellationToken = default)
    {
        return dbContext.Companies
            .AsNoTracking()
            .AnyAsync(
                company => company.Id == employerId,
                cancellationToken);
    }

    public Task<bool> StandardExistsAsync(
        Int32 standardId,
        CancellationToken cancellationToken = default)
    {
        return dbContext.ApprovalStandards
            .AsNoTracking()
            .AnyAsync(
                standard => standard.Id == standardId,
                cancellationToken);
    }

    public Task<bool> PersonApprovalExistsAsync(
        Int32 personApprovalId,
        CancellationToken cancellationToken = default)
    {
        return dbContext.PersonApprovals
            .AsNoTracking()
            .AnyAsync(
                approval => approval.Id == personApprovalId,
                cancellationToken);
    }

    public Task<bool> CertifiedPersonExistsAsync(
        Int32 certifiedPersonId,
        CancellationToken cancellationToken = default)
    {
        return dbContext.CertifiedPeople
            .AsNoTracking()
            .AnyAsync(
                person => person.Id == certifiedPersonId,
                cancellationToken);
    }
}
