namespace BririNia.Persistence.Model.Entities
{
    public enum GridViewTemplateVisibility
    {
        Private,
        Shared,
        Public,
        ResearchGroup
    }
}
