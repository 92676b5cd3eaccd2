/*
 * The viewer identity for listing templates: an employee id and an optional head-of-research id.
 */
namespace BririNia.Application.Features.GridViewTemplates;

public sealed record GridViewTemplateVisibilityScope(int EmployeeId, int? HeadOfResearchId);
