/*
 * Counts valid, issued approvals per issue year over a window of years, either for one approval
 * type or for every type. Each query filters and groups in the database, then the small
 * year-to-count result goes into a dictionary. A loop then walks the window so that years with no
 * data appear as zero, in ascending order. Person approvals come from their own set; every other
 * code is counted from product approvals. The default end year comes from the injected
 * TimeProvider, or the system clock if none is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using BririNia.Application.Features.Reports;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.Reports;

public sealed class ApprovalYearReportQuery : IApprovalYearReportQuery
{
    private readonly CertContext _context;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Status id counted as valid; every query also requires a non-null issued date.
    /// </summary>
    private const int ValidApprovalStatusId = 1;

    public ApprovalYearReportQuery(
        CertContext context,
        TimeProvider? timeProvider = null)
    {
        _context = context;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<ValidApprovalsPerYearResponse> GetValidApprovalsCountPerYear(
        CancellationToken cancellationToken,
        int? endYear = null,
        int? numberOfYears = 12,
        string approvalType = "TG")
    {
        // The default end year is the previous local year, so the current partial year is left
        // out. With end year Y and 12 years, the window is Y-11 through Y.
        var endYearNum = endYear ?? _timeProvider.GetLocalNow().Year - 1;
        var years = numberOfYears ?? 12; // Default to 12 years if not specified
        var startYear = endYearNum - years + 1;

        // Keys are invariant-culture year strings, so the digits do not depend on the thread's
        // culture.
        var dataByYear = new Dictionary<string, int>(years);

        var formattedStartingYear = startYear.ToString(CultureInfo.InvariantCulture);
        // EndingYear here is one past the last counted year; the all-types method reports the last
        // year itself.
        var formattedEndingYear = (endYearNum + 1).ToString(CultureInfo.InvariantCulture);
        
        // An unrecognized code maps to None and still takes the product branch, which filters on
        // that id.
        ApprovalTypeId approvalTypeId = approvalType switch
        {
            "TG" => ApprovalTypeId.TechnicalApproval,
            "PS" => ApprovalTypeId.ProductCertificate,
            "CPR" => ApprovalTypeId.Cpr,
            "Person" => ApprovalTypeId.Person,
            _ => ApprovalTypeId.None
        };

        Dictionary<int, int> countsByYear;

        // Person approvals have no approval type column, so only status and issued date filter
        // them.
        if (approvalTypeId == ApprovalTypeId.Person)
        {
            // Add specific optimization for Person as they aren't child to Approval table
            var validApprovalsByYear = await _context.PersonApprovals
                .TagWith(nameof(ApprovalYearReportQuery) + "." + nameof(GetValidApprovalsCountPerYear) + ".Person")
                .AsNoTracking()
                .Where(x => x.ApprovalStatusId == ValidApprovalStatusId
                         && x.IssuedDate != null)
                .GroupBy(x => x.IssuedDate!.Value.Year)
                .Select(g => new
                {
                    Year = g.Key,
                    Count = g.Count()
                })
                .Where(x => x.Year >= startYear && x.Year <= endYearNum)
                .ToListAsync(cancellationToken);
            // Grouping by year makes each key unique, so ToDictionary cannot throw on a duplicate.
            countsByYear = validApprovalsByYear.ToDictionary(x => x.Year, x => x.Count);
        }
        else
        {
            var validApprovalsByYear = await _context.ProductApprovals
                .TagWith(nameof(ApprovalYearReportQuery) + "." + nameof(GetValidApprovalsCountPerYear) + ".Product")
                .AsNoTracking()
                .Where(x => x.ApprovalTypeId == approvalTypeId
                         && x.ApprovalStatusId == ValidApprovalStatusId
                         && x.IssuedDate != null)
                .GroupBy(x => x.IssuedDate!.Value.Year)
                .Select(g => new
                {
                    Year = g.Key,
                    Count = g.Count()
                })
                .Where(x => x.Year >= startYear && x.Year <= endYearNum)
                .ToListAsync(cancellationToken);
            // Same as the person branch: one row per year, so no duplicate keys.
            countsByYear = validApprovalsByYear.ToDictionary(x => x.Year, x => x.Count);
        }
        
        // Ensure every requested year appears in the output (0 if no data),
        // and in strictly ascending order.
        for (var i = 0; i < years; i++)
        {
            var year = startYear + i;
            // Walks startYear to startYear+years-1 and fills gaps with 0. With years 2, 4 and 6
            // requested and only 4 found, the result is 2→0, 4→n, 6→0.
            dataByYear[year.ToString(CultureInfo.InvariantCulture)] = countsByYear.TryGetValue(year, out var count) ? count : 0;
        }

        return new ValidApprovalsPerYearResponse()
        {
            Data = dataByYear,
            StartingYear = formattedStartingYear,
            EndingYear = formattedEndingYear,
        };
    }

    public async Task<AllValidApprovalsPerYearResponse> GetAllValidApprovalsCountPerYear(
        CancellationToken cancellationToken,
        int? endYear = null,
        int? numberOfYears = 12)
    {
        // Unlike the single-type method, the default here is the current local year, so the
        // partial year is included.
        var endYearNum = endYear ?? _timeProvider.GetLocalNow().Year;
        var years = numberOfYears ?? 12;
        var startYear = endYearNum - years + 1;

        var labels = new List<string>();
        for (var i = 0; i < years; i++)
        {
            var year = startYear + i;
            labels.Add(year.ToString(CultureInfo.InvariantCulture));
        }

        // Loading every approval type gives each type a row, even one with no approvals in the
        // window.
        var approvalTypes = await _context.ApprovalTypes
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // Get data by approval type and year in one query
        var validApprovalsByTypeAndYear = await _context.ProductApprovals
            .TagWith(nameof(ApprovalYearReportQuery) + "." + nameof(GetAllValidApprovalsCountPerYear) + ".Product")
            .AsNoTracking()
            .Where(x => x.ApprovalStatusId == ValidApprovalStatusId
                     && x.IssuedDate != null)
            .GroupBy(x => new { x.ApprovalTypeId, x.IssuedDate!.Value.Year })
            .Select(g => new
            {
                g.Key.ApprovalTypeId,
                g.Key.Year,
                Count = g.Count()
            })
            .Where(x => x.Year >= startYear && x.Year <= endYearNum)
            .ToListAsync(cancellationToken);

        // Create a lookup dictionary for faster access
        var dataLookup = validApprovalsByTypeAndYear
            .ToDictionary(
                x => (x.ApprovalTypeId, x.Year),
                x => x.Count
            );

        var approvalTypeData = new List<ApprovalTypePerYearData>();

        foreach (var approvalType in approvalTypes)
        {
            // Index i holds year startYear+i, matching labels[i].
            var counts = new int[years];

            // Fill the counts array for each year
            for (int i = 0; i < years; i++)
            {
                var year = startYear + i;
                // Pairs with no query result, including types that have no approvals, become 0.
                counts[i] = dataLookup.TryGetValue((approvalType.Id, year), out var count) ? count : 0;
            }

            approvalTypeData.Add(new ApprovalTypePerYearData
            {
                ApprovalType = approvalType.Code,
                ApprovalTypeName = approvalType.Name,
                Counts = counts
            });
        }

        // Labels and each Counts array share the same length and index order, so a chart can zip
        // them.
        return new AllValidApprovalsPerYearResponse()
        {
            Data = approvalTypeData,
            Labels = labels.ToArray(),
            StartingYear = startYear.ToString(CultureInfo.InvariantCulture),
            EndingYear = endYearNum.ToString(CultureInfo.InvariantCulture),
        };
    }
}
