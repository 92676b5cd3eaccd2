/*
 * One page of project-approval rows with the total count across all pages.
 */
using BririNia.Application.Features.ProductApprovals;

namespace BririNia.Application.Features.Projects;

public sealed record ProjectApprovalRelationshipPageData(List<ProductApprovalForProjectDto> Items, int TotalCount);
