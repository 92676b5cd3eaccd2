/*
 * Reads the extra recipients, either as full records or as active addresses only, given as plain
 * strings.
 */
namespace BririNia.Application.Features.Admin;

public interface IAdditionalEmailRecipientQuery
{
    Task<List<AdditionalEmailRecipientDto>> GetAllAsync(CancellationToken cancellationToken);
    Task<List<string>> GetActiveEmailsAsync(CancellationToken cancellationToken = default);
}
