/*
 * Immutable set of the six optional invoice fields, compared by value as a record.
 */
namespace BririNia.Domain.Model;

public sealed record PersonApplicationBilling(
    string? InvoiceTo,
    string? InvoiceAddress,
    string? InvoicePostalCode,
    string? InvoiceCity,
    string? InvoiceEmail,
    string? InvoiceReference);
