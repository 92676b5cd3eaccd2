/*
 * Holds a company's identifiers, contact details, active flag and comment. ParentId is a bare
 * nullable id with no navigation, so a parent company has to be loaded separately.
 */
namespace BririNia.Domain.Model;

public class Company
{
    public int Id { get; set; }

    public int? ParentId { get; set; }

    public string? CustomerNumber { get; set; }
    public string? OrgNumber { get; set; }
    public string? Name { get; set; }

    public string? Phone { get; set; }
    public string? Fax { get; set; }
    public string? Email { get; set; }
    public string? HomePage { get; set; }
    public string? Enterprise { get; set; }

    public bool IsActive { get; set; }

    public string? Comment { get; set; }
}
