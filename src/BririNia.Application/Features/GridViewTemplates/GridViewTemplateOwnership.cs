/*
 * Pairs a template id with its owner employee's id.
 */
namespace BririNia.Application.Features.GridViewTemplates;

public sealed record GridViewTemplateOwnership(int TemplateId, int OwnerEmployeeId);
