/*
 * Loads valid person approvals whose validity end date or missing-invoice date falls on a given
 * calendar day, optionally narrowed to one discipline, and maps them to DTOs. Both public methods
 * start from the shared candidate query, add their own date condition, pass the result through the
 * discipline filter, then run it and map the entities. Only the date parts are compared, so the
 * time of day on either side never affects a match.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed class PersonApprovalNotificationQuery(
    CertContext dbContext)
    : IPersonApprovalNotificationQuery
{

    public async Task<List<PersonApprovalDto>> GetPersonApprovalsByValidToDateAsync(
        DateTime notificationDate,
        Int32? disciplineId,
        CancellationToken cancellationToken = default)
    {
        // An approval without a ValidToDate never matches, and one ending at any time on the
        // notification day does.
        var entities = await ApplyDisciplineFilter(
                GetCandidateQuery()
                    .Where(approval =>
                        approval.ValidToDate.HasValue &&
                        approval.ValidToDate.Value.Date == notificationDate.Date),
                disciplineId)
            .ToListAsync(cancellationToken);

        return PersonApprovalMapper.ToPersonApprovalDtos(entities);
    }

    public async Task<List<PersonApprovalDto>> GetPersonApprovalsWithMissingInvoiceAsync(
        DateTime notificationDate,
        Int32? disciplineId,
        CancellationToken cancellationToken = default)
    {
        // All three conditions must hold: the flag must be set and its date must fall on the
        // notification day.
        var entities = await ApplyDisciplineFilter(
                GetCandidateQuery()
                    .Where(approval =>
                        approval.MissingInvoiceInfo &&
                        approval.MissingInvoiceInfoDate.HasValue &&
                        approval.MissingInvoiceInfoDate.Value.Date == notificationDate.Date),
                disciplineId)
            .ToListAsync(cancellationToken);

        return PersonApprovalMapper.ToPersonApprovalDtos(entities);
    }

    private static IQueryable<PersonApproval> ApplyDisciplineFilter(
        IQueryable<PersonApproval> query,
        Int32? disciplineId)
    {
        // With no discipline given, approvals of every discipline are returned.
        if (disciplineId == null)
            return query;

        // An approval's own discipline takes precedence, and the standard's discipline is used
        // only when the approval has none. For example, an approval with discipline 3 whose
        // standard has discipline 5 does not match a filter of 5.
        return query.Where(approval =>
            approval.ApprovalDisciplineId == disciplineId.Value ||
            approval.ApprovalDisciplineId == null &&
            approval.Standard != null &&
            approval.Standard.ApprovalDisciplineId == disciplineId.Value);
    }

    private IQueryable<PersonApproval> GetCandidateQuery()
    {
        // Rows are read without tracking because they are only mapped. The status filter and the
        // related person, status and discipline are loaded for both notification kinds.
        return dbContext.PersonApprovals
            .AsNoTracking()
            .Where(approval => approval.ApprovalStatusId == (int)ApprovalStatusId.Valid)
            .Include(approval => approval.CertifiedPerson)
            .Include(approval => approval.ApprovalStatus)
            .Include(approval => approval.ApprovalDiscipline);
    }
}
