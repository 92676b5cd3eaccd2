/*
 * Holds an EF Core expression that projects an access request straight onto its DTO, so a query
 * using it reads only the listed columns instead of loading the entity.
 */
using System.Linq.Expressions;
using BririNia.Application.Features.AccessRequests;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.AccessRequests;

// An access request as its review document; the target person's company links are read apart (AccessRequestQuery.GetAsync).
internal static class AccessRequestProjection
{
    /// <summary>
    /// Copies each field one to one and follows no navigation, so a missing related row cannot make
    /// this projection fail.
    /// </summary>
    internal static readonly Expression<Func<AccessRequest, AccessRequestDto>> Expression = request => new AccessRequestDto
    {
        Id = request.Id,
        Kind = request.Kind,
        Status = request.Status,
        SubmittedAt = request.SubmittedAt,
        CompanyId = request.CompanyId,
        TargetPersonId = request.TargetPersonId,
        RequestedName = request.RequestedName,
        RequestedEmail = request.RequestedEmail,
        RequestedPhone = request.RequestedPhone,
        RequestedTitle = request.RequestedTitle,
        DecidedAt = request.DecidedAt,
        DecidedByEmployeeId = request.DecidedByEmployeeId,
        DecisionNote = request.DecisionNote
    };
}
