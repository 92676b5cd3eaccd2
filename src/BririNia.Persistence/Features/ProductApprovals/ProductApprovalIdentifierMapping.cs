namespace BririNia.Persistence.Features.ProductApprovals;

/// <summary>
/// Describes how one product approval identifier collection is shaped across entity, link and DTO types.
/// </summary>
internal sealed record ProductApprovalIdentifierMapping<TEntity, TLink, TDto>(
    string IdentifierName,
    string IdentifierIdProperty,
    string IdentifierNavigationProperty,
    string NumberUniqueIndex,
    string SqliteUniqueTarget,
    Func<TEntity, string> GetNumber,
    Func<string, TEntity> CreateIdentifier,
    Func<TLink, int> GetLinkIdentifierId,
    Func<TLink, TEntity> GetLinkIdentifier,
    Func<int, TEntity, TLink> CreateLink,
    Func<int, TEntity, bool, TDto> CreateDto)
    where TEntity : class
    where TLink : class;
