/*
 * Approval id and number with its optional holder, for document storage.
 */
namespace BririNia.Application.Features.Documents;

public sealed record ApprovalDocumentStorageContext(int ApprovalId, string Number, int? HolderId, string? HolderName);
