namespace BririNia.Persistence.DataAccess.Common;

internal static class QueryExpansion
{
    // What a placeholder throws when it runs as code instead of standing in a query expression.
    internal static InvalidOperationException PlaceholderCalled(string typeName, string methodName) =>
        new($"{typeName}.{methodName} is a query placeholder: it stands for its rule inside a query expression and cannot be called.");
}
