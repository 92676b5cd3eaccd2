/*
 * A country with its name and code.
 */
namespace BririNia.Domain.Model;

public class Country
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
}
