namespace BririNia.Persistence.DataAccess.Common;

// Marks a query placeholder: in a query expression it stands for the rule expression (a static field of its class) that it names.
[AttributeUsage(AttributeTargets.Method)]
internal sealed class ExpandsToAttribute(string ruleName) : Attribute
{
    public string RuleName { get; } = ruleName;
}
