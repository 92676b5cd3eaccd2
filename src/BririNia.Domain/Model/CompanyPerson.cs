/*
 * Links a person to a company with an optional email and role specific to that link.
 */
namespace BririNia.Domain.Model;

public class CompanyPerson
{
    public int Id { get; set; }

    public int CompanyId { get; set; }
    public Company? Company { get; set; }

    public int PersonId { get; set; }
    public Person Person { get; set; }

    public string? Email { get; set; }
    public string? Role { get; set; }
}
