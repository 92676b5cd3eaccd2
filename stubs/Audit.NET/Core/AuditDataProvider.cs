// Stands in for Audit.NET (Audit.Core.AuditDataProvider), which NuGet does not serve here.
namespace Audit.Core;

public abstract class AuditDataProvider
{
}
