/*
 * Groups three configuration sections, each holding the names of fields to track for one kind of
 * audited record. Every property starts non-null, so an unset section or list reads as empty
 * rather than null.
 */
namespace BririNia.Persistence.Auditing
{
    public class AuditEventOptions
    {
        public ProductApprovalConfig ProductApproval { get; set; } = new();
        public PersonApprovalConfig PersonApproval { get; set; } = new();
        public CertifiedPersonConfig CertifiedPerson { get; set; } = new();
    }
    public class ProductApprovalConfig
    {
        public string[] FieldsToTrack { get; set; } = Array.Empty<string>();
    }
    public class PersonApprovalConfig
    {
        public string[] FieldsToTrack { get; set; } = Array.Empty<string>();
    }
    public class CertifiedPersonConfig
    {
        public string[] FieldsToTrack { get; set; } = Array.Empty<string>();
    }
}
