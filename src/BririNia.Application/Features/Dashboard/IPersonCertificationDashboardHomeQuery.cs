/*
 * Counts the active person certifications for the dashboard home.
 */
namespace BririNia.Application.Features.Dashboard;

public interface IPersonCertificationDashboardHomeQuery
{
    Task<int> CountActivePersonCertificationsAsync(CancellationToken cancellationToken);
}
