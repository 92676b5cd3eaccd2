using BririNia.Application.Common.ListPages;

namespace BririNia.Application.Features.Companies;

public class CompanyListFilter
{
    public CompanyListFilterField Field { get; set; }
    public ListPageFilterOperator Operator { get; set; }
    public string? Value { get; set; }
}

public enum CompanyListFilterField
{
    Name,
    OrgNumber,
    Country,
    ContactCount,
    ApprovalCount,
    ValidApprovalCount,
    ProductCount
}

public enum CompanyListSortField
{
    Name,
    OrgNumber,
    Country,
    ContactCount,
    ApprovalCount,
    ValidApprovalCount,
    ProductCount
}

// Active companies (the default), inactive ones, and active ones without contacts, approvals or products.
public enum CompanyListStatusTab
{
    Active,
    Deleted,
    Unused
}
