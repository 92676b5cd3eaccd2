/*
 * One search word row, where the word itself is optional.
 */
namespace BririNia.Persistence.Model.Entities;

public class SearchWord
{
    public int Id { get; set; }
    public string? SingleWord { get; set; }
}
