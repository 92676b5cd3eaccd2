/*
 * Maps approval disciplines and their standards to DTOs, and the discipline mapping reuses the
 * standard mapping for each related standard. The caller supplies the related standards and scopes
 * rather than having them read from the discipline, so passing nothing yields empty lists.
 */
using BririNia.Application.Features.ApprovalDisciplines;
using BririNia.Application.Features.Lookup;
using BririNia.Domain.Model;
using System.Collections.Generic;
using System.Linq;

namespace BririNia.Persistence.Features.ApprovalDisciplines
{
    internal static class ApprovalDisciplineProjection
    {
        /// <summary>
        /// Each null collection becomes an empty list, never null, and ToList fills the lists once.
        /// For example, two standards and null scopes give two ApprovalStandardDto entries and zero
        /// ScopeDto entries.
        /// </summary>
        internal static ApprovalDisciplineDto ToDto(
            ApprovalDiscipline approvalDiscipline,
            IEnumerable<ApprovalStandard>? approvalStandards = null,
            IEnumerable<Scopes>? scopes = null) =>
            new ApprovalDisciplineDto
            {
                Id = approvalDiscipline.Id,
                Name = approvalDiscipline.Name,
                Description = approvalDiscipline.Description,
                ApprovalStandards = (approvalStandards ?? Enumerable.Empty<ApprovalStandard>())
                    .Select(ToDto)
                    .ToList(),
                Scopes = (scopes ?? Enumerable.Empty<Scopes>())
                    .Select(scope => new ScopeDto
                    {
                        Id = scope.Id,
                        Name = scope.Name,
                        ApprovalDisciplineId = scope.ApprovalDisciplineId
                    })
                    .ToList(),
                EnName = approvalDiscipline.EnName,
                MinApprovalNumber = approvalDiscipline.MinApprovalNumber,
                MaxApprovalNumber = approvalDiscipline.MaxApprovalNumber
            };

        /// <summary>
        /// ApprovalDiscipline stays null, so each standard DTO points to its parent only by id and
        /// holds no reference back to the discipline DTO.
        /// </summary>
        internal static ApprovalStandardDto ToDto(ApprovalStandard approvalStandard) =>
            new ApprovalStandardDto
            {
                Id = approvalStandard.Id,
                Name = approvalStandard.Name,
                Description = approvalStandard.Description,
                ApprovalDiscipline = null,
                ApprovalDisciplineId = approvalStandard.ApprovalDisciplineId
            };
    }
}
