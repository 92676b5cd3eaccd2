/*
 * The sections and tasks of one checklist, as read-only lists.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed record RevisionChecklistDetail(
    IReadOnlyList<RevisionChecklistSectionRow> Sections,
    IReadOnlyList<RevisionChecklistTaskRow> Tasks);
