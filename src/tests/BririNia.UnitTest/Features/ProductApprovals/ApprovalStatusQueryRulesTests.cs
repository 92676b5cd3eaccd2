/*
 * Checks the expression rules in ApprovalStatusQueryRules by compiling each one and running it on
 * an in-memory ProductApproval, so no database is involved. Each theory row sets only the fields
 * that rule reads and compares the boolean result. All three tests share the fixed AsOf moment.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.DataAccess.Common;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class ApprovalStatusQueryRulesTests
{
    /// <summary>
    /// AsOf is 14:30, yet a valid-to of midnight on that same day is expected to pass in both date
    /// tests. That shows the rules compare by calendar day, not by exact moment.
    /// </summary>
    private static readonly DateTime AsOf = new(2026, 6, 15, 14, 30, 0);

    /// <summary>
    /// Rows in order: the AsOf day itself passes; the end day passes even at midnight before 08:00;
    /// the day after the end fails; the day before AsOf fails; a revoked approval fails; status 2
    /// fails.
    /// </summary>
    [Theory]
    [InlineData(1, null, "2026-06-15", true)]
    [InlineData(1, null, "2026-09-15", true)]
    [InlineData(1, null, "2026-09-16", false)]
    [InlineData(1, null, "2026-06-14", false)]
    [InlineData(1, "2026-01-01", "2026-07-01", false)]
    [InlineData(2, null, "2026-07-01", false)]
    public void ProductApprovalExpiringWithin_TakesValidUnrevokedApprovalsBetweenTheDays(int statusId, string? revoked, string validTo, bool expected)
    {
        var approval = new ProductApproval { ApprovalStatusId = statusId, RevocedDate = Parse(revoked), ValidToDate = Parse(validTo) };

        ApprovalStatusQueryRules.ProductApprovalExpiringWithin(AsOf, new DateTime(2026, 9, 15, 8, 0, 0)).Compile()(approval).ShouldBe(expected);
    }

    /// <summary>
    /// Rows in order: sent before AsOf with no reply passes; sent the day after AsOf fails; a reply
    /// received fails; status 2 fails; never sent fails.
    /// </summary>
    [Theory]
    [InlineData(1, "2026-06-01", null, true)]
    [InlineData(1, "2026-06-16", null, false)]
    [InlineData(1, "2026-06-01", "2026-06-10", false)]
    [InlineData(2, "2026-06-01", null, false)]
    [InlineData(1, null, null, false)]
    public void RenewalAndContractPending_TakeSentUnansweredNotInvalidApprovalsUpToTheCutoff(int statusId, string? sent, string? received, bool expected)
    {
        // The same sent and received dates fill both the renewal and the contract pairs, so one
        // row checks both rules below.
        var approval = new ProductApproval
        {
            ApprovalStatusId = statusId,
            RenewalSentDate = Parse(sent),
            RenewalRecvDate = Parse(received),
            ContractSentDate = Parse(sent),
            ContractReceivedDate = Parse(received)
        };

        ApprovalStatusQueryRules.RenewalPending(AsOf).Compile()(approval).ShouldBe(expected);
        ApprovalStatusQueryRules.ContractPending(AsOf).Compile()(approval).ShouldBe(expected);
    }

    /// <summary>
    /// A null valid-to counts as open-ended and passes. The AsOf day passes even at midnight; the
    /// day before fails.
    /// </summary>
    [Theory]
    [InlineData(null, true)]
    [InlineData("2026-06-15", true)]
    [InlineData("2026-06-14", false)]
    public void HasCurrentValidToDate_KeepsOpenAndCurrentApprovals(string? validTo, bool expected)
    {
        ApprovalStatusQueryRules.HasCurrentValidToDate(AsOf).Compile()(new ProductApproval { ValidToDate = Parse(validTo) }).ShouldBe(expected);
    }

    /// <summary>
    /// Invariant culture makes the ISO-style strings parse the same under any machine culture. A
    /// null string stays null for the optional dates.
    /// </summary>
    private static DateTime? Parse(string? value) => value is null ? null : DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
}
