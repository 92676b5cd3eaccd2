/*
 * Diagnoses one person. It finds a summary with warnings by id or by e-mail, both optional. It
 * also returns three paged lists, of approval usages, holder-contact usages and company links,
 * each taking page and pageSize.
 */
namespace BririNia.Application.Features.AdminDiagnostics;

public interface IPersonDiagnosticsQuery
{
    Task<PersonDiagnosticsResultDto> GetPersonDiagnosticsAsync(int? personId, string? email, CancellationToken cancellationToken = default);
    Task<PersonApprovalUsagesPageDto> GetPersonApprovalUsagesAsync(int personId, int page, int pageSize, CancellationToken cancellationToken = default);
    Task<PersonHolderContactUsagesPageDto> GetPersonHolderContactUsagesAsync(int personId, int page, int pageSize, CancellationToken cancellationToken = default);
    Task<PersonCompanyLinksPageDto> GetPersonCompanyLinksAsync(int personId, int page, int pageSize, CancellationToken cancellationToken = default);
}
