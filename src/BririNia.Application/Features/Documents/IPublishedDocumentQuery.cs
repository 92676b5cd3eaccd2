namespace BririNia.Application.Features.Documents;

public interface IPublishedDocumentQuery
{
    /// <summary>The published document of the approval with that file name, or null.</summary>
    Task<PublishedDocumentData?> GetAsync(int approvalId, string fileName, CancellationToken cancellationToken);
}
