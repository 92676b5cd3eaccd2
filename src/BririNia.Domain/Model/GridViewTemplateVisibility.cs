/*
 * Lists the visibility levels a grid view template can have, from private to research group.
 */
namespace BririNia.Domain.Model;

public enum GridViewTemplateVisibility
{
    Private,
    Shared,
    Public,
    ResearchGroup
}
