/*
 * Lookup row for an approval type, keyed by the ApprovalTypeId value, with code, name and
 * descriptions.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ApprovalType
{
    public ApprovalTypeId Id { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? DescriptionEnglish { get; set; }
}
