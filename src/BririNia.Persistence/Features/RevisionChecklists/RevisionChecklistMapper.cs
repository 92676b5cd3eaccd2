/*
 * Converts revision checklist domain entities into DTOs, as static, stateless methods. The main
 * entry point takes a checklist plus optional flat collections of sections, tasks and messages. It
 * groups the tasks and messages by section id so that each section DTO gets only its own rows.
 * Sections are ordered by SectionNumber, tasks by Order and messages by CreatedAt. Related
 * approval data is mapped one level deep: the approval type, revision officer and fee class are
 * converted, while the other related objects are left null or empty and only their ids are kept.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.Employees;
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Application.Features.Lookup;
using BririNia.Application.Features.Persons;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.Companies;
using BririNia.Application.Features.Projects;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.RevisionChecklists;

/// <summary>
/// Every mapper reads only navigation properties that are already populated on the passed entities
/// and never loads data itself, so a navigation that is not loaded simply shows up as null in the
/// DTO.
/// </summary>
public static class RevisionChecklistMapper
{
    public static RevisionChecklistDto ToRevisionChecklistDto(
        RevisionChecklist checklist,
        IEnumerable<RevisionChecklistSection>? sections = null,
        IEnumerable<RevisionChecklistTask>? tasks = null,
        IEnumerable<RevisionChecklistTaskMessage>? messages = null)
    {
        // The sections are copied into a list once. Passing null gives an empty list, so the
        // resulting Sections property is an empty list rather than null.
        var sectionList = sections?.ToList() ?? new List<RevisionChecklistSection>();
        // Tasks are grouped by SectionId into a lookup. For example, tasks with SectionIds 5, 5
        // and 7 become {5: two tasks, 7: one task}. Tasks whose SectionId matches none of the
        // passed sections are never read and do not appear in the output. GroupBy yields distinct
        // keys, so ToDictionary cannot hit a duplicate key here.
        var tasksBySectionId = tasks?
            .GroupBy(task => task.SectionId)
            .ToDictionary(group => group.Key, group => group.AsEnumerable())
            ?? new Dictionary<int, IEnumerable<RevisionChecklistTask>>();

        // Messages are keyed by RevisionChecklistSectionId, not by task, so a section collects the
        // messages of all its tasks in one list. A section with no entry here gets an empty array
        // through GetValueOrDefault.
        var messagesBySectionId = messages?
            .GroupBy(message => message.RevisionChecklistSectionId)
            .ToDictionary(group => group.Key, group => group.AsEnumerable())
            ?? new Dictionary<int, IEnumerable<RevisionChecklistTaskMessage>>();

        // The approval is converted only when the Approval navigation is loaded; otherwise only
        // ApprovalId carries the link.
        return new RevisionChecklistDto
        {
            Id = checklist.Id,
            ApprovalId = checklist.ApprovalId,
            Approval = checklist.Approval == null ? null : ToApprovalDto(checklist.Approval),
            Title = checklist.Title,
            CreatedDate = checklist.CreatedDate,
            CreatedBy = checklist.CreatedBy,
            InternalNote = checklist.InternalNote,
            IsActive = checklist.IsActive,
            CompletedAt = checklist.CompletedAt,
            CompletedBy = checklist.CompletedBy,
            Sections = sectionList
                .OrderBy(section => section.SectionNumber)
                .Select(section => ToRevisionChecklistSectionDto(
                    section,
                    tasksBySectionId.GetValueOrDefault(section.Id, Array.Empty<RevisionChecklistTask>()),
                    messagesBySectionId.GetValueOrDefault(section.Id, Array.Empty<RevisionChecklistTaskMessage>())))
                .ToList()
        };
    }

    /// <summary>
    /// Each checklist is mapped without sections, tasks or messages, so every DTO in the result has
    /// an empty Sections list.
    /// </summary>
    public static List<RevisionChecklistDto> ToRevisionChecklistDtos(IEnumerable<RevisionChecklist> checklists)
    {
        return checklists
            .Select(checklist => ToRevisionChecklistDto(checklist))
            .ToList();
    }

    /// <summary>
    /// Author, Description and FileDate are set to fixed values, not read from the entity. Text
    /// becomes an empty string when ExternalComment is null. TaskDescription prefers the task's
    /// ExternalDescription, then its Description, and is null when Task is not loaded. The reply
    /// author and text are null when ReplyToMessage is not loaded, even if ReplyToMessageId is set.
    /// </summary>
    public static RevisionChecklistTaskMessageDto ToRevisionChecklistTaskMessageDto(RevisionChecklistTaskMessage entry)
    {
        return new RevisionChecklistTaskMessageDto
        {
            Id = entry.Id,
            Author = string.Empty,
            AuthorEmail = entry.AuthorEmail,
            Text = entry.ExternalComment ?? string.Empty,
            CreatedAt = entry.CreatedAt,
            IsInternal = entry.IsInternal,
            FileName = entry.FileName,
            Description = null,
            FileType = entry.FileType,
            FileDate = default,
            TaskId = entry.RevisionChecklistTaskId,
            TaskDescription = entry.Task?.ExternalDescription ?? entry.Task?.Description,
            ReplyToMessageId = entry.ReplyToMessageId,
            ReplyToMessageAuthor = entry.ReplyToMessage?.AuthorEmail,
            ReplyToMessageText = entry.ReplyToMessage?.ExternalComment
        };
    }

    public static List<RevisionChecklistTaskMessageDto> ToRevisionChecklistTaskMessageDtos(
        IEnumerable<RevisionChecklistTaskMessage> entries)
    {
        // Keeps the input order; the sorting by CreatedAt happens only when messages are mapped as
        // part of a section.
        return entries.Select(ToRevisionChecklistTaskMessageDto).ToList();
    }

    /// <summary>
    /// The approval type Id is cast to int for the DTO.
    /// </summary>
    private static ApprovalTypeDto ToApprovalTypeDto(ApprovalType approvalType)
    {
        return new ApprovalTypeDto
        {
            Id = (int)approvalType.Id,
            Name = approvalType.Name,
            Description = approvalType.Description,
            DescriptionEnglish = approvalType.DescriptionEnglish,
            Code = approvalType.Code
        };
    }

    /// <summary>
    /// A null tasks or messages argument gives an empty list. The one caller in this class passes
    /// an empty array for sections without rows, so that branch is not reached from there. Tasks
    /// are ordered by Order and messages by CreatedAt before they are converted.
    /// </summary>
    private static RevisionChecklistSectionDto ToRevisionChecklistSectionDto(
        RevisionChecklistSection section,
        IEnumerable<RevisionChecklistTask>? tasks = null,
        IEnumerable<RevisionChecklistTaskMessage>? messages = null)
    {
        return new RevisionChecklistSectionDto
        {
            Id = section.Id,
            RevisionChecklistId = section.RevisionChecklistId,
            SectionNumber = section.SectionNumber,
            Title = section.Title,
            Description = section.Description,
            ExternalTitle = section.ExternalTitle,
            ExternalDescription = section.ExternalDescription,
            IsInternal = section.IsInternal,
            IsFromTemplate = section.IsFromTemplate,
            IsLocked = section.IsLocked,
            IsNotRelevant = section.IsNotRelevant,
            Tasks = tasks == null
                ? new List<RevisionChecklistTaskDto>()
                : tasks.OrderBy(task => task.Order)
                    .Select(ToRevisionChecklistTaskDto)
                    .ToList(),
            Messages = messages == null
                ? new List<RevisionChecklistTaskMessageDto>()
                : messages.OrderBy(entry => entry.CreatedAt)
                    .Select(ToRevisionChecklistTaskMessageDto)
                    .ToList()
        };
    }

    /// <summary>
    /// A flat field-by-field copy that reads no navigation properties. The SectionId is copied, so
    /// a client can regroup tasks without the parent section.
    /// </summary>
    private static RevisionChecklistTaskDto ToRevisionChecklistTaskDto(RevisionChecklistTask task)
    {
        return new RevisionChecklistTaskDto
        {
            Id = task.Id,
            SectionId = task.SectionId,
            Description = task.Description,
            ExternalDescription = task.ExternalDescription,
            IsInternal = task.IsInternal,
            Owner = task.Owner,
            OwnerEmail = task.OwnerEmail,
            OwnerDate = task.OwnerDate,
            AssignedTo = task.AssignedTo,
            DueDate = task.DueDate,
            CompletedAt = task.CompletedAt,
            InternalNote = task.InternalNote,
            ProjectLeaderNote = task.ProjectLeaderNote,
            CustomerNote = task.CustomerNote,
            ProjectLeaderApproved = task.ProjectLeaderApproved,
            QualityAssurerApproved = task.QualityAssurerApproved,
            ProjectLeaderApprovedBy = task.ProjectLeaderApprovedBy,
            ProjectLeaderApprovedAt = task.ProjectLeaderApprovedAt,
            QualityAssurerApprovedBy = task.QualityAssurerApprovedBy,
            QualityAssurerApprovedAt = task.QualityAssurerApprovedAt,
            RequiresDocument = task.RequiresDocument,
            RequiresProjectLeaderApproval = task.RequiresProjectLeaderApproval,
            RequiresQualityAssurerApproval = task.RequiresQualityAssurerApproval,
            IsActive = task.IsActive,
            IsFromTemplate = task.IsFromTemplate,
            IsLocked = task.IsLocked,
            IsNotRelevant = task.IsNotRelevant,
            Order = task.Order
        };
    }

    /// <summary>
    /// Only ApprovalType, RevisionOfficer and ApprovalFeeClass are converted into nested DTOs, each
    /// only when loaded. Issuer, Holder, InitialProject, ApprovalOfficer, ApprovalStatus and
    /// HeadOfResearch are set to null while their ids are copied. Duplicates and the coverage lists
    /// start as new empty lists instead of null. RevokedDate and RevocedDate are both filled from
    /// the entity's RevocedDate.
    /// </summary>
    private static ApprovalDto ToApprovalDto(Approval approval)
    {
        return new ApprovalDto
        {
            Id = approval.Id,
            Number = approval.Number,
            Accredited = approval.Accredited,
            Name = approval.Name,
            ApprovalType = approval.ApprovalType == null ? null : ToApprovalTypeDto(approval.ApprovalType),
            ApprovalTypeId = approval.ApprovalTypeId,
            Issuer = null,
            IssuerId = approval.IssuerId,
            Holder = null,
            HolderId = approval.HolderId,
            InitialProject = null,
            InitialProjectId = approval.InitialProjectId,
            ApprovalOfficer = null,
            ApprovalOfficerId = approval.ApprovalOfficerId,
            ApprovalStatus = null,
            ApprovalStatusId = approval.ApprovalStatusId,
            StatusDate = approval.StatusDate,
            StatusChangedBy = approval.StatusChangedBy,
            Description = approval.Description,
            ApplicationDate = approval.ApplicationDate,
            IssuedDate = approval.IssuedDate,
            RevisedDate = approval.RevisedDate,
            ValidToDate = approval.ValidToDate,
            RevokedDate = approval.RevocedDate,
            RevocedDate = approval.RevocedDate,
            RenewalSentDate = approval.RenewalSentDate,
            RenewalRecvDate = approval.RenewalRecvDate,
            HeadOfResearch = null,
            HeadOfResearchId = approval.HeadOfResearchId,
            HeadOfResearchComment = approval.HeadOfResearchComment,
            RevisionOfficer = approval.RevisionOfficer == null ? null : ToEmployeeDto(approval.RevisionOfficer),
            RevisionOfficerId = approval.RevisionOfficerId,
            ApprovalFee = approval.ApprovalFee,
            ApprovalFeeClass = approval.ApprovalFeeClass == null
                ? null
                : Features.ControlFees.ControlFeeMapper.ToApprovalFeeDto(approval.ApprovalFeeClass),
            ApprovalFeeId = approval.ApprovalFeeId,
            Comment = approval.Comment,
            StatusComment = approval.StatusComment,
            EnName = approval.EnName,
            EnDescription = approval.EnDescription,
            Discriminator = approval.Discriminator,
            Duplicates = new List<ApprovalDuplicateDto>(),
            CoveredCertificates = new List<ApprovalCoverageDto>(),
            CoveredBy = new List<ApprovalCoverageDto>()
        };
    }

    /// <summary>
    /// GroupName is an empty string when Group is not loaded or has no name, and Email falls back
    /// to an empty string. CompanyName is always empty, and a null FormerEmployee is read as false.
    /// </summary>
    private static EmployeeDto ToEmployeeDto(Employee employee)
    {
        return new EmployeeDto
        {
            Id = employee.Id,
            FirstName = employee.FirstName,
            LastName = employee.LastName,
            GroupName = employee.Group?.Name ?? string.Empty,
            UserName = employee.UserName,
            Email = employee.Email ?? string.Empty,
            CompanyName = string.Empty,
            FormerEmployee = employee.FormerEmployee ?? false
        };
    }
}
