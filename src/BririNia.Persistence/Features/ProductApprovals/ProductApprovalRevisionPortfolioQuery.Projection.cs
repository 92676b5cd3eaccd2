/*
 * Turns a query of product approvals into revision portfolio list rows without running it. The
 * caller supplies an already filtered approval query and a reference time. The method composes a
 * second query of the ids that match RevisionPortfolioWaitingForResponseQuery.Predicate and uses
 * it inside the row projection. The whole result stays one IQueryable, which EF translates to SQL
 * and executes only when the caller enumerates it.
 */
using BririNia.Application.Features.ProductApprovals;
using Microsoft.EntityFrameworkCore;
using ProductApproval = BririNia.Domain.Model.ProductApproval;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed partial class ProductApprovalRevisionPortfolioQuery
{
    // A portfolio row per approval; waiting for response as the dashboards read it.
    private IQueryable<ProductApprovalRevisionPortfolioListDto> ProjectRevisionPortfolioQuery(
        IQueryable<ProductApproval> query,
        DateTime referenceDateUtc)
    {
        // Only the date part counts, so an approval stays unexpired on its last valid day. With a
        // reference time in the afternoon, a ValidToDate of that day's midnight is not before
        // today, while one from the day before is.
        var today = referenceDateUtc.Date;
        // This is not awaited. It stays a query, and the Contains below embeds it as a subquery
        // over all approvals in the context, not only those in the caller's query.
        var waitingForResponseApprovalIds = _dbContext.ProductApprovals
            .AsNoTracking()
            .Where(RevisionPortfolioWaitingForResponseQuery.Predicate)
            .Select(approval => approval.Id);

        // Code joins the type code and number with a space, so a missing type gives a leading
        // space, e.g. " 42". Each person name is first and last name joined by a space, or null
        // when that person is absent. IsExpired is false when ValidToDate is null.
        return query.Select(approval => new ProductApprovalRevisionPortfolioListDto
        {
            Id = approval.Id,
            Code = (approval.ApprovalType != null ? approval.ApprovalType.Code : "") + " " + approval.Number,
            Name = approval.Name,
            ApprovalTypeId = approval.ApprovalTypeId,
            HolderName = approval.Holder != null ? approval.Holder.Name : null,
            ValidToDate = approval.ValidToDate,
            RenewalSentDate = approval.RenewalSentDate,
            RenewalRecvDate = approval.RenewalRecvDate,
            RenewalIntent = approval.RenewalIntent,
            UnderRevision = approval.UnderRevision,
            RevisionPortfolioComment = approval.RevisionPortfolioComment,
            HeadOfResearchId = approval.HeadOfResearchId,
            HeadOfResearchName = approval.HeadOfResearch != null
                ? approval.HeadOfResearch.FirstName + " " + approval.HeadOfResearch.LastName
                : null,
            RevisionOfficerId = approval.RevisionOfficerId,
            RevisionOfficerName = approval.RevisionOfficer != null
                ? approval.RevisionOfficer.FirstName + " " + approval.RevisionOfficer.LastName
                : null,
            QualityAssurerId = approval.QualityAssurerId,
            QualityAssurerName = approval.QualityAssurer != null
                ? approval.QualityAssurer.FirstName + " " + approval.QualityAssurer.LastName
                : null,
            ControlProjectId = approval.ControlProjectId,
            ControlProjectManagerId = approval.ControlProject != null ? approval.ControlProject.ProjectManagerId : null,
            ControlProjectManagerName = approval.ControlProject != null && approval.ControlProject.ProjectManager != null
                ? approval.ControlProject.ProjectManager.FirstName + " " + approval.ControlProject.ProjectManager.LastName
                : null,
            RevisionPortfolioRoutingMode = approval.RevisionPortfolioRoutingMode,
            IsWaitingForResponse = waitingForResponseApprovalIds.Contains(approval.Id),
            IsExpired = approval.ValidToDate != null && approval.ValidToDate < today
        });
    }
}
