/*
 * Decides pending access requests: approval grants or revokes logon access, or accepts a name
 * change with no person changes, then marks the request approved; rejection only records the
 * decision. Requests are loaded tracked, changed and saved, then re-read through the injected
 * query so callers get the detail projection. A request that is no longer pending is not changed,
 * and its current state is returned.
 */
using BririNia.Application.Features.AccessRequests;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.AccessRequests;

/// <summary>EF Core implementation of access request decisions.</summary>
public sealed class AccessRequestRepository(
    CertContext context,
    IAccessRequestQuery query) : IAccessRequestRepository
{
    /// <summary>
    /// Returns null for an unknown id; otherwise returns the refreshed request plus, for a grant
    /// that newly gave logon access, the email to provision.
    /// </summary>
    public async Task<AccessRequestDecision?> ApproveAsync(
        Guid id,
        int decidedByEmployeeId,
        DateTime decidedAt,
        string? decisionNote,
        CancellationToken cancellationToken = default)
    {
        AccessRequest? request = await context.AccessRequests
            .FirstOrDefaultAsync(candidate => candidate.Id == id, cancellationToken);
        if (request is null)
        {
            return null;
        }

        // A repeated approval of an already decided request returns the stored state with no
        // provisioning email.
        if (request.Status != AccessRequestStatus.Pending)
        {
            return await LoadDecisionAsync(request.Id, provisioningEmail: null, cancellationToken);
        }

        // An unsupported kind throws before any change is made or saved.
        string? provisioningEmail = request.Kind switch
        {
            AccessRequestKind.Grant => await GrantAsync(request, cancellationToken),
            AccessRequestKind.Revoke => await RevokeAsync(request, cancellationToken),
            AccessRequestKind.NameChange => null,
            _ => throw new InvalidOperationException(
                $"Access request {request.Id} has unsupported kind {request.Kind}."
            )
        };

        request.Status = AccessRequestStatus.Approved;
        request.DecidedAt = decidedAt;
        request.DecidedByEmployeeId = decidedByEmployeeId;
        request.DecisionNote = string.IsNullOrWhiteSpace(decisionNote)
            ? null
            : decisionNote.Trim();

        await context.SaveChangesAsync(cancellationToken);
        return await LoadDecisionAsync(request.Id, provisioningEmail, cancellationToken);
    }

    public async Task<AccessRequestDto?> RejectAsync(
        Guid id,
        int decidedByEmployeeId,
        DateTime decidedAt,
        string? decisionNote,
        CancellationToken cancellationToken = default)
    {
        AccessRequest? request = await context.AccessRequests
            .FirstOrDefaultAsync(candidate => candidate.Id == id, cancellationToken);
        if (request is null)
        {
            return null;
        }

        // Only a pending request is rejected; a request with any other status is returned as
        // stored, without error.
        if (request.Status == AccessRequestStatus.Pending)
        {
            request.Status = AccessRequestStatus.Rejected;
            request.DecidedAt = decidedAt;
            request.DecidedByEmployeeId = decidedByEmployeeId;
            request.DecisionNote = string.IsNullOrWhiteSpace(decisionNote)
                ? null
                : decisionNote.Trim();
            await context.SaveChangesAsync(cancellationToken);
        }

        return await query.GetAsync(request.Id, cancellationToken);
    }

    /// <summary>
    /// Ensures the person exists, has logon access and is linked to the request's company, then
    /// records that person as the request's target.
    /// </summary>
    private async Task<string?> GrantAsync(
        AccessRequest request,
        CancellationToken cancellationToken)
    {
        Person person = await FindOrCreatePersonAsync(request, cancellationToken);
        bool hadLogonAccess = person.LogonAccess;
        // A person just created by FindOrCreatePersonAsync is unsaved and still has Id 0, so it
        // cannot have a link yet.
        bool hasCompanyLink = person.Id != 0 &&
            await context.CompanyPeople.AnyAsync(
                link => link.PersonId == person.Id && link.CompanyId == request.CompanyId,
                cancellationToken
            );

        if (!hasCompanyLink)
        {
            context.CompanyPeople.Add(new CompanyPerson
            {
                Person = person,
                CompanyId = request.CompanyId,
                Email = person.Email ?? string.Empty
            });
        }

        person.LogonAccess = true;
        // This save assigns a new person's database Id, which the request needs before the
        // approval save.
        await context.SaveChangesAsync(cancellationToken);
        request.TargetPersonId = person.Id;

        // A person whose LogonAccess was already true, or who has no email, yields null, so
        // provisioning is signalled only when access is newly given.
        return !hadLogonAccess && !string.IsNullOrWhiteSpace(person.Email)
            ? person.Email
            : null;
    }

    /// <summary>
    /// Turns off the person's logon access but removes only their links to the request's company.
    /// Throws when the request has no target or the target person no longer exists.
    /// </summary>
    private async Task<string?> RevokeAsync(
        AccessRequest request,
        CancellationToken cancellationToken)
    {
        if (!request.TargetPersonId.HasValue)
        {
            throw new InvalidOperationException(
                $"Access request {request.Id} is a revoke without a target person."
            );
        }

        Person person = await context.People
            .FirstOrDefaultAsync(
                candidate => candidate.Id == request.TargetPersonId.Value,
                cancellationToken
            ) ?? throw new InvalidOperationException(
                $"Target person {request.TargetPersonId} for access request {request.Id} no longer exists."
            );

        person.LogonAccess = false;
        List<CompanyPerson> links = await context.CompanyPeople
            .Where(link => link.PersonId == person.Id && link.CompanyId == request.CompanyId)
            .ToListAsync(cancellationToken);
        context.CompanyPeople.RemoveRange(links);

        await context.SaveChangesAsync(cancellationToken);
        return null;
    }

    /// <summary>
    /// Matches people by trimmed, lower-cased email, preferring one already linked to the request's
    /// company, else the first one returned. With no match, a new person is added to the context
    /// but not saved here.
    /// </summary>
    private async Task<Person> FindOrCreatePersonAsync(
        AccessRequest request,
        CancellationToken cancellationToken)
    {
        string normalizedEmail = request.RequestedEmail.Trim().ToLowerInvariant();
        List<Person> candidates = await context.People
            .Where(person => person.NormalizedEmail == normalizedEmail)
            .ToListAsync(cancellationToken);
        if (candidates.Count > 0)
        {
            List<int> linkedPersonIds = await context.CompanyPeople
                .Where(link => link.CompanyId == request.CompanyId)
                .Select(link => link.PersonId)
                .ToListAsync(cancellationToken);

            return candidates.FirstOrDefault(person => linkedPersonIds.Contains(person.Id))
                ?? candidates[0];
        }

        (string firstName, string lastName) = SplitName(request.RequestedName);
        Person created = new()
        {
            FirstName = firstName,
            LastName = lastName,
            Email = request.RequestedEmail.Trim(),
            Phone = request.RequestedPhone,
            Comment = request.RequestedTitle
        };
        context.People.Add(created);
        return created;
    }

    /// <summary>
    /// Example: "A B C" gives ("A B", "C"), "A" gives ("A", "A"), and a blank name gives "Ukjent"
    /// for both parts.
    /// </summary>
    private static (string FirstName, string LastName) SplitName(string requestedName)
    {
        string[] parts = requestedName.Trim().Split(
            ' ',
            StringSplitOptions.RemoveEmptyEntries
        );

        return parts.Length switch
        {
            0 => ("Ukjent", "Ukjent"),
            1 => (parts[0], parts[0]),
            _ => (string.Join(' ', parts[..^1]), parts[^1])
        };
    }

    /// <summary>
    /// Re-reads the request through the query, which also loads the target person's company links;
    /// returns null only if the request is gone.
    /// </summary>
    private async Task<AccessRequestDecision?> LoadDecisionAsync(
        Guid id,
        string? provisioningEmail,
        CancellationToken cancellationToken)
    {
        AccessRequestDto? request = await query.GetAsync(id, cancellationToken);
        return request is null ? null : new AccessRequestDecision(request, provisioningEmail);
    }
}
