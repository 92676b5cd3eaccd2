using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.PersonApprovals;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed partial class PersonApprovalListQuery : IPersonApprovalListQuery
{
    private async Task AttachScopeValuesAsync(
        IReadOnlyCollection<int> approvalIds,
        List<PersonApprovalListDto> approvals,
        CancellationToken cancellationToken)
    {
        var scopeRows = await _dbContext.PersonApprovalScopes
            .AsNoTracking()
            .Where(scope => approvalIds.Contains(scope.PersonApprovalId))
            .Select(scope => new PersonApprovalScopeLabelRow(scope.PersonApprovalId, scope.Scope.Name))
            .ToListAsync(cancellationToken);

        var scopesById = scopeRows
            .GroupBy(scope => scope.PersonApprovalId)
            .ToDictionary(
                group => group.Key,
                group => string.Join(", ", group
                    .Select(scope => scope.ScopeName)
                    .Where(scopeName => !string.IsNullOrWhiteSpace(scopeName))
                    .Distinct()
                    .OrderBy(scopeName => scopeName, StringComparer.OrdinalIgnoreCase)));

        foreach (var approval in approvals)
        {
            if (scopesById.TryGetValue(approval.Id, out var scope))
                approval.Scope = scope;
        }
    }

    private readonly record struct PersonApprovalScopeLabelRow(int PersonApprovalId, string ScopeName);
}
