/*
 * A company in full: its parent as both object and id, contact details, addresses, contacts,
 * approvals, products and a comment. Parent is itself a CompanyDto, so parents can chain upward.
 * All four collections start empty rather than null, so readers need not null-check them.
 */
using BririNia.Application.Features.Addresses;
using BririNia.Application.Features.Persons;

namespace BririNia.Application.Features.Companies;

public class CompanyDto
{
    public int Id { get; set; }
    public CompanyDto? Parent { get; set; }
    public int? ParentId { get; set; }
    public string? CustomerNumber { get; set; }
    public string? OrgNumber { get; set; }
    public string? Name { get; set; }
    public List<AddressDto> Addresses { get; set; } = [];
    public string? Phone { get; set; }
    public string? Fax { get; set; }
    public string? Email { get; set; }
    public string? HomePage { get; set; }
    public string? Enterprise { get; set; }
    public bool IsActive { get; set; }
    public List<PersonDto> Contacts { get; set; } = [];
    public List<SimpleApprovalDto> Approvals { get; set; } = [];
    public List<SimpleProductDto> Products { get; set; } = [];
    public string? Comment { get; set; }
}
