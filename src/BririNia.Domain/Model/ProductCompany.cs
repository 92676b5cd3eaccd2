/*
 * Links a product to a company by their ids and has its own Id key; the company navigation is
 * nullable.
 */
namespace BririNia.Domain.Model;

public class ProductCompany
{
    public int Id { get; set; }

    public int ProductId { get; set; }
    public Product Product { get; set; }

    public int CompanyId { get; set; }
    public Company? Company { get; set; }
}
