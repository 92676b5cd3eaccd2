namespace BririNia.Domain.Utility;

public static class ProductApprovalNumberPolicy
{
    // The approval types whose numbers the database allocates (ProductApprovalNumberService); ETA and GB numbers are typed in.
    public static bool IsDatabaseAllocated(ApprovalTypeId approvalTypeId) => approvalTypeId is
        ApprovalTypeId.Enk or ApprovalTypeId.Ekom or ApprovalTypeId.Avcp or ApprovalTypeId.Nd or ApprovalTypeId.Glasstest;
}
