/*
 * Reads revision checklists with their sections, tasks and messages through an EF Core context,
 * and stages creates, updates and deletes on that context without saving; no method here calls
 * SaveChanges. Read paths load the checklist rows with their approval, then fetch sections, tasks
 * and messages in separate no-tracking queries keyed by section id and pass them to
 * RevisionChecklistMapper. An update needs GetRevisionChecklistUpdateContextAsync first, because
 * StageUpdateRevisionChecklist edits the tracked entities that call returned. A delete likewise
 * needs GetRevisionChecklistDeletionContextAsync first, because StageDeleteRevisionChecklist
 * removes only the notifications that call loaded into the change tracker.
 */
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.RevisionChecklists;

public class RevisionChecklistRepository : IRevisionChecklistQuery, IRevisionChecklistMutationRepository, IRevisionChecklistDeletionStagingRepository
{
	/// <summary>
	/// Assignee value handed to ActivateFirstPendingAssigneeTask when the active task is
	/// recalculated.
	/// </summary>
	private const string HolderAssignee = "Innehaver";
	private readonly CertContext _context;

	public RevisionChecklistRepository(CertContext context)
	{
		_context = context;
	}

	/// <summary>
	/// Base query for checklist reads; it includes Approval with RevisionOfficer and ApprovalType
	/// so the mapper and the filters can use them. It is tracked unless the caller adds
	/// AsNoTracking.
	/// </summary>
	private IQueryable<RevisionChecklist> GetRevisionChecklistQuery()
	{
		return _context.RevisionChecklists
			.Include(x => x.Approval)
				.ThenInclude(a => a.RevisionOfficer)
			.Include(x => x.Approval)
				.ThenInclude(a => a.ApprovalType);
	}

	private async Task<RevisionChecklistDto?> LoadRevisionChecklistDtoAsync(
		int id,
		CancellationToken cancellationToken = default)
	{
		var checklist = await GetRevisionChecklistQuery()
			.AsNoTracking()
			.FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

		// A missing id returns null before any section, task or message query runs.
		return checklist == null
			? null
			: await MapRevisionChecklistDtoAsync(checklist, cancellationToken);
	}

	/// <summary>
	/// Maps one checklist with three further queries: sections sorted by SectionNumber, tasks
	/// sorted by Order, and messages sorted by CreatedAt with their Task and ReplyToMessage
	/// included. With no sections, the task and message queries are skipped and empty lists are
	/// passed instead.
	/// </summary>
	private async Task<RevisionChecklistDto> MapRevisionChecklistDtoAsync(
		RevisionChecklist checklist,
		CancellationToken cancellationToken)
	{
		var sections = await _context.RevisionChecklistSections
			.AsNoTracking()
			.Where(section => section.RevisionChecklistId == checklist.Id)
			.OrderBy(section => section.SectionNumber)
			.ToListAsync(cancellationToken);

		var sectionIds = sections
			.Select(section => section.Id)
			.ToList();

		var tasks = sectionIds.Count == 0
			? new List<RevisionChecklistTask>()
			: await _context.RevisionChecklistTasks
				.AsNoTracking()
				.Where(task => sectionIds.Contains(task.SectionId))
				.OrderBy(task => task.Order)
				.ToListAsync(cancellationToken);

		var messages = sectionIds.Count == 0
			? new List<RevisionChecklistTaskMessage>()
			: await _context.RevisionChecklistTaskMessages
				.AsNoTracking()
				.Include(message => message.Task)
				.Include(message => message.ReplyToMessage)
				.Where(message => sectionIds.Contains(message.RevisionChecklistSectionId))
				.OrderBy(message => message.CreatedAt)
				.ToListAsync(cancellationToken);

		return RevisionChecklistMapper.ToRevisionChecklistDto(checklist, sections, tasks, messages);
	}

	/// <summary>
	/// Batch form of the single mapper. It runs one query per table for every checklist together
	/// and groups the rows in memory, so two checklists cost three extra queries rather than six.
	/// </summary>
	private async Task<List<RevisionChecklistDto>> MapRevisionChecklistDtosAsync(
		List<RevisionChecklist> checklists,
		CancellationToken cancellationToken)
	{
		var checklistIds = checklists
			.Select(checklist => checklist.Id)
			.ToList();

		// Empty input returns an empty list without touching the database.
		if (checklistIds.Count == 0)
		{
			return new List<RevisionChecklistDto>();
		}

		var sections = await _context.RevisionChecklistSections
			.AsNoTracking()
			.Where(section => checklistIds.Contains(section.RevisionChecklistId))
			.OrderBy(section => section.SectionNumber)
			.ToListAsync(cancellationToken);

		var sectionIds = sections
			.Select(section => section.Id)
			.ToList();

		var tasks = sectionIds.Count == 0
			? new List<RevisionChecklistTask>()
			: await _context.RevisionChecklistTasks
				.AsNoTracking()
				.Where(task => sectionIds.Contains(task.SectionId))
				.OrderBy(task => task.Order)
				.ToListAsync(cancellationToken);

		var messages = sectionIds.Count == 0
			? new List<RevisionChecklistTaskMessage>()
			: await _context.RevisionChecklistTaskMessages
				.AsNoTracking()
				.Include(message => message.Task)
				.Include(message => message.ReplyToMessage)
				.Where(message => sectionIds.Contains(message.RevisionChecklistSectionId))
				.OrderBy(message => message.CreatedAt)
				.ToListAsync(cancellationToken);

		// GroupBy keeps source order within each group, so each group stays sorted as the query
		// returned it: sections by SectionNumber, tasks by Order and messages by CreatedAt.
		var sectionsByChecklistId = sections
			.GroupBy(section => section.RevisionChecklistId)
			.ToDictionary(group => group.Key, group => group.AsEnumerable());

		var tasksBySectionId = tasks
			.GroupBy(task => task.SectionId)
			.ToDictionary(group => group.Key, group => group.AsEnumerable());

		var messagesBySectionId = messages
			.GroupBy(message => message.RevisionChecklistSectionId)
			.ToDictionary(group => group.Key, group => group.AsEnumerable());

		return checklists
			.Select(checklist =>
			{
				// A checklist without sections gets an empty sequence, and so empty tasks and
				// messages.
				var checklistSections = sectionsByChecklistId.GetValueOrDefault(checklist.Id, []);
				var sectionIds = checklistSections
					.Select(section => section.Id)
					.ToHashSet();

				// These are lazy sequences that gather rows section by section; they are evaluated
				// when the mapper enumerates them.
				var checklistTasks = sectionIds.SelectMany(sectionId => tasksBySectionId.GetValueOrDefault(sectionId, []));
				var checklistMessages = sectionIds.SelectMany(sectionId => messagesBySectionId.GetValueOrDefault(sectionId, []));

				return RevisionChecklistMapper.ToRevisionChecklistDto(
					checklist,
					checklistSections,
					checklistTasks,
					checklistMessages);
			})
			.ToList();
	}

	/// <summary>
	/// Each filter field that is set adds one Where, and all conditions must hold together. Text
	/// fields are trimmed, and whitespace-only text is ignored. Filtering runs in the database, and
	/// mapping then uses the batched loader.
	/// </summary>
	public async Task<List<RevisionChecklistDto>> GetRevisionChecklistsAsync(
		RevisionChecklistFilterDto? filter = null,
		CancellationToken cancellationToken = default)
	{
		var query = GetRevisionChecklistQuery();

		if (filter != null)
		{
			if (filter.ApprovalId.HasValue)
				query = query.Where(x => x.ApprovalId == filter.ApprovalId);

			if (filter.StatusId.HasValue)
				query = query.Where(x => x.Approval.ApprovalStatusId == filter.StatusId);

			// Both date bounds are inclusive.
			if (filter.CreatedFromDate.HasValue)
				query = query.Where(x => x.CreatedDate >= filter.CreatedFromDate);

			if (filter.CreatedToDate.HasValue)
				query = query.Where(x => x.CreatedDate <= filter.CreatedToDate);

			if (!string.IsNullOrWhiteSpace(filter.CreatedBy))
			{
				var createdBy = filter.CreatedBy.Trim();
				query = query.Where(x => x.CreatedBy != null && x.CreatedBy.Contains(createdBy));
			}

			if (filter.ApprovalTypeId.HasValue)
				query = query.Where(x => x.Approval.ApprovalTypeId == filter.ApprovalTypeId);

			if (!string.IsNullOrWhiteSpace(filter.ApprovalNumber))
			{
				var number = filter.ApprovalNumber.Trim();
				query = query.Where(x => x.Approval.Number.Contains(number));
			}

			if (!string.IsNullOrWhiteSpace(filter.ApprovalName))
			{
				var name = filter.ApprovalName.Trim();
				query = query.Where(x => x.Approval.Name.Contains(name));
			}

			// The project leader filters all match against the approval's RevisionOfficer.
			if (filter.ProjectLeaderEmployeeId.HasValue)
				query = query.Where(x => x.Approval.RevisionOfficerId == filter.ProjectLeaderEmployeeId);

			if (!string.IsNullOrWhiteSpace(filter.ProjectLeaderUserName))
			{
				var userName = filter.ProjectLeaderUserName.Trim();
				query = query.Where(x => x.Approval.RevisionOfficer != null && x.Approval.RevisionOfficer.UserName.Contains(userName));
			}

			if (!string.IsNullOrWhiteSpace(filter.ProjectLeaderEmail))
			{
				var email = filter.ProjectLeaderEmail.Trim();
				query = query.Where(x => x.Approval.RevisionOfficer != null && x.Approval.RevisionOfficer.Email != null && x.Approval.RevisionOfficer.Email.Contains(email));
			}

			// First and last name are tested separately, so a search containing both names matches
			// only if one field alone contains the whole text.
			if (!string.IsNullOrWhiteSpace(filter.ProjectLeaderName))
			{
				var name = filter.ProjectLeaderName.Trim();
				query = query.Where(x => x.Approval.RevisionOfficer != null && (
					(x.Approval.RevisionOfficer.FirstName != null && x.Approval.RevisionOfficer.FirstName.Contains(name)) ||
					(x.Approval.RevisionOfficer.LastName != null && x.Approval.RevisionOfficer.LastName.Contains(name))));
			}
		}

		var checklists = await query.ToListAsync(cancellationToken);

		return await MapRevisionChecklistDtosAsync(checklists, cancellationToken);
	}

	/// <summary>
	/// Existence check on product approvals; the next method does the same on person approvals.
	/// </summary>
	public Task<bool> ProductApprovalExistsAsync(int approvalId, CancellationToken cancellationToken = default)
	{
		return _context.ProductApprovals
			.AsNoTracking()
			.AnyAsync(approval => approval.Id == approvalId, cancellationToken);
	}

	public Task<bool> PersonApprovalExistsAsync(int approvalId, CancellationToken cancellationToken = default)
	{
		return _context.PersonApprovals
			.AsNoTracking()
			.AnyAsync(approval => approval.Id == approvalId, cancellationToken);
	}

	public async Task<RevisionChecklistDto?> GetRevisionChecklistAsync(
		int id,
		CancellationToken cancellationToken = default)
	{
		return await LoadRevisionChecklistDtoAsync(id, cancellationToken);
	}

	public Task<bool> AnyChecklistForApprovalAsync(int approvalId, CancellationToken cancellationToken = default)
	{
		return _context.RevisionChecklists.AnyAsync(checklist => checklist.ApprovalId == approvalId, cancellationToken);
	}

	/// <summary>
	/// Builds the checklist, its sections and its tasks, and adds them to the context. Links use
	/// navigation properties, so EF fills the foreign keys when the context is saved. The returned
	/// checklist has no id until then. Approvals on each task are stamped with createdDate and
	/// approvedBy.
	/// </summary>
	public RevisionChecklist StageCreateRevisionChecklist(
		RevisionChecklistCreateDto checklistDto,
		DateTime createdDate,
		bool isActive,
		string approvedBy)
	{
		var checklist = new RevisionChecklist
		{
			ApprovalId = checklistDto.ApprovalId,
			Title = checklistDto.Title,
			CreatedBy = checklistDto.CreatedBy,
			CreatedDate = createdDate,
			InternalNote = checklistDto.InternalNote,
			IsActive = isActive
		};

		foreach (var sectionDto in checklistDto.Sections)
		{
			var section = new RevisionChecklistSection
			{
				SectionNumber = sectionDto.SectionNumber,
				Title = sectionDto.Title,
				Description = sectionDto.Description,
				ExternalTitle = sectionDto.ExternalTitle,
				ExternalDescription = sectionDto.ExternalDescription,
				IsInternal = sectionDto.IsInternal,
				IsFromTemplate = sectionDto.IsFromTemplate,
				IsLocked = sectionDto.IsLocked,
				IsNotRelevant = sectionDto.IsNotRelevant,
			};

			foreach (var taskDto in sectionDto.Tasks)
			{
				var task = new RevisionChecklistTask
				{
					Description = taskDto.Description,
					ExternalDescription = taskDto.ExternalDescription,
					IsInternal = taskDto.IsInternal,
					Owner = taskDto.Owner ?? taskDto.AssignedTo ?? "",
					OwnerEmail = taskDto.OwnerEmail ?? "",
					OwnerDate = taskDto.OwnerDate,
					AssignedTo = taskDto.AssignedTo ?? "",
					DueDate = taskDto.DueDate,
					CompletedAt = taskDto.CompletedAt,
					InternalNote = taskDto.InternalNote,
					ProjectLeaderNote = taskDto.ProjectLeaderNote,
					CustomerNote = taskDto.CustomerNote,
					RequiresDocument = taskDto.RequiresDocument,
					RequiresProjectLeaderApproval = taskDto.RequiresProjectLeaderApproval,
					RequiresQualityAssurerApproval = taskDto.RequiresQualityAssurerApproval,
					IsFromTemplate = taskDto.IsFromTemplate,
					IsLocked = taskDto.IsLocked,
					IsNotRelevant = taskDto.IsNotRelevant,
					Order = taskDto.Order,
					Section = section
				};

				task.ApplyApprovals(
					taskDto.ProjectLeaderApproved,
					taskDto.QualityAssurerApproved,
					createdDate,
					approvedBy);

				_context.RevisionChecklistTasks.Add(task);
			}

			section.RevisionChecklist = checklist;
			_context.RevisionChecklistSections.Add(section);
		}

		_context.RevisionChecklists.Add(checklist);

		return checklist;
	}

	/// <summary>
	/// Loads the checklist, its sections and their tasks as tracked entities, so the edits made in
	/// StageUpdateRevisionChecklist are saved with the context. Returns null when the checklist is
	/// absent.
	/// </summary>
	public async Task<IRevisionChecklistMutationRepository.UpdateContext?> GetRevisionChecklistUpdateContextAsync(
		int id,
		CancellationToken cancellationToken = default)
	{
		var checklist = await _context.RevisionChecklists
			.FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

		if (checklist == null)
		{
			return null;
		}

		var existingSections = await _context.RevisionChecklistSections
			.Where(section => section.RevisionChecklistId == id)
			.ToListAsync(cancellationToken);

		var existingSectionIds = existingSections
			.Select(section => section.Id)
			.ToList();

		var existingTasks = existingSectionIds.Count == 0
			? []
			: await _context.RevisionChecklistTasks
				.Where(task => existingSectionIds.Contains(task.SectionId))
				.ToListAsync(cancellationToken);

		return new IRevisionChecklistMutationRepository.UpdateContext(checklist, existingSections, existingTasks);
	}

	/// <summary>
	/// Overwrites the checklist fields, then matches each section DTO to an existing or new section
	/// and each task DTO to an existing task by id. Existing tasks not listed are removed, and so
	/// are existing sections left unused. Only tasks loaded for this checklist can match, so a task
	/// id from elsewhere creates a new task.
	/// </summary>
	public void StageUpdateRevisionChecklist(
		IRevisionChecklistMutationRepository.UpdateContext context,
		RevisionChecklistUpdateDto checklistDto,
		DateTime approvedAt,
		string approvedBy)
	{
		var checklist = context.Checklist;
		var existingSections = context.Sections.ToList();
		var existingTasks = context.Tasks.ToList();

		checklist.Title = checklistDto.Title;
		checklist.ApprovalId = checklistDto.ApprovalId;
		checklist.InternalNote = checklistDto.InternalNote;

		var existingTasksById = existingTasks.ToDictionary(task => task.Id);
		// Ids named explicitly by DTOs. A section DTO without an id, matched by number, must not
		// take a section that another DTO claims by id.
		var claimedSectionIds = checklistDto.Sections
			.Where(section => section.Id > 0)
			.Select(section => section.Id)
			.ToHashSet();

		var resolvedSectionIds = new HashSet<int>();

		foreach (var sectionDto in checklistDto.Sections)
		{
			var section = ResolveUpdatedSection(existingSections, claimedSectionIds, sectionDto, checklist.Id);
			resolvedSectionIds.Add(section.Id);

			foreach (var taskDto in sectionDto.Tasks)
			{
				RevisionChecklistTask task;
				if (taskDto.Id > 0 && existingTasksById.TryGetValue(taskDto.Id, out task))
				{
					// Locked or template tasks keep their description, visibility, assignee and
					// requirement flags. Dates, order, notes, approvals and relevance still
					// update.
					if (!task.IsLocked && !task.IsFromTemplate)
					{
						task.Description = taskDto.Description;
						task.ExternalDescription = taskDto.ExternalDescription;
						task.IsInternal = taskDto.IsInternal;
						task.AssignedTo = taskDto.AssignedTo ?? "";
						task.RequiresDocument = taskDto.RequiresDocument;
						task.RequiresProjectLeaderApproval = taskDto.RequiresProjectLeaderApproval;
						task.RequiresQualityAssurerApproval = taskDto.RequiresQualityAssurerApproval;
					}

					task.DueDate = taskDto.DueDate;
					task.Order = taskDto.Order;
					task.CompletedAt = taskDto.CompletedAt;
					task.InternalNote = taskDto.InternalNote;
					task.ProjectLeaderNote = taskDto.ProjectLeaderNote;
					task.CustomerNote = taskDto.CustomerNote;
					task.ApplyApprovals(
						taskDto.ProjectLeaderApproved,
						taskDto.QualityAssurerApproved,
						approvedAt,
						approvedBy);
					task.IsNotRelevant = taskDto.IsNotRelevant;
					// Unlike creation, owner fields change only when supplied, so a null leaves
					// the stored value.
					if (taskDto.Owner != null) task.Owner = taskDto.Owner;
					if (taskDto.OwnerEmail != null) task.OwnerEmail = taskDto.OwnerEmail;
					if (taskDto.OwnerDate.HasValue) task.OwnerDate = taskDto.OwnerDate;

					// A new section has Id 0 until saved, so the task is linked through the
					// navigation. An existing section is linked by foreign key, which also moves a
					// task between sections.
					if (section.Id == 0)
					{
						task.Section = section;
					}
					else
					{
						task.SectionId = section.Id;
					}
				}
				else
				{
					// New task: it gets SectionId, and also the Section navigation when the
					// section is still unsaved.
					task = new RevisionChecklistTask
					{
						Description = taskDto.Description,
						ExternalDescription = taskDto.ExternalDescription,
						IsInternal = taskDto.IsInternal,
						Owner = taskDto.Owner ?? taskDto.AssignedTo ?? "",
						OwnerEmail = taskDto.OwnerEmail ?? "",
						OwnerDate = taskDto.OwnerDate,
						AssignedTo = taskDto.AssignedTo ?? "",
						DueDate = taskDto.DueDate,
						CompletedAt = taskDto.CompletedAt,
						InternalNote = taskDto.InternalNote,
						ProjectLeaderNote = taskDto.ProjectLeaderNote,
						CustomerNote = taskDto.CustomerNote,
						RequiresDocument = taskDto.RequiresDocument,
						RequiresProjectLeaderApproval = taskDto.RequiresProjectLeaderApproval,
						RequiresQualityAssurerApproval = taskDto.RequiresQualityAssurerApproval,
						IsFromTemplate = taskDto.IsFromTemplate,
						IsLocked = taskDto.IsLocked,
						IsNotRelevant = taskDto.IsNotRelevant,
						Order = taskDto.Order,
						SectionId = section.Id,
						Section = section.Id == 0 ? section : null
					};

					task.ApplyApprovals(
						taskDto.ProjectLeaderApproved,
						taskDto.QualityAssurerApproved,
						approvedAt,
						approvedBy);

					_context.RevisionChecklistTasks.Add(task);
				}
			}
		}

		// Every positive task id in the DTO, whichever section it appears under.
		var taskIdsToKeep = checklistDto.Sections
			.SelectMany(section => section.Tasks)
			.Where(task => task.Id > 0)
			.Select(task => task.Id)
			.ToHashSet();

		// Existing tasks not listed in the DTO are removed unless locked, so a locked task
		// survives being omitted. They are also dropped from existingTasks so the section check
		// below ignores them.
		foreach (var task in existingTasks.Where(task => task.Id > 0 && !taskIdsToKeep.Contains(task.Id) && !task.IsLocked).ToList())
		{
			_context.RevisionChecklistTasks.Remove(task);
			existingTasks.Remove(task);
		}

		// A section is removed only if it already exists, no DTO resolved to it, it is not locked,
		// and no remaining task in it is omitted. Example: section 5 is left out, but its locked
		// task 9 is also left out; task 9 stays, so section 5 stays too.
		foreach (var section in existingSections.Where(section => section.Id > 0 && !resolvedSectionIds.Contains(section.Id) && !section.IsLocked
			&& !existingTasks.Any(task => task.SectionId == section.Id && !taskIdsToKeep.Contains(task.Id))).ToList())
		{
			_context.RevisionChecklistSections.Remove(section);
		}
	}

	/// <summary>
	/// An id above zero matches that exact section; otherwise the first unclaimed section with the
	/// same SectionNumber matches. Number-matched sections are not added to the claimed set, so two
	/// id-less DTOs with the same number resolve to the same section.
	/// </summary>
	private RevisionChecklistSection ResolveUpdatedSection(
		List<RevisionChecklistSection> existingSections,
		HashSet<int> claimedSectionIds,
		RevisionChecklistSectionCreateDto sectionDto,
		int checklistId)
	{
		RevisionChecklistSection? section = sectionDto.Id > 0
			? existingSections.FirstOrDefault(section => section.Id == sectionDto.Id)
			: existingSections.FirstOrDefault(section =>
				!claimedSectionIds.Contains(section.Id) && section.SectionNumber == sectionDto.SectionNumber);

		// No match, including a stale id, creates a section tied to the checklist by foreign key.
		// Adding it to existingSections lets a later id-less DTO with the same number resolve to
		// it.
		if (section == null)
		{
			section = new RevisionChecklistSection
			{
				SectionNumber = sectionDto.SectionNumber,
				Title = sectionDto.Title,
				Description = sectionDto.Description,
				ExternalTitle = sectionDto.ExternalTitle,
				ExternalDescription = sectionDto.ExternalDescription,
				IsInternal = sectionDto.IsInternal,
				IsFromTemplate = sectionDto.IsFromTemplate,
				IsLocked = sectionDto.IsLocked,
				IsNotRelevant = sectionDto.IsNotRelevant,
				RevisionChecklistId = checklistId
			};

			existingSections.Add(section);
			_context.RevisionChecklistSections.Add(section);

			return section;
		}

		// Locked or template sections keep their texts and visibility, but number and relevance
		// always update.
		if (!section.IsLocked && !section.IsFromTemplate)
		{
			section.Title = sectionDto.Title;
			section.Description = sectionDto.Description;
			section.ExternalTitle = sectionDto.ExternalTitle;
			section.ExternalDescription = sectionDto.ExternalDescription;
			section.IsInternal = sectionDto.IsInternal;
		}

		section.SectionNumber = sectionDto.SectionNumber;
		section.IsNotRelevant = sectionDto.IsNotRelevant;

		return section;
	}

	/// <summary>
	/// Loads the tracked checklist and reports whether it has messages, tasks with progress
	/// (completed or marked not relevant) and sections marked not relevant. It also lists the
	/// messages' storage keys. Returns null when the checklist is absent.
	/// </summary>
	public async Task<(
		RevisionChecklist Checklist,
		bool HasMessages,
		bool HasProgressTasks,
		bool HasNotRelevantSections,
		IReadOnlyList<string> SectionStorageKeys)?>
		GetRevisionChecklistDeletionContextAsync(int id, CancellationToken cancellationToken = default)
	{
		var checklist = await _context.RevisionChecklists.FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
		if (checklist == null)
		{
			return null;
		}

		var sectionIds = await _context.RevisionChecklistSections
			.Where(section => section.RevisionChecklistId == id)
			.Select(section => section.Id)
			.ToListAsync(cancellationToken);

		var hasMessages = sectionIds.Count > 0 &&
			await _context.RevisionChecklistTaskMessages
				.AnyAsync(message => sectionIds.Contains(message.RevisionChecklistSectionId), cancellationToken);

		var hasProgressTasks = sectionIds.Count > 0 &&
			await _context.RevisionChecklistTasks
				.AnyAsync(task => sectionIds.Contains(task.SectionId) && (task.CompletedAt.HasValue || task.IsNotRelevant), cancellationToken);

		var hasNotRelevantSections = sectionIds.Count > 0 &&
			await _context.RevisionChecklistSections
				.AnyAsync(section => sectionIds.Contains(section.Id) && section.IsNotRelevant, cancellationToken);

		// Only messages with a non-empty StorageKey contribute, so the list can be shorter than
		// the message count.
		var sectionStorageKeys = sectionIds.Count == 0
			? []
			: await _context.RevisionChecklistTaskMessages
				.Where(message => sectionIds.Contains(message.RevisionChecklistSectionId) && !string.IsNullOrEmpty(message.StorageKey))
				.Select(message => message.StorageKey!)
				.ToListAsync(cancellationToken);

		// Tracked for the staged delete: the messages (with their sections) and their notifications, which the database does
		// not cascade to, so that EF deletes the notifications before the messages.
		await _context.RevisionChecklistTaskMessages
			.Include(message => message.Section)
			.Where(message => sectionIds.Contains(message.RevisionChecklistSectionId))
			.LoadAsync(cancellationToken);
		// The filter goes through each notification's message, so only notifications on messages
		// in this checklist's sections are loaded.
		await _context.UserNotifications.OfType<RevisionChecklistMessageNotification>()
			.Where(notification => sectionIds.Contains(notification.RevisionChecklistTaskMessage!.RevisionChecklistSectionId))
			.LoadAsync(cancellationToken);

		return (checklist, hasMessages, hasProgressTasks, hasNotRelevantSections, sectionStorageKeys);
	}

	/// <summary>
	/// Works only from the change tracker's Local view, and relies on
	/// GetRevisionChecklistDeletionContextAsync having loaded the notifications and each message's
	/// Section; notifications not loaded are not matched here.
	/// </summary>
	public void StageDeleteRevisionChecklist(RevisionChecklist checklist)
	{
		_context.UserNotifications.RemoveRange(_context.UserNotifications.Local.OfType<RevisionChecklistMessageNotification>()
			.Where(notification => notification.RevisionChecklistTaskMessage?.Section?.RevisionChecklistId == checklist.Id)
			.ToList());
		_context.RevisionChecklists.Remove(checklist);
	}

	/// <summary>
	/// Loads this checklist's tasks as tracked entities, ordered by section number and then by task
	/// order, and passes them to ActivateFirstPendingAssigneeTask. Any changes it makes are saved
	/// with the context.
	/// </summary>
	public async Task StageActiveTaskRecalculationAsync(int checklistId, CancellationToken cancellationToken)
	{
		var tasks = await _context.RevisionChecklistTasks
			.Where(t => t.Section.RevisionChecklistId == checklistId)
			.OrderBy(t => t.Section.SectionNumber)
			.ThenBy(t => t.Order)
			.ToListAsync(cancellationToken);

		RevisionChecklistTask.ActivateFirstPendingAssigneeTask(tasks, HolderAssignee);
	}
}
