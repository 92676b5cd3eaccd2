/*
 * Holds string constants naming the approval, person and employee kinds; being const, each value
 * is compiled into every assembly that uses it.
 */
namespace BririNia.Persistence.Model
{
    public static class DiscriminatorValues
    {
        public const string Approval = "Approval";
        public const string ProductApproval = "ProductApproval";
        public const string PersonApproval = "PersonApproval";
        public const string Person = "Person";
        public const string Employee = "Employee";
    }
}
