// Stands in for Audit.NET (Audit.EntityFramework.AuditOptionMode), which NuGet does not serve here.
namespace Audit.EntityFramework;

public enum AuditOptionMode
{
    /// <summary>Every entity is audited.</summary>
    OptOut,

    /// <summary>Only opted-in entities are audited; the stand-in has no opt-in marker, so nothing is.</summary>
    OptIn
}
