/*
 * Gathers read-only diagnostic data about one person for an admin view: a summary with usage
 * counts and warnings, plus three paged lists of approvals, holder-contact uses and company links.
 * GetPersonDiagnosticsAsync first turns an id or an email into one person id, then runs a chain of
 * separate count queries against that id and derives warnings from two of the counts. Each paged
 * method checks that the person exists, gets page and page size from the base class's
 * NormalizePaging, builds one ordered query, counts it and then fetches a single page of it. Every
 * query goes through the shared DbContext without change tracking and is awaited before the next
 * one starts, because one EF Core context does not allow parallel operations.
 */
using BririNia.Application.Features.Admin;
using BririNia.Application.Features.AdminDiagnostics;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.AdminDiagnostics;

public sealed class PersonDiagnosticsQuery : AdminDiagnosticsQueryBase, IPersonDiagnosticsQuery
{
    public PersonDiagnosticsQuery(CertContext dbContext)
        : base(dbContext)
    {
    }

    /// <summary>
    /// Accepts exactly one of personId or email, since ResolvePersonIdAsync rejects both or
    /// neither. Each count below is its own database round trip, so the summary may mix counts read
    /// at slightly different moments.
    /// </summary>
    public async Task<PersonDiagnosticsResultDto> GetPersonDiagnosticsAsync(
        int? personId,
        string? email,
        CancellationToken cancellationToken = default)
    {
        var resolvedPersonId = await ResolvePersonIdAsync(personId, email, cancellationToken);

        var summary = await DbContext.People
            .AsNoTracking()
            .Where(p => p.Id == resolvedPersonId)
            .Select(p => new PersonSummaryProjection
            {
                Id = p.Id,
                Discriminator = p.Discriminator,
                FirstName = p.FirstName,
                LastName = p.LastName,
                Name = p.Name,
                Email = p.Email,
                PrivateEmail = p.PrivateEmail
            })
            .FirstOrDefaultAsync(cancellationToken);

        // Guards the later dereferences of summary: with no matching People row the call throws
        // KeyNotFoundException instead of returning a partial result.
        if (summary == null)
        {
            throw new KeyNotFoundException($"Fant ikke person {resolvedPersonId}.");
        }

        // Null when the person has no Employees row. The summary then reports null employee
        // number, user name and former-employee flag, and the former-employee check below yields
        // 0.
        var employee = await DbContext.Employees
            .AsNoTracking()
            .Where(e => e.Id == resolvedPersonId)
            .Select(e => new EmployeeProjection
            {
                EmployeeNumber = e.EmployeeNumber,
                UserName = e.UserName,
                FormerEmployee = e.FormerEmployee
            })
            .FirstOrDefaultAsync(cancellationToken);

        var personApprovalCount = await DbContext.PersonApprovals
            .AsNoTracking()
            .CountAsync(pa => pa.CertifiedPersonId == resolvedPersonId, cancellationToken);

        // Counts only HolderContactId. The mismatch query further down narrows the same set of
        // product approvals.
        var holderContactUsageCount = await DbContext.ProductApprovals
            .AsNoTracking()
            .CountAsync(pa => pa.HolderContactId == resolvedPersonId, cancellationToken);

        // Counts only the ApprovalOfficer role, while the former-employee count below also
        // includes head of research and revision officer.
        var approvalOfficerUsageCount = await DbContext.Approvals
            .AsNoTracking()
            .CountAsync(a => a.ApprovalOfficerId == resolvedPersonId, cancellationToken);

        var companyLinkCount = await DbContext.CompanyPeople
            .AsNoTracking()
            .CountAsync(cp => cp.PersonId == resolvedPersonId, cancellationToken);

        // Counts product approvals where the person is holder contact, the approval has a holder
        // company, and no CompanyPeople row links that company to this person. Approvals without a
        // holder are skipped. Example: three such approvals, one with no holder, one whose holder
        // is linked and one whose holder is not, give 1.
        var holderContactMismatchCount = await DbContext.ProductApprovals
            .AsNoTracking()
            .CountAsync(pa => pa.HolderContactId == resolvedPersonId && pa.HolderId != null &&
                !DbContext.CompanyPeople.Any(cp => cp.CompanyId == pa.HolderId && cp.PersonId == resolvedPersonId),
                cancellationToken);

        // Runs only when an Employees row exists with FormerEmployee true; a null or false flag
        // gives 0 without a query. The OR predicate tests each approval once, so an approval
        // holding the person in two roles adds 1, not 2.
        var formerEmployeeAssignmentCount = employee?.FormerEmployee == true
            ? await DbContext.Approvals
                .AsNoTracking()
                .CountAsync(a =>
                    a.ApprovalOfficerId == resolvedPersonId ||
                    a.HeadOfResearchId == resolvedPersonId ||
                    a.RevisionOfficerId == resolvedPersonId,
                    cancellationToken)
            : 0;

        // Only these two counts produce warnings. An empty list means neither condition was found,
        // not that the person has no usages.
        var warnings = new List<ApprovalDiagnosticsWarningDto>();
        if (holderContactMismatchCount > 0)
        {
            warnings.Add(new ApprovalDiagnosticsWarningDto
            {
                Code = "HolderContactNotLinkedToHolderCompany",
                Severity = "warning",
                Message = $"Personen brukes som innehaverkontakt i {holderContactMismatchCount} godkjenninger uten firmakontakt-link."
            });
        }

        if (formerEmployeeAssignmentCount > 0)
        {
            warnings.Add(new ApprovalDiagnosticsWarningDto
            {
                Code = "FormerEmployeeAssignment",
                Severity = "warning",
                Message = $"Tidligere ansatt er fortsatt tilordnet {formerEmployeeAssignmentCount} godkjenninger."
            });
        }

        return new PersonDiagnosticsResultDto
        {
            Summary = new PersonDiagnosticsSummaryDto
            {
                PersonId = summary.Id,
                Discriminator = summary.Discriminator,
                FirstName = summary.FirstName,
                LastName = summary.LastName,
                Name = summary.Name,
                Email = summary.Email,
                PrivateEmail = summary.PrivateEmail,
                EmployeeNumber = employee?.EmployeeNumber,
                UserName = employee?.UserName,
                FormerEmployee = employee?.FormerEmployee,
                PersonApprovalCount = personApprovalCount,
                HolderContactUsageCount = holderContactUsageCount,
                ApprovalOfficerUsageCount = approvalOfficerUsageCount,
                CompanyLinkCount = companyLinkCount,
                HolderContactMismatchCount = holderContactMismatchCount,
                FormerEmployeeAssignmentCount = formerEmployeeAssignmentCount
            },
            Warnings = warnings
        };
    }

    /// <summary>
    /// The person must exist, otherwise KeyNotFoundException is thrown before any paging work. One
    /// result row is produced per role per approval, so the same approval can show up several times
    /// with different UsageType values.
    /// </summary>
    public async Task<PersonApprovalUsagesPageDto> GetPersonApprovalUsagesAsync(
        int personId,
        int page,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        await EnsurePersonExistsAsync(personId, cancellationToken);

        // The normalized values, not the raw arguments, drive Skip and Take and are echoed back in
        // the result.
        var (normalizedPage, normalizedPageSize) = NormalizePaging(page, pageSize, 50);

        // All four row queries project to the same DTO with members assigned in the same order, so
        // EF Core can combine them with Concat into a single database query.
        var personApprovalRows = DbContext.PersonApprovals
            .AsNoTracking()
            .Where(pa => pa.CertifiedPersonId == personId)
            .Select(pa => new PersonApprovalUsageRowDto
            {
                UsageType = "CertifiedPersonApproval",
                ApprovalId = pa.Id,
                Discriminator = pa.Discriminator,
                ApprovalTypeCode = pa.ApprovalType.Code ?? string.Empty,
                ApprovalNumber = pa.Number ?? string.Empty,
                ApprovalCode = ((pa.ApprovalType.Code ?? string.Empty) + " " + (pa.Number ?? string.Empty)).Trim(),
                ApprovalName = pa.Name ?? string.Empty,
                ApprovalStatusId = pa.ApprovalStatusId,
                ApprovalStatusName = pa.ApprovalStatus != null ? pa.ApprovalStatus.Name : null,
                ValidToDate = pa.ValidToDate
            });

        var approvalOfficerRows = DbContext.Approvals
            .AsNoTracking()
            .Where(a => a.ApprovalOfficerId == personId)
            .Select(a => new PersonApprovalUsageRowDto
            {
                UsageType = "ApprovalOfficer",
                ApprovalId = a.Id,
                Discriminator = a.Discriminator,
                ApprovalTypeCode = a.ApprovalType.Code ?? string.Empty,
                ApprovalNumber = a.Number ?? string.Empty,
                ApprovalCode = ((a.ApprovalType.Code ?? string.Empty) + " " + (a.Number ?? string.Empty)).Trim(),
                ApprovalName = a.Name ?? string.Empty,
                ApprovalStatusId = a.ApprovalStatusId,
                ApprovalStatusName = a.ApprovalStatus != null ? a.ApprovalStatus.Name : null,
                ValidToDate = a.ValidToDate
            });

        var headOfResearchRows = DbContext.Approvals
            .AsNoTracking()
            .Where(a => a.HeadOfResearchId == personId)
            .Select(a => new PersonApprovalUsageRowDto
            {
                UsageType = "HeadOfResearch",
                ApprovalId = a.Id,
                Discriminator = a.Discriminator,
                ApprovalTypeCode = a.ApprovalType.Code ?? string.Empty,
                ApprovalNumber = a.Number ?? string.Empty,
                ApprovalCode = ((a.ApprovalType.Code ?? string.Empty) + " " + (a.Number ?? string.Empty)).Trim(),
                ApprovalName = a.Name ?? string.Empty,
                ApprovalStatusId = a.ApprovalStatusId,
                ApprovalStatusName = a.ApprovalStatus != null ? a.ApprovalStatus.Name : null,
                ValidToDate = a.ValidToDate
            });

        var revisionOfficerRows = DbContext.Approvals
            .AsNoTracking()
            .Where(a => a.RevisionOfficerId == personId)
            .Select(a => new PersonApprovalUsageRowDto
            {
                UsageType = "RevisionOfficer",
                ApprovalId = a.Id,
                Discriminator = a.Discriminator,
                ApprovalTypeCode = a.ApprovalType.Code ?? string.Empty,
                ApprovalNumber = a.Number ?? string.Empty,
                ApprovalCode = ((a.ApprovalType.Code ?? string.Empty) + " " + (a.Number ?? string.Empty)).Trim(),
                ApprovalName = a.Name ?? string.Empty,
                ApprovalStatusId = a.ApprovalStatusId,
                ApprovalStatusName = a.ApprovalStatus != null ? a.ApprovalStatus.Name : null,
                ValidToDate = a.ValidToDate
            });

        // Concat keeps duplicates, unlike Union, so an approval where the person is both approval
        // officer and head of research yields two rows. Sorting by UsageType groups the rows by
        // role before ordering them by code.
        var query = personApprovalRows
            .Concat(approvalOfficerRows)
            .Concat(headOfResearchRows)
            .Concat(revisionOfficerRows)
            .OrderBy(x => x.UsageType)
            .ThenBy(x => x.ApprovalCode);

        // The count and the page fetch run the same composed query as two separate database calls.
        var totalCount = await query.CountAsync(cancellationToken);
        // Rounds up so a partial last page counts as a page: 101 rows at page size 50 give 2.02,
        // reported as 3 pages. No rows gives 0 pages.
        var totalPages = totalCount == 0 ? 0 : (int)Math.Ceiling(totalCount / (double)normalizedPageSize);
        // Page 3 with page size 50 skips 100 rows and takes up to the next 50.
        var rows = await query
            .Skip((normalizedPage - 1) * normalizedPageSize)
            .Take(normalizedPageSize)
            .ToListAsync(cancellationToken);

        return new PersonApprovalUsagesPageDto
        {
            PersonId = personId,
            Page = normalizedPage,
            PageSize = normalizedPageSize,
            TotalCount = totalCount,
            TotalPages = totalPages,
            Rows = rows
        };
    }

    /// <summary>
    /// Lists every product approval where the person is holder contact, sorted by approval code,
    /// with a per-row mismatch flag.
    /// </summary>
    public async Task<PersonHolderContactUsagesPageDto> GetPersonHolderContactUsagesAsync(
        int personId,
        int page,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        await EnsurePersonExistsAsync(personId, cancellationToken);

        var (normalizedPage, normalizedPageSize) = NormalizePaging(page, pageSize, 50);

        var query = DbContext.ProductApprovals
            .AsNoTracking()
            .Where(pa => pa.HolderContactId == personId)
            .Select(pa => new PersonHolderContactUsageRowDto
            {
                ProductApprovalId = pa.Id,
                ApprovalTypeCode = pa.ApprovalType.Code ?? string.Empty,
                ApprovalNumber = pa.Number ?? string.Empty,
                ApprovalCode = ((pa.ApprovalType.Code ?? string.Empty) + " " + (pa.Number ?? string.Empty)).Trim(),
                ApprovalName = pa.Name ?? string.Empty,
                HolderCompanyId = pa.HolderId,
                HolderCompanyName = pa.Holder != null ? pa.Holder.Name : null,
                HolderContactMismatch = pa.HolderId != null &&
                    !DbContext.CompanyPeople.Any(cp => cp.CompanyId == pa.HolderId && cp.PersonId == personId),
                ApprovalStatusId = pa.ApprovalStatusId,
                ApprovalStatusName = pa.ApprovalStatus != null ? pa.ApprovalStatus.Name : null,
                ValidToDate = pa.ValidToDate
            })
            .OrderBy(x => x.ApprovalCode);

        // Paging follows the same count-then-fetch pattern as GetPersonApprovalUsagesAsync,
        // including 0 total pages for an empty result.
        var totalCount = await query.CountAsync(cancellationToken);
        var totalPages = totalCount == 0 ? 0 : (int)Math.Ceiling(totalCount / (double)normalizedPageSize);
        var rows = await query
            .Skip((normalizedPage - 1) * normalizedPageSize)
            .Take(normalizedPageSize)
            .ToListAsync(cancellationToken);

        return new PersonHolderContactUsagesPageDto
        {
            PersonId = personId,
            Page = normalizedPage,
            PageSize = normalizedPageSize,
            TotalCount = totalCount,
            TotalPages = totalPages,
            Rows = rows
        };
    }

    /// <summary>
    /// Lists the person's CompanyPeople rows joined to their company, sorted by company name, where
    /// a missing name sorts as an empty string.
    /// </summary>
    public async Task<PersonCompanyLinksPageDto> GetPersonCompanyLinksAsync(
        int personId,
        int page,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        await EnsurePersonExistsAsync(personId, cancellationToken);

        var (normalizedPage, normalizedPageSize) = NormalizePaging(page, pageSize, 50);

        var query = DbContext.CompanyPeople
            .AsNoTracking()
            .Where(cp => cp.PersonId == personId)
            .Select(cp => new PersonCompanyLinkRowDto
            {
                CompanyPersonId = cp.Id,
                CompanyId = cp.CompanyId,
                CompanyName = cp.Company.Name ?? string.Empty,
                CompanyOrgNumber = cp.Company.OrgNumber,
                CompanyCustomerNumber = cp.Company.CustomerNumber,
                LinkEmail = cp.Email
            })
            .OrderBy(x => x.CompanyName);

        var totalCount = await query.CountAsync(cancellationToken);
        var totalPages = totalCount == 0 ? 0 : (int)Math.Ceiling(totalCount / (double)normalizedPageSize);
        var rows = await query
            .Skip((normalizedPage - 1) * normalizedPageSize)
            .Take(normalizedPageSize)
            .ToListAsync(cancellationToken);

        return new PersonCompanyLinksPageDto
        {
            PersonId = personId,
            Page = normalizedPage,
            PageSize = normalizedPageSize,
            TotalCount = totalCount,
            TotalPages = totalPages,
            Rows = rows
        };
    }

    /// <summary>
    /// Returns one person id for the id or the email lookup. An invalid or missing id throws here,
    /// while ambiguous or empty email results are left to the base class's ResolveSingleLookup.
    /// </summary>
    private async Task<int> ResolvePersonIdAsync(int? personId, string? email, CancellationToken cancellationToken)
    {
        // Adds one for each lookup given and demands a total of exactly one. A whitespace-only
        // email counts as absent, so an id with a blank email is accepted, while an id together
        // with a real email throws.
        if ((personId.HasValue ? 1 : 0) + (!string.IsNullOrWhiteSpace(email) ? 1 : 0) != 1)
        {
            throw new ArgumentException("Oppgi nøyaktig ett oppslag: personId eller email.");
        }

        if (personId.HasValue)
        {
            if (personId.Value <= 0)
            {
                throw new ArgumentException("personId må være større enn 0.", nameof(personId));
            }

            await EnsurePersonExistsAsync(personId.Value, cancellationToken);
            return personId.Value;
        }

        // The earlier check guarantees a non-blank email on this path, which is why the
        // null-forgiving operator is used.
        var normalizedEmail = NormalizeEmail(email!);
        // Compares the normalized input with the stored NormalizedEmail column and with a
        // lowercased Email, so rows whose NormalizedEmail is empty can still match. Distinct keeps
        // only one entry per id.
        var candidateIdsByPrimary = await DbContext.People
            .AsNoTracking()
            .Where(p => p.NormalizedEmail == normalizedEmail ||
                        (p.Email ?? string.Empty).ToLower() == normalizedEmail)
            .Select(p => p.Id)
            .Distinct()
            .ToListAsync(cancellationToken);

        // PrivateEmail is searched only when no primary email matched, so a primary match always
        // takes priority even if other people's private emails also match.
        if (candidateIdsByPrimary.Count == 0)
        {
            candidateIdsByPrimary = await DbContext.People
                .AsNoTracking()
                .Where(p => (p.PrivateEmail ?? string.Empty).ToLower() == normalizedEmail)
                .Select(p => p.Id)
                .Distinct()
                .ToListAsync(cancellationToken);
        }

        // The label passed on carries the email exactly as the caller supplied it, not the
        // normalized form.
        return ResolveSingleLookup(candidateIdsByPrimary, $"email '{email}'");
    }

    /// <summary>
    /// Treats null as empty, then trims and lowercases with invariant culture: " ABC " becomes
    /// "abc".
    /// </summary>
    private static string NormalizeEmail(string value)
    {
        return (value ?? string.Empty).Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Shared existence check that throws KeyNotFoundException, so each public method fails the
    /// same way for an unknown id.
    /// </summary>
    private async Task EnsurePersonExistsAsync(int personId, CancellationToken cancellationToken)
    {
        var exists = await DbContext.People
            .AsNoTracking()
            .AnyAsync(p => p.Id == personId, cancellationToken);

        if (!exists)
        {
            throw new KeyNotFoundException($"Fant ikke person {personId}.");
        }
    }

    /// <summary>
    /// Projection target for the summary query, so only the listed People columns are read instead
    /// of the whole entity.
    /// </summary>
    private sealed class PersonSummaryProjection
    {
        public int Id { get; set; }
        public string Discriminator { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string? PrivateEmail { get; set; }
    }

    /// <summary>
    /// FormerEmployee is nullable, and only an explicit true triggers the former-employee
    /// assignment count.
    /// </summary>
    private sealed class EmployeeProjection
    {
        public int EmployeeNumber { get; set; }
        public string UserName { get; set; } = string.Empty;
        public bool? FormerEmployee { get; set; }
    }
}
