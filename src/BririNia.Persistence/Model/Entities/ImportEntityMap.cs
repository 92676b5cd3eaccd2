/*
 * Links a source entity name and key to the name and key of the entity created from it on import.
 */
namespace BririNia.Persistence.Model.Entities;

public class ImportEntityMap
{
    public int Id { get; set; }
    public string SourceEntityName { get; set; }
    public string NewEntityName { get; set; }
    public int SorurcePK { get; set; }
    public int NewPK { get; set; }
}
