// Stands in for Audit.NET (Audit.Core.Configuration), which NuGet does not serve here.
namespace Audit.Core;

/// <summary>
/// DataProvider starts null here; Audit.NET starts with a file provider.
/// </summary>
public static class Configuration
{
    /// <summary>The provider that audited contexts write to; none means auditing is off.</summary>
    public static AuditDataProvider? DataProvider { get; set; }
}
