/*
 * An employee id matched by normalized email; the email itself may be null.
 */
namespace BririNia.Application.Features.GridViewTemplates;

public sealed record GridViewTemplateSharedEmployee(int EmployeeId, string? NormalizedEmail);
