/*
 * Reports a bulk delete: the number deleted and the ids not found.
 */
namespace BririNia.Application.Common.Contracts;

public sealed record BulkDeleteResult(int DeletedCount, IReadOnlyList<int> NotFoundIds);
