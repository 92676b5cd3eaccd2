/*
 * Preset ranges for the revision portfolio list; AllActive is the zero default.
 */
namespace BririNia.Application.Features.ProductApprovals;

public enum RevisionPortfolioScope
{
    AllActive,
    ExpiringInMonthPlusOne,
    ExpiringInCurrentMonth,
    ExpiringInNext12Months,
    RenewalSentRenewalDateDue,
    MissingOfficerAssignment,
    Expired
}
