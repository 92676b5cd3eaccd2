/*
 * Base type for people, with a Discriminator naming the subtype that Employee or CertifiedPerson
 * adds, holding names, contact details with publish flags and a logon flag.
 */
namespace BririNia.Domain.Model;

public class Person
{
    public int Id { get; set; }

    public string Discriminator { get; set; }

    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string? Title { get; set; }

    /// <summary>
    /// Joins first and last name with one space and trims, so an empty first name yields just the
    /// last name; a null part becomes empty text.
    /// </summary>
    public string Name => $"{FirstName} {LastName}".Trim();

    public string? Phone { get; set; }
    public bool PublishPhone { get; set; }
    public string? Mobile { get; set; }
    public bool PublishMobile { get; set; }
    public string? PrefPhone { get; set; }
    public string? Fax { get; set; }

    public string? Email { get; set; }
    public string? NormalizedEmail { get; set; }
    public bool PublishEmail { get; set; }
    public string? PrivateEmail { get; set; }

    public string? Comment { get; set; }

    public bool LogonAccess { get; set; }
}
