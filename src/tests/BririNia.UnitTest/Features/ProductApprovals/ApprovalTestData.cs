/*
 * Saves a batch of product approvals with the given numbers to a test context and returns them
 * with their ids assigned. The identifier tests use this to get approvals to link numbers to.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;

namespace BririNia.UnitTest.Features.ProductApprovals;

internal static class ApprovalTestData
{
    // Product approvals numbered as given, sharing one type, status and follow-up frequency.
    public static async Task<ProductApproval[]> SeedApprovalsAsync(CertContext dbContext, params string[] numbers)
    {
        // One type, status and frequency instance is shared by every approval, so each is inserted
        // once. Inspection and control frequency point at the same row.
        var type = new ApprovalType { Id = ApprovalTypeId.TechnicalApproval, Code = "TG" };
        var status = new ApprovalStatus { Name = "Gyldig" };
        var frequency = new FollowUpFrequency { Name = "Årlig", Frequency = 1, Interval = 12 };
        var approvals = numbers
            .Select(number => new ProductApproval
            {
                Number = number,
                Name = $"Produkt {number}",
                ApprovalType = type,
                ApprovalStatus = status,
                InspectionFrequency = frequency,
                ControlFrequency = frequency
            })
            .ToArray();
        dbContext.ProductApprovals.AddRange(approvals);
        // Saving here assigns the database ids that callers read from approval.Id right after.
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        return approvals;
    }
}
