// Stands in for Audit.NET (Audit.EntityFramework.AuditDbContextAttribute), which NuGet does not serve here.
namespace Audit.EntityFramework;

/// <summary>
/// Audit settings of a context. The stand-in reads <see cref="Mode"/>; it never puts entity objects
/// or an event type into what it records, so <see cref="IncludeEntityObjects"/> and
/// <see cref="AuditEventType"/> are kept for the caller only.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class AuditDbContextAttribute : Attribute
{
    public AuditOptionMode Mode { get; set; } = AuditOptionMode.OptOut;
    public bool IncludeEntityObjects { get; set; }
    public string? AuditEventType { get; set; }
}
