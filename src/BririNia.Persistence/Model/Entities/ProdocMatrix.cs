/*
 * A matrix record with a number, a name and an English name, a standard, a status, a publication
 * date and a made-by text. Its product groups are linked through a join entity, and its documents
 * are attached.
 */
using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

public class ProdocMatrix
{
    public int Id { get; set; }
    public string? Number { get; set; }
    public string? Name { get; set; }
    public ProdocMatrixStandard Standard { get; set; }
    public int StandardId { get; set; }

    public IList<ProdocMatrixProductGroup> ProdocMatrixProductGroups { get; set; }

    public DateTime PublishedDate { get; set; }
    public ProdocMatrixStatus Status { get; set; }
    public int StatusId { get; set; }
    public string? MadeBy { get; set; }
    public IList<ProdocMatrixDocument>? Documents { get; set; }
    public string? EnName { get; set; }
}

/// <summary>
/// Join entity between a matrix and a product group. It has no Id property, so EF Core's naming
/// convention finds no key, and the key must come from a configuration.
/// </summary>
public class ProdocMatrixProductGroup
{
    public ProdocMatrix? ProdocMatrix { get; set; }
    public int ProdocMatrixId { get; set; }

    public ProductGroup? ProductGroup { get; set; }
    public int ProductGroupId { get; set; }
}

public class ProdocMatrixStandard
{
    public int Id { get; set; }
    public string? Name { get; set; }
}

public class ProdocMatrixStatus
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? EnName { get; set; }
}

/// <summary>
/// Derives from Document, so it shares the inline and external file storage fields. ProdocMatrixId
/// is nullable, so such a document can exist without a matrix.
/// </summary>
public class ProdocMatrixDocument : Document
{
    public ProdocMatrix? ProdocMatrix { get; set; }
    public int? ProdocMatrixId { get; set; }
}
