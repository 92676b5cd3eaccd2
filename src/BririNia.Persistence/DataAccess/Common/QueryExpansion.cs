/*
 * Lets reusable rule expressions be written as ordinary method calls inside LINQ queries. A
 * placeholder method carries [ExpandsTo], naming a static lambda field or property of its own
 * class. Expand walks the query lambda, and for each call to such a method it loads the rule by
 * reflection and puts the call's arguments in place of the rule's parameters. It then keeps
 * expanding the result, so the query provider sees only the inlined rule bodies.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace BririNia.Persistence.DataAccess.Common;

internal static class QueryExpansion
{
    // What a placeholder throws when it runs as code instead of standing in a query expression.
    internal static InvalidOperationException PlaceholderCalled(string typeName, string methodName) =>
        new($"{typeName}.{methodName} is a query placeholder: it stands for its rule inside a query expression and cannot be called.");

    // Where and Select with each [ExpandsTo] placeholder in the lambda replaced by its rule, so that the provider can translate it.
    internal static IQueryable<T> WhereExpanded<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate) =>
        source.Where(Expand(predicate));

    internal static IQueryable<TResult> SelectExpanded<T, TResult>(this IQueryable<T> source, Expression<Func<T, TResult>> selector) =>
        source.Select(Expand(selector));

    internal static Expression<TDelegate> Expand<TDelegate>(Expression<TDelegate> expression) =>
        (Expression<TDelegate>)new PlaceholderExpander().Visit(expression);

    private sealed class PlaceholderExpander : ExpressionVisitor
    {
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Calls without the attribute, such as string.Contains, are visited normally, so
            // placeholders inside their arguments still expand.
            var expandsTo = node.Method.GetCustomAttribute<ExpandsToAttribute>();
            if (expandsTo is null)
            {
                return base.VisitMethodCall(node);
            }

            const BindingFlags RuleFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var declaringType = node.Method.DeclaringType!;
            // The rule is looked up first as a field and then as a property, public or not, on the
            // placeholder's declaring type. If neither exists, this throws; a value that is not a
            // LambdaExpression fails the cast.
            var rule = (LambdaExpression?)(declaringType.GetField(expandsTo.RuleName, RuleFlags)?.GetValue(null)
                                           ?? declaringType.GetProperty(expandsTo.RuleName, RuleFlags)?.GetValue(null))
                       ?? throw new InvalidOperationException($"{declaringType.Name} holds no rule named {expandsTo.RuleName}.");

            // Arguments are expanded before they are put in place. For an extension placeholder,
            // the receiver is the first argument, so in submission.IsActive() the submission fills
            // the rule's only parameter.
            var arguments = node.Arguments.Select(Visit).ToList();
            // Parameters and arguments are paired by position, and Zip stops at the shorter list.
            var body = new ParameterReplacer(rule.Parameters.Zip(arguments, (parameter, argument) => (parameter, argument: argument!))
                    .ToDictionary(pair => pair.parameter, pair => pair.argument))
                .Visit(rule.Body);
            // The new body is visited again, so placeholders used inside a rule body also expand.
            return Visit(body);
        }
    }

    private sealed class ParameterReplacer(Dictionary<ParameterExpression, Expression> replacements) : ExpressionVisitor
    {
        /// <summary>
        /// Only the rule's own parameters are mapped; every other parameter is returned unchanged.
        /// </summary>
        protected override Expression VisitParameter(ParameterExpression node) =>
            replacements.TryGetValue(node, out var replacement) ? replacement : node;
    }
}
