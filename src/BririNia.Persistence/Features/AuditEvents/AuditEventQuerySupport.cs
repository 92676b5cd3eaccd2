/*
 * Reads audit events from the context, applies optional filters, counts and pages them newest
 * first, and projects them into AuditEventDto objects. After the rows are loaded, each page is
 * filled in two passes: one attaches approval data found from the table name, primary key or JSON
 * values, and one attaches display names for ids stored in the old and new JSON values. Both
 * public queries share the pagination rules, the projection and these two passes. The approval
 * reference filter runs its own database query first and then adds a subquery that executes as
 * part of the count and page queries.
 */
using System.Globalization;
using BririNia.Application.Features.AuditEvents;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.AuditEvents;

internal sealed class AuditEventQuerySupport
{
    /// <summary>
    /// Used as the parameter default and whenever a caller passes a page size of zero or less.
    /// </summary>
    private const int DefaultPageSize = 50;
    /// <summary>
    /// Upper cap on page size; a request for 500 rows per page is cut to 200.
    /// </summary>
    private const int MaxPageSize = 200;
    /// <summary>
    /// Caps how many approval ids an approval reference search can match; the newest ids (highest
    /// Id) are kept.
    /// </summary>
    private const int MaxApprovalRefMatches = 500;
    /// <summary>
    /// The digits-only pattern carries two % wildcards, so the length check against this value plus
    /// one requires at least three digits: "AB-123" gives "%123%" (length 5, used), while "12"
    /// gives "%12%" (length 4, skipped).
    /// </summary>
    private const int MinApprovalLookupDigitLength = 3;
    /// <summary>
    /// Table names are compared to AuditEvent.TableName exactly, in SQL and with ordinal comparison
    /// in memory, so their casing must match the stored values.
    /// </summary>
    private const string TableApprovals = "Approvals";
    private const string TablePersonApprovals = "PersonApprovals";
    private const string TableProductApprovalProductStandards = "ProductApprovalProductStandards";
    private const string TableProductApprovalProductGroups = "ProductApprovalProductGroups";
    private const string TableProductApprovalCprGroups = "ProductApprovalCprGroups";
    private const string TablePersonApprovalScopes = "PersonApprovalScopes";
    private const string TablePeople = "People";

    /// <summary>
    /// Every query here uses AsNoTracking, so results are read-only snapshots and the context
    /// tracks nothing.
    /// </summary>
    private readonly CertContext _dbContext;

    public AuditEventQuerySupport(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Non-blank string filters and date bounds combine with AND, and null or whitespace strings
    /// are ignored. With fetchAll the page settings are ignored, every match is returned, and
    /// totalPages is 1 (or 0 when nothing matches).
    /// </summary>
    public async Task<AuditEventQueryPage> QueryAuditEventsAsync(
        string? tableName = null,
        string? primaryKey = null,
        string? action = null,
        string? changedBy = null,
        DateTime? fromDate = null,
        DateTime? toDate = null,
        string? approvalRef = null,
        int page = 1,
        int pageSize = DefaultPageSize,
        bool fetchAll = false,
        CancellationToken cancellationToken = default)
    {
        var (normalizedPage, normalizedPageSize) = NormalizePagination(page, pageSize);

        var query = _dbContext.AuditEvents
            .AsNoTracking();

        if (!string.IsNullOrWhiteSpace(tableName))
            query = query.Where(a => a.TableName == tableName);

        // Matches the exact key or a composite key that begins with the value followed by a comma,
        // so "42" finds "42" and "42,7" but not "420".
        if (!string.IsNullOrWhiteSpace(primaryKey))
            query = query.Where(a =>
                a.PrimaryKey == primaryKey ||
                EF.Functions.Like(a.PrimaryKey, primaryKey + ",%"));

        if (!string.IsNullOrWhiteSpace(action))
            query = query.Where(a => a.Action == action);

        if (!string.IsNullOrWhiteSpace(changedBy))
            query = query.Where(a => a.ChangedBy == changedBy);

        // Both date bounds are inclusive.
        if (fromDate.HasValue)
            query = query.Where(a => a.CreatedDate >= fromDate.Value);

        if (toDate.HasValue)
            query = query.Where(a => a.CreatedDate <= toDate.Value);

        // When approvalRef is given, this awaits a query on Approvals before anything else runs
        // and returns the query restricted to matching audit event ids.
        query = await ApplyApprovalReferenceFilterAsync(query, approvalRef, cancellationToken);

        // The count runs before paging, so totalCount covers every filtered match and not just the
        // current page.
        var totalCount = await query.CountAsync(cancellationToken);
        // Example: 101 matches with page size 50 gives Math.Ceiling(2.02) = 3 pages.
        var totalPages = totalCount == 0
            ? 0
            : fetchAll ? 1 : (int)Math.Ceiling(totalCount / (double)normalizedPageSize);

        // Ordering must come before Skip/Take so that each page is a slice of the newest-first
        // sequence.
        IQueryable<AuditEvent> materializedQuery = query.OrderByDescending(a => a.CreatedDate);
        if (!fetchAll)
        {
            // Page 3 with size 50 skips 100 rows and takes 50; a page past the end returns an
            // empty list while totalCount and totalPages stay correct.
            materializedQuery = materializedQuery
                .Skip((normalizedPage - 1) * normalizedPageSize)
                .Take(normalizedPageSize);
        }

        // The projection runs in SQL, so only these columns are read. The enrichment steps below
        // depend on OldValues, NewValues, TableName and PrimaryKey being present.
        var auditEvents = await materializedQuery
            .Select(a => new AuditEventDto
            {
                Id = a.Id,
                CreatedDate = a.CreatedDate,
                ChangedBy = a.ChangedBy,
                Action = a.Action,
                TableName = a.TableName,
                PrimaryKey = a.PrimaryKey,
                OldValues = a.OldValues,
                NewValues = a.NewValues
            })
            .ToListAsync(cancellationToken);

        // Both passes change the DTOs in the list in place and must run after materialization;
        // each sets its own properties, so neither depends on the other.
        await EnrichApprovalsAsync(auditEvents, cancellationToken);
        await EnrichDisplayValuesAsync(auditEvents, cancellationToken);

        return new AuditEventQueryPage(auditEvents, totalCount, totalPages);
    }

    /// <summary>
    /// Returns events for a person approval from the PersonApprovals and PersonApprovalScopes
    /// tables, keyed by the approval id alone or by a composite key that starts with it. It can
    /// also include People events for one certified person. The paging and enrichment rules are the
    /// same as in QueryAuditEventsAsync.
    /// </summary>
    public async Task<AuditEventQueryPage> QueryPersonApprovalHistoryAsync(
        int personApprovalId,
        int? certifiedPersonId = null,
        int page = 1,
        int pageSize = DefaultPageSize,
        bool fetchAll = false,
        CancellationToken cancellationToken = default)
    {
        var (normalizedPage, normalizedPageSize) = NormalizePagination(page, pageSize);
        // Formatting with the invariant culture keeps the digits the same under any current
        // culture, so they can be compared with stored keys.
        var personApprovalIdString = personApprovalId.ToString(CultureInfo.InvariantCulture);
        // The trailing comma keeps id 4 from matching keys such as "40,1" in the StartsWith check.
        var personApprovalPrimaryKeyPrefix = personApprovalIdString + ",";

        var query = _dbContext.AuditEvents
            .AsNoTracking()
            .Where(a =>
                (a.TableName == TablePersonApprovals || a.TableName == TablePersonApprovalScopes) &&
                (a.PrimaryKey == personApprovalIdString ||
                 (a.PrimaryKey != null && a.PrimaryKey.StartsWith(personApprovalPrimaryKeyPrefix))));

        // A null, zero or negative person id skips the People events entirely.
        if (certifiedPersonId.HasValue && certifiedPersonId.Value > 0)
        {
            var personIdString = certifiedPersonId.Value.ToString(CultureInfo.InvariantCulture);
            var personPrimaryKeyPrefix = personIdString + ",";

            // Concat adds the person's People events. The two sides filter on different table
            // names, so no row can appear twice in the combined result.
            query = query.Concat(_dbContext.AuditEvents
                .AsNoTracking()
                .Where(a =>
                    a.TableName == TablePeople &&
                    (a.PrimaryKey == personIdString ||
                     (a.PrimaryKey != null && a.PrimaryKey.StartsWith(personPrimaryKeyPrefix)))));
        }

        // Counts across both parts of the concatenated query before paging.
        var totalCount = await query.CountAsync(cancellationToken);
        var totalPages = totalCount == 0
            ? 0
            : fetchAll ? 1 : (int)Math.Ceiling(totalCount / (double)normalizedPageSize);

        IQueryable<AuditEvent> pagedQuery = query.OrderByDescending(a => a.CreatedDate);

        if (!fetchAll)
        {
            pagedQuery = pagedQuery
                .Skip((normalizedPage - 1) * normalizedPageSize)
                .Take(normalizedPageSize);
        }

        var auditEvents = await pagedQuery
            .Select(a => new AuditEventDto
            {
                Id = a.Id,
                CreatedDate = a.CreatedDate,
                ChangedBy = a.ChangedBy,
                Action = a.Action,
                TableName = a.TableName,
                PrimaryKey = a.PrimaryKey,
                OldValues = a.OldValues,
                NewValues = a.NewValues
            })
            .ToListAsync(cancellationToken);

        await EnrichApprovalsAsync(auditEvents, cancellationToken);
        await EnrichDisplayValuesAsync(auditEvents, cancellationToken);

        return new AuditEventQueryPage(auditEvents, totalCount, totalPages);
    }

    /// <summary>
    /// Clamps paging input: (0, 0) becomes (1, 50), and (3, 1000) becomes (3, 200).
    /// </summary>
    private static (int Page, int PageSize) NormalizePagination(int page, int pageSize)
    {
        var normalizedPage = Math.Max(1, page);
        var normalizedPageSize = pageSize <= 0
            ? DefaultPageSize
            : Math.Min(pageSize, MaxPageSize);

        return (normalizedPage, normalizedPageSize);
    }

    /// <summary>
    /// Turns free text into a filter in two steps. First it finds up to 500 approvals whose type
    /// code or number contains the text, or whose number contains the text's digits. It then keeps
    /// only audit events that reference those approvals through their primary key or, for junction
    /// tables, through their JSON values. If no approval matches, the key array is empty, the
    /// subquery finds no events, and the result is empty instead of unfiltered.
    /// </summary>
    private async Task<IQueryable<AuditEvent>> ApplyApprovalReferenceFilterAsync(
        IQueryable<AuditEvent> query,
        string? approvalRef,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(approvalRef))
            return query;

        var trimmedApprovalRef = approvalRef.Trim();
        // Escaping keeps the user's text literal inside the LIKE pattern.
        var approvalRefPattern = BuildContainsPattern(trimmedApprovalRef);
        // Keeps only ASCII digits, so "AB-12 34" becomes "%1234%"; text with no digits gives "%%",
        // which the length guard below excludes.
        var digitsPattern = BuildContainsPattern(new string(trimmedApprovalRef.Where(char.IsAsciiDigit).ToArray()));

        // The null check on ApprovalType keeps approvals that have no type from being compared by
        // code; they can still match on Number.
        var matchingApprovalIds = await _dbContext.Approvals
            .AsNoTracking()
            .Where(a =>
                (a.ApprovalType != null && EF.Functions.Like(a.ApprovalType.Code, approvalRefPattern)) ||
                EF.Functions.Like(a.Number, approvalRefPattern) ||
                (digitsPattern.Length > MinApprovalLookupDigitLength + 1 &&
                    EF.Functions.Like(a.Number, digitsPattern)))
            .OrderByDescending(a => a.Id)
            .Select(a => a.Id)
            .Take(MaxApprovalRefMatches)
            .ToListAsync(cancellationToken);

        // Each approval id yields two keys, so id 17 produces "17" and "grouped:17", which covers
        // both plain and grouped primary keys.
        var matchingApprovalKeys = matchingApprovalIds
            .SelectMany(approvalId =>
            {
                var approvalIdString = approvalId.ToString(CultureInfo.InvariantCulture);
                return new[] { approvalIdString, "grouped:" + approvalIdString };
            })
            .ToArray();

        // This is not awaited: it stays an IQueryable and becomes a subquery of the caller's count
        // and page queries. For Approvals and PersonApprovals, a key must be the whole primary key
        // or one whole comma-separated segment at the start, end or middle. So "17" matches
        // "17,3", "3,17" and "3,17,5" but not "170". Junction tables use the same segment tests
        // and also search the JSON text for a property name followed later by the key in double
        // quotes.
        var allMatchingEventIds = _dbContext.AuditEvents
            .AsNoTracking()
            .Where(a =>
                ((a.TableName == TableApprovals || a.TableName == TablePersonApprovals) &&
                 (
                     (a.PrimaryKey != null && matchingApprovalKeys.Contains(a.PrimaryKey)) ||
                     (a.PrimaryKey != null &&
                      (matchingApprovalKeys.Any(key => EF.Functions.Like(a.PrimaryKey, key)) ||
                       matchingApprovalKeys.Any(key => EF.Functions.Like(a.PrimaryKey, key + ",%")) ||
                       matchingApprovalKeys.Any(key => EF.Functions.Like(a.PrimaryKey, "%," + key)) ||
                       matchingApprovalKeys.Any(key => EF.Functions.Like(a.PrimaryKey, "%," + key + ",%"))))
                 )) ||
                ((a.TableName == TableProductApprovalProductStandards ||
                  a.TableName == TableProductApprovalProductGroups ||
                  a.TableName == TableProductApprovalCprGroups ||
                  a.TableName == TablePersonApprovalScopes) &&
                 (matchingApprovalKeys.Any(key => EF.Functions.Like(a.PrimaryKey!, key)) ||
                  matchingApprovalKeys.Any(key => EF.Functions.Like(a.PrimaryKey!, key + ",%")) ||
                  matchingApprovalKeys.Any(key => EF.Functions.Like(a.PrimaryKey!, "%," + key)) ||
                  matchingApprovalKeys.Any(key => EF.Functions.Like(a.PrimaryKey!, "%," + key + ",%")) ||
                  matchingApprovalKeys.Any(key => EF.Functions.Like(a.NewValues ?? string.Empty, "%productApprovalId%\"" + key + "\"%")) ||
                  matchingApprovalKeys.Any(key => EF.Functions.Like(a.NewValues ?? string.Empty, "%personApprovalId%\"" + key + "\"%")) ||
                  matchingApprovalKeys.Any(key => EF.Functions.Like(a.NewValues ?? string.Empty, "%approvalId%\"" + key + "\"%")) ||
                  matchingApprovalKeys.Any(key => EF.Functions.Like(a.OldValues ?? string.Empty, "%productApprovalId%\"" + key + "\"%")) ||
                  matchingApprovalKeys.Any(key => EF.Functions.Like(a.OldValues ?? string.Empty, "%personApprovalId%\"" + key + "\"%")) ||
                  matchingApprovalKeys.Any(key => EF.Functions.Like(a.OldValues ?? string.Empty, "%approvalId%\"" + key + "\"%"))))
            )
            .Select(a => a.Id);

        // Filtering by id through Contains on the subquery keeps the caller's earlier filters in
        // place and adds this condition with AND.
        return query.Where(a => allMatchingEventIds.Contains(a.Id));
    }

    /// <summary>
    /// Tables whose first primary key segment is the approval id itself.
    /// </summary>
    private static bool IsApprovalPrimaryKeyTable(string tableName)
    {
        return string.Equals(tableName, TableApprovals, StringComparison.Ordinal) ||
               string.Equals(tableName, TablePersonApprovals, StringComparison.Ordinal);
    }

    /// <summary>
    /// Tables that link an approval to other rows; their approval id may sit in the primary key or
    /// only in the JSON values.
    /// </summary>
    private static bool IsJunctionApprovalTable(string tableName)
    {
        return string.Equals(tableName, TableProductApprovalProductStandards, StringComparison.Ordinal) ||
               string.Equals(tableName, TableProductApprovalProductGroups, StringComparison.Ordinal) ||
               string.Equals(tableName, TableProductApprovalCprGroups, StringComparison.Ordinal) ||
               string.Equals(tableName, TablePersonApprovalScopes, StringComparison.Ordinal);
    }

    /// <summary>
    /// Wraps the value in % wildcards after escaping [, % and _ as bracket classes, so "A_1"
    /// becomes "%A[_]1%". The [ must be replaced first, or the brackets added for % and _ would be
    /// escaped again.
    /// </summary>
    private static string BuildContainsPattern(string value)
    {
        var escaped = value
            .Replace("[", "[[]", StringComparison.Ordinal)
            .Replace("%", "[%]", StringComparison.Ordinal)
            .Replace("_", "[_]", StringComparison.Ordinal);

        return "%" + escaped + "%";
    }

    /// <summary>
    /// Finds an approval id for each event, loads all the referenced approvals in one query, and
    /// copies id, kind, number and display number onto the matching DTOs. Events with no resolvable
    /// id, or whose approval no longer exists, are left unchanged.
    /// </summary>
    private async Task EnrichApprovalsAsync(List<AuditEventDto> auditEvents, CancellationToken cancellationToken)
    {
        if (auditEvents.Count == 0)
            return;

        // The map is keyed by the DTO itself, so the loop below can find each event's resolved id
        // without parsing again.
        var auditEventApprovalIds = auditEvents
            .Select(a => (Event: a, ApprovalId: ResolveApprovalId(a)))
            .Where(candidate => candidate.ApprovalId.HasValue)
            .ToDictionary(candidate => candidate.Event, candidate => candidate.ApprovalId!.Value);

        if (auditEventApprovalIds.Count == 0)
            return;

        var approvalIds = auditEventApprovalIds.Values
            .Distinct()
            .ToArray();

        // Discriminator is read as a shadow property through EF.Property, and the type code is
        // null when the approval has no type. The ids are distinct, so the dictionary keys cannot
        // clash.
        var approvalReferences = await _dbContext.Approvals
            .AsNoTracking()
            .Where(a => approvalIds.Contains(a.Id))
            .Select(a => new ApprovalReference(
                a.Id,
                a.NumberOrDefault,
                EF.Property<string>(a, "Discriminator"),
                a.ApprovalType != null ? a.ApprovalType.Code : null))
            .ToDictionaryAsync(a => a.Id, cancellationToken);

        foreach (var auditEvent in auditEvents)
        {
            if (!auditEventApprovalIds.TryGetValue(auditEvent, out var approvalId) ||
                !approvalReferences.TryGetValue(approvalId, out var approval))
            {
                continue;
            }

            auditEvent.ApprovalId = approval.Id;
            // The kind comes from the discriminator first and falls back to the event's table
            // name.
            auditEvent.ApprovalKind = ResolveApprovalKind(approval.Discriminator, auditEvent.TableName);
            auditEvent.ApprovalNumber = approval.Number;
            auditEvent.ApprovalDisplayNumber =
                BuildApprovalDisplayNumber(approval.TypeCode, approval.Number);
        }
    }

    /// <summary>
    /// Collects the referenced ids from both JSON sides of every event and runs one lookup per
    /// non-empty id set. It then gives each side a dictionary that maps property names to readable
    /// text. If every lookup comes back empty, the display properties are left unassigned.
    /// </summary>
    private async Task EnrichDisplayValuesAsync(List<AuditEventDto> auditEvents, CancellationToken cancellationToken)
    {
        if (auditEvents.Count == 0)
            return;

        // Company ids share one set even though they come from four different JSON properties, so
        // each company is loaded only once.
        var holderContactIds = new HashSet<int>();
        var controlProjectIds = new HashSet<int>();
        var companyIds = new HashSet<int>();
        var employeeIds = new HashSet<int>();
        // Employee identifiers are strings such as emails and are compared case-insensitively,
        // after trimming and lowercasing.
        var employeeIdentifiers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var auditEvent in auditEvents)
        {
            CollectDisplayLookupIds(auditEvent.OldValues, holderContactIds, controlProjectIds, companyIds, employeeIds, employeeIdentifiers);
            CollectDisplayLookupIds(auditEvent.NewValues, holderContactIds, controlProjectIds, companyIds, employeeIds, employeeIdentifiers);
        }

        var holderContactLookup = holderContactIds.Count == 0
            ? new Dictionary<int, string>()
            : await _dbContext.People
                .AsNoTracking()
                .Where(person => holderContactIds.Contains(person.Id))
                .Select(person => new
                {
                    person.Id,
                    DisplayName = BuildPersonDisplayName(person.FirstName, person.LastName)
                })
                .ToDictionaryAsync(
                    person => person.Id,
                    person => person.DisplayName,
                    cancellationToken);

        var controlProjectLookup = controlProjectIds.Count == 0
            ? new Dictionary<int, string>()
            : await _dbContext.Projects
                .AsNoTracking()
                .Where(project => controlProjectIds.Contains(project.Id))
                .Select(project => new
                {
                    project.Id,
                    DisplayValue = BuildProjectDisplayValue(project.Number, project.Name)
                })
                .ToDictionaryAsync(
                    project => project.Id,
                    project => project.DisplayValue,
                    cancellationToken);

        var companyLookup = companyIds.Count == 0
            ? new Dictionary<int, string>()
            : await _dbContext.Companies
                .AsNoTracking()
                .Where(company => companyIds.Contains(company.Id))
                .Select(company => new
                {
                    company.Id,
                    DisplayValue = BuildCompanyDisplayValue(company.Name, company.OrgNumber)
                })
                .ToDictionaryAsync(
                    company => company.Id,
                    company => company.DisplayValue,
                    cancellationToken);

        // Unlike the lookups above, this always runs a query, even when both employee sets are
        // empty.
        var employeeLookups = await BuildEmployeeDisplayLookupsAsync(employeeIds, employeeIdentifiers, cancellationToken);

        if (holderContactLookup.Count == 0 &&
            controlProjectLookup.Count == 0 &&
            companyLookup.Count == 0 &&
            employeeLookups.ById.Count == 0 &&
            employeeLookups.ByIdentifier.Count == 0)
        {
            return;
        }

        // Old and new values are resolved separately, so each side shows names only for the ids it
        // actually contains.
        foreach (var auditEvent in auditEvents)
        {
            auditEvent.OldValuesDisplay = BuildDisplayValues(
                auditEvent.OldValues,
                holderContactLookup,
                controlProjectLookup,
                companyLookup,
                employeeLookups.ById,
                employeeLookups.ByIdentifier);

            auditEvent.NewValuesDisplay = BuildDisplayValues(
                auditEvent.NewValues,
                holderContactLookup,
                controlProjectLookup,
                companyLookup,
                employeeLookups.ById,
                employeeLookups.ByIdentifier);
        }
    }

    /// <summary>
    /// For approval tables only the primary key is used. Junction tables fall back to NewValues and
    /// then OldValues, and all other tables give null.
    /// </summary>
    private static int? ResolveApprovalId(AuditEventDto auditEvent)
    {
        if (IsApprovalPrimaryKeyTable(auditEvent.TableName))
        {
            return TryParseApprovalIdFromPrimaryKey(auditEvent.PrimaryKey);
        }

        if (IsJunctionApprovalTable(auditEvent.TableName))
        {
            return TryParseApprovalIdFromPrimaryKey(auditEvent.PrimaryKey) ??
                   TryParseApprovalIdFromJson(auditEvent.NewValues) ??
                   TryParseApprovalIdFromJson(auditEvent.OldValues);
        }

        return null;
    }

    /// <summary>
    /// Takes the first comma segment, trimmed, and strips a "grouped:" prefix in any casing; only a
    /// positive integer counts. "grouped:17,4" gives 17, while "abc,5", "0" and "" give null.
    /// </summary>
    private static int? TryParseApprovalIdFromPrimaryKey(string? primaryKey)
    {
        if (string.IsNullOrWhiteSpace(primaryKey))
        {
            return null;
        }

        var firstSegment = primaryKey.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault() ?? string.Empty;

        if (firstSegment.StartsWith("grouped:", StringComparison.OrdinalIgnoreCase))
        {
            firstSegment = firstSegment["grouped:".Length..];
        }

        return int.TryParse(firstSegment, out var approvalId) && approvalId > 0
            ? approvalId
            : null;
    }

    /// <summary>
    /// Adds each known id property to its set; values that are missing, non-numeric or not positive
    /// are skipped. statusChangedBy is gathered as a string identifier rather than an integer id.
    /// </summary>
    private static void CollectDisplayLookupIds(
        string? rawValues,
        ISet<int> holderContactIds,
        ISet<int> controlProjectIds,
        ISet<int> companyIds,
        ISet<int> employeeIds,
        ISet<string> employeeIdentifiers)
    {
        if (!TryParseJsonObject(rawValues, out var values))
        {
            return;
        }

        AddDisplayLookupId(values, "holderContactId", holderContactIds);
        AddDisplayLookupId(values, "controlProjectId", controlProjectIds);
        AddDisplayLookupId(values, "issuerId", companyIds);
        AddDisplayLookupId(values, "holderId", companyIds);
        AddDisplayLookupId(values, "companyId", companyIds);
        AddDisplayLookupId(values, "employerId", companyIds);
        AddDisplayLookupId(values, "approvalOfficerId", employeeIds);
        AddDisplayLookupId(values, "revisionOfficerId", employeeIds);
        AddDisplayLookupId(values, "headOfResearchId", employeeIds);

        AddEmployeeLookupIdentifier(values, "statusChangedBy", employeeIdentifiers);
    }

    /// <summary>
    /// Returns a case-insensitive map from the original property name to display text, such as
    /// "issuerId" to a company name. It returns null when the input is not a JSON object or when
    /// nothing resolved.
    /// </summary>
    private static Dictionary<string, string>? BuildDisplayValues(
        string? rawValues,
        IReadOnlyDictionary<int, string> holderContactLookup,
        IReadOnlyDictionary<int, string> controlProjectLookup,
        IReadOnlyDictionary<int, string> companyLookup,
        IReadOnlyDictionary<int, string> employeeLookup,
        IReadOnlyDictionary<string, string> employeeIdentifierLookup)
    {
        if (!TryParseJsonObject(rawValues, out var values))
        {
            return null;
        }

        var displayValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        AddResolvedDisplayValue(values, "holderContactId", holderContactLookup, displayValues);
        AddResolvedDisplayValue(values, "controlProjectId", controlProjectLookup, displayValues);
        AddResolvedDisplayValue(values, "issuerId", companyLookup, displayValues);
        AddResolvedDisplayValue(values, "holderId", companyLookup, displayValues);
        AddResolvedDisplayValue(values, "companyId", companyLookup, displayValues);
        AddResolvedDisplayValue(values, "employerId", companyLookup, displayValues);
        AddResolvedDisplayValue(values, "approvalOfficerId", employeeLookup, displayValues);
        AddResolvedDisplayValue(values, "revisionOfficerId", employeeLookup, displayValues);
        AddResolvedDisplayValue(values, "headOfResearchId", employeeLookup, displayValues);
        AddResolvedDisplayValue(values, "statusChangedBy", employeeIdentifierLookup, displayValues);

        return displayValues.Count == 0 ? null : displayValues;
    }

    /// <summary>
    /// Only positive integers, given as JSON numbers or numeric strings, are added; anything else
    /// is ignored without error.
    /// </summary>
    private static void AddDisplayLookupId(
        IReadOnlyDictionary<string, System.Text.Json.JsonElement> values,
        string propertyName,
        ISet<int> destination)
    {
        if (!TryGetJsonPropertyInt(values, propertyName, out var parsedValue))
        {
            return;
        }

        destination.Add(parsedValue);
    }

    /// <summary>
    /// Writes an entry only when the lookup holds non-blank text, so ids that do not resolve are
    /// simply absent from the result.
    /// </summary>
    private static void AddResolvedDisplayValue(
        IReadOnlyDictionary<string, System.Text.Json.JsonElement> values,
        string propertyName,
        IReadOnlyDictionary<int, string> lookup,
        Dictionary<string, string> destination)
    {
        if (!TryGetJsonPropertyInt(values, propertyName, out var parsedValue))
        {
            return;
        }

        if (lookup.TryGetValue(parsedValue, out var displayValue) &&
            !string.IsNullOrWhiteSpace(displayValue))
        {
            destination[propertyName] = displayValue;
        }
    }

    /// <summary>
    /// Only JSON string values are considered, so a numeric statusChangedBy is never looked up.
    /// </summary>
    private static void AddEmployeeLookupIdentifier(
        IReadOnlyDictionary<string, System.Text.Json.JsonElement> values,
        string propertyName,
        ISet<string> destination)
    {
        if (!values.TryGetValue(propertyName, out var value) ||
            value.ValueKind != System.Text.Json.JsonValueKind.String)
        {
            return;
        }

        AddEmployeeLookupIdentifier(value.GetString(), destination);
    }

    private static void AddEmployeeLookupIdentifier(
        string? rawIdentifier,
        ISet<string> destination)
    {
        var normalizedIdentifier = NormalizeLookupIdentifier(rawIdentifier);
        if (normalizedIdentifier is null)
        {
            return;
        }

        destination.Add(normalizedIdentifier);
    }

    /// <summary>
    /// String-keyed overload used for statusChangedBy, which is matched against employee
    /// identifiers rather than integer ids.
    /// </summary>
    private static void AddResolvedDisplayValue(
        IReadOnlyDictionary<string, System.Text.Json.JsonElement> values,
        string propertyName,
        IReadOnlyDictionary<string, string> lookup,
        Dictionary<string, string> destination)
    {
        if (!values.TryGetValue(propertyName, out var value) ||
            value.ValueKind != System.Text.Json.JsonValueKind.String)
        {
            return;
        }

        var rawIdentifier = value.GetString();
        var displayValue = ResolveEmployeeDisplayName(rawIdentifier, lookup);
        if (!string.IsNullOrWhiteSpace(displayValue))
        {
            destination[propertyName] = displayValue;
        }
    }

    /// <summary>
    /// Gives false for null, blank, malformed or non-object JSON, and only malformed JSON is caught
    /// as an exception. Property names become case-insensitive keys.
    /// </summary>
    private static bool TryParseJsonObject(
        string? rawValues,
        out IReadOnlyDictionary<string, System.Text.Json.JsonElement>? values)
    {
        values = null;
        if (string.IsNullOrWhiteSpace(rawValues))
        {
            return false;
        }

        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(rawValues);
            if (document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                return false;
            }

            values = document.RootElement.EnumerateObject()
                .ToDictionary(
                    property => property.Name,
                    property => property.Value.Clone(),
                    StringComparer.OrdinalIgnoreCase);
            return true;
        }
        catch (System.Text.Json.JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Gives false and sets 0 when the property is missing, cannot be read as an integer, or is
    /// zero or negative.
    /// </summary>
    private static bool TryGetJsonPropertyInt(
        IReadOnlyDictionary<string, System.Text.Json.JsonElement> values,
        string propertyName,
        out int value)
    {
        value = 0;
        if (!values.TryGetValue(propertyName, out var propertyValue))
        {
            return false;
        }

        var parsedValue = TryParseJsonInt(propertyValue);
        if (parsedValue is null || parsedValue.Value <= 0)
        {
            return false;
        }

        value = parsedValue.Value;
        return true;
    }

    /// <summary>
    /// ("Ann", null) gives "Ann", (null, "Berg") gives "Berg", and two nulls give an empty string.
    /// </summary>
    private static string BuildPersonDisplayName(string? firstName, string? lastName)
    {
        var fullName = $"{firstName} {lastName}".Trim();
        return string.IsNullOrWhiteSpace(fullName) ? firstName?.Trim() ?? string.Empty : fullName;
    }

    /// <summary>
    /// The project number is preferred over the name, and the result is an empty string when both
    /// are blank.
    /// </summary>
    private static string BuildProjectDisplayValue(string? number, string? name)
    {
        return !string.IsNullOrWhiteSpace(number)
            ? number.Trim()
            : name?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// The company name is preferred over the org number, and the result is an empty string when
    /// both are blank.
    /// </summary>
    private static string BuildCompanyDisplayValue(string? name, string? orgNumber)
    {
        return !string.IsNullOrWhiteSpace(name)
            ? name.Trim()
            : orgNumber?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Loads id, name, Personnummer and email for every employee, then builds two maps in memory:
    /// requested ids to names, and requested identifiers to names. Employees with blank names are
    /// left out of both.
    /// </summary>
    private async Task<EmployeeDisplayLookups> BuildEmployeeDisplayLookupsAsync(
        HashSet<int> employeeIds,
        HashSet<string> employeeIdentifiers,
        CancellationToken cancellationToken)
    {
        var allEmployees = await _dbContext.Employees
            .AsNoTracking()
            .Select(employee => new
            {
                employee.Id,
                DisplayName = BuildPersonDisplayName(employee.FirstName, employee.LastName),
                employee.Personnummer,
                employee.Email
            })
            .ToListAsync(cancellationToken);

        // Grouping by Id keeps the dictionary build from failing on a repeated id by taking the
        // first name in each group.
        var byId = allEmployees
            .Where(employee => employeeIds.Contains(employee.Id))
            .Where(employee => !string.IsNullOrWhiteSpace(employee.DisplayName))
            .GroupBy(employee => employee.Id)
            .ToDictionary(
                group => group.Key,
                group => group.First().DisplayName);

        var employeeDisplaysByIdentifier = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var employee in allEmployees)
        {
            if (string.IsNullOrWhiteSpace(employee.DisplayName))
                continue;

            // An employee can be matched by its id as text, its Personnummer or its email, each
            // trimmed and lowercased the same way as the requested identifiers.
            var identifiersForThisEmployee = new[]
            {
                employee.Id.ToString(CultureInfo.InvariantCulture),
                employee.Personnummer,
                employee.Email
            }
                .Where(identifier => !string.IsNullOrWhiteSpace(identifier))
                .Select(identifier => identifier!.Trim().ToLowerInvariant());

            foreach (var normalizedIdentifier in identifiersForThisEmployee)
            {
                if (!employeeIdentifiers.Contains(normalizedIdentifier))
                    continue;

                // TryAdd keeps the first employee when two share an identifier, so a duplicate
                // email does not throw.
                employeeDisplaysByIdentifier.TryAdd(normalizedIdentifier, employee.DisplayName);
            }
        }

        return new EmployeeDisplayLookups(byId, employeeDisplaysByIdentifier);
    }

    /// <summary>
    /// Gives null for a blank identifier, an unknown identifier, or a blank stored name.
    /// </summary>
    private static string? ResolveEmployeeDisplayName(
        string? rawIdentifier,
        IReadOnlyDictionary<string, string> employeeLookup)
    {
        var normalizedIdentifier = NormalizeLookupIdentifier(rawIdentifier);
        if (normalizedIdentifier is null)
        {
            return null;
        }

        return employeeLookup.TryGetValue(normalizedIdentifier, out var displayName) &&
               !string.IsNullOrWhiteSpace(displayName)
            ? displayName
            : null;
    }

    private static string? NormalizeLookupIdentifier(string? rawValue)
    {
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return null;
        }

        return rawValue.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Scans properties in document order and returns the first positive value of
    /// productApprovalId, personApprovalId or approvalId, matched in any casing.
    /// {"approvalId":"0","personApprovalId":9} gives 9, because the zero is skipped.
    /// </summary>
    private static int? TryParseApprovalIdFromJson(string? rawValues)
    {
        if (string.IsNullOrWhiteSpace(rawValues))
        {
            return null;
        }

        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(rawValues);
            if (document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                return null;
            }

            foreach (var property in document.RootElement.EnumerateObject())
            {
                if (property.Name.Equals("productApprovalId", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("personApprovalId", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("approvalId", StringComparison.OrdinalIgnoreCase))
                {
                    var parsedValue = TryParseJsonInt(property.Value);
                    if (parsedValue.HasValue && parsedValue.Value > 0)
                    {
                        return parsedValue.Value;
                    }
                }
            }
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Accepts JSON numbers that fit in Int32 and strings that int.TryParse accepts; 1.5, true,
    /// null and out-of-range numbers give null.
    /// </summary>
    private static int? TryParseJsonInt(System.Text.Json.JsonElement value)
    {
        if (value.ValueKind == System.Text.Json.JsonValueKind.Number &&
            value.TryGetInt32(out var intValue))
        {
            return intValue;
        }

        if (value.ValueKind == System.Text.Json.JsonValueKind.String &&
            int.TryParse(value.GetString(), out var parsedValue))
        {
            return parsedValue;
        }

        return null;
    }

    /// <summary>
    /// Returns the first non-blank string value of "number" or "approvalNumber", trimmed;
    /// non-string values are skipped, and invalid JSON gives null.
    /// </summary>
    private static string? TryParseApprovalNumberFromJson(string? rawValues)
    {
        if (string.IsNullOrWhiteSpace(rawValues))
        {
            return null;
        }

        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(rawValues);
            if (document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                return null;
            }

            foreach (var property in document.RootElement.EnumerateObject())
            {
                if (!property.Name.Equals("number", StringComparison.OrdinalIgnoreCase) &&
                    !property.Name.Equals("approvalNumber", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (property.Value.ValueKind != System.Text.Json.JsonValueKind.String)
                {
                    continue;
                }

                var parsedValue = property.Value.GetString();
                if (!string.IsNullOrWhiteSpace(parsedValue))
                {
                    return parsedValue.Trim();
                }
            }
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// The discriminator is checked for PersonApproval before ProductApproval; when it has neither,
    /// the table name decides. An unknown table with a blank discriminator gives null.
    /// </summary>
    private static string? ResolveApprovalKind(string? discriminator, string tableName)
    {
        if (!string.IsNullOrWhiteSpace(discriminator))
        {
            if (discriminator.Contains("PersonApproval", StringComparison.OrdinalIgnoreCase))
            {
                return "PersonApproval";
            }

            if (discriminator.Contains("ProductApproval", StringComparison.OrdinalIgnoreCase))
            {
                return "ProductApproval";
            }
        }

        if (string.Equals(tableName, TablePersonApprovals, StringComparison.Ordinal) ||
            string.Equals(tableName, TablePersonApprovalScopes, StringComparison.Ordinal))
        {
            return "PersonApproval";
        }

        if (string.Equals(tableName, TableApprovals, StringComparison.Ordinal) ||
            string.Equals(tableName, TableProductApprovalProductStandards, StringComparison.Ordinal) ||
            string.Equals(tableName, TableProductApprovalProductGroups, StringComparison.Ordinal) ||
            string.Equals(tableName, TableProductApprovalCprGroups, StringComparison.Ordinal))
        {
            return "ProductApproval";
        }

        return null;
    }

    /// <summary>
    /// ("AB", "123") gives "AB 123". ("AB", "ab-123") stays "ab-123" because it already starts with
    /// the code. (null, " 5 ") gives "5", and a blank number gives null even when a code is
    /// present.
    /// </summary>
    private static string? BuildApprovalDisplayNumber(string? approvalTypeCode, string? approvalNumber)
    {
        if (string.IsNullOrWhiteSpace(approvalNumber))
        {
            return null;
        }

        var trimmedNumber = approvalNumber.Trim();
        if (string.IsNullOrWhiteSpace(approvalTypeCode))
        {
            return trimmedNumber;
        }

        var trimmedTypeCode = approvalTypeCode.Trim();
        if (trimmedNumber.StartsWith(trimmedTypeCode + " ", StringComparison.OrdinalIgnoreCase) ||
            trimmedNumber.StartsWith(trimmedTypeCode + "-", StringComparison.OrdinalIgnoreCase))
        {
            return trimmedNumber;
        }

        return trimmedTypeCode + " " + trimmedNumber;
    }

    /// <summary>
    /// ById serves integer officer fields, and ByIdentifier serves statusChangedBy.
    /// </summary>
    private sealed record EmployeeDisplayLookups(
        Dictionary<int, string> ById,
        Dictionary<string, string> ByIdentifier);

    /// <summary>
    /// Carries the approval columns that EnrichApprovalsAsync needs, keyed by Id.
    /// </summary>
    private sealed record ApprovalReference(
        int Id,
        string? Number,
        string? Discriminator,
        string? TypeCode);
}
