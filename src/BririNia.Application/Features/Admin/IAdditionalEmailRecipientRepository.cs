/*
 * Manages extra recipients. Update takes email and isActive as nullable so either can be left out,
 * and both update and delete return a bool.
 */
namespace BririNia.Application.Features.Admin;

public interface IAdditionalEmailRecipientRepository
{
    Task CreateAsync(string email, CancellationToken cancellationToken = default);
    Task<bool> UpdateAsync(int id, string? email, bool? isActive, CancellationToken cancellationToken = default);
    Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default);
}
