/*
 * Projects product approvals into dashboard revision rows inside the query, so only the listed
 * columns and joined names are read.
 */
using System.Linq.Expressions;
using BririNia.Application.Features.Dashboard;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.Dashboard;

/// <summary>
/// Each person name is joined as first name, a space and last name, and is null when the related
/// person is missing. The control project manager id is null when there is no control project.
/// Waiting for reply is true only when a renewal was sent and none was received, so a row with both
/// dates set is not waiting.
/// </summary>
internal static class RevisionApprovalRowProjection
{
    // An approval as a revision row, with the manager of its control project; waiting for reply as
    // RevisionPortfolioWaitingForResponseQuery reads it (renewal sent, no reply received).
    internal static readonly Expression<Func<ProductApproval, RevisionApprovalRow>> WithControlProjectManager = approval => new RevisionApprovalRow
    {
        Id = approval.Id,
        ApprovalTypeCode = approval.ApprovalType != null ? approval.ApprovalType.Code : null,
        Number = approval.Number,
        Name = approval.Name,
        HolderName = approval.Holder != null ? approval.Holder.Name : null,
        ValidToDate = approval.ValidToDate,
        RenewalIntent = approval.RenewalIntent,
        UnderRevision = approval.UnderRevision,
        IsWaitingForReply = approval.RenewalSentDate != null && approval.RenewalRecvDate == null,
        RevisionOfficerId = approval.RevisionOfficerId,
        RevisionOfficerName = approval.RevisionOfficer != null
            ? approval.RevisionOfficer.FirstName + " " + approval.RevisionOfficer.LastName
            : null,
        QualityAssurerId = approval.QualityAssurerId,
        QualityAssurerName = approval.QualityAssurer != null
            ? approval.QualityAssurer.FirstName + " " + approval.QualityAssurer.LastName
            : null,
        ControlProjectManagerId = approval.ControlProject != null ? approval.ControlProject.ProjectManagerId : null,
        ControlProjectManagerName = approval.ControlProject != null && approval.ControlProject.ProjectManager != null
            ? approval.ControlProject.ProjectManager.FirstName + " " + approval.ControlProject.ProjectManager.LastName
            : null
    };
}
