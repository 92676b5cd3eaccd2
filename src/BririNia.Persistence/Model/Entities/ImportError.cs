/*
 * One stored import error message with an integer id.
 */
namespace BririNia.Persistence.Model.Entities;

public class ImportError
{
    public int Id { get; set; }
    public string Message { get; set; }
}
