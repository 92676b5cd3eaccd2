namespace BririNia.Application.Features.Applications;

// Which submissions a reader may see: all, the product applications assigned to them as head of research, and/or the person applications.
public sealed record ApplicationReadAccessScope(
    int EmployeeId,
    bool CanReadAll,
    bool AssignedProductsOnly,
    bool CanReadPeople);
