/*
 * Holds a manager's former-employee flag, which may itself be null.
 */
namespace BririNia.Application.Features.Projects;

public sealed record ProjectManagerFact(bool? FormerEmployee);
