/*
 * Initial, control and distinct combined approval counts for one project, returned together.
 */
namespace BririNia.Application.Features.Projects;

public sealed record ProjectApprovalCounts(int InitialCount, int ControlCount, int DistinctControlOrInitialCount);
