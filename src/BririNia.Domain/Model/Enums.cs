namespace BririNia.Domain.Model;

public static class Enums
{
    public static class Approval
    {
        // The ApprovalStatus rows by id: Valid is 1 (ApprovalStatusId.Valid), Invalid 2; the others follow.
        public enum ApprovalStatuses
        {
            Valid = 1,
            Invalid = 2,
            Submitted = 3,
            UnderRenewal = 4
        }
    }
}
