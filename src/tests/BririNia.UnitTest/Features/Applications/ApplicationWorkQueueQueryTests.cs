/*
 * Checks the application workflow queue query against seven seeded submissions, each built to land
 * in one view, deadline bucket or filter result. SeedAsync writes them to a fresh SQLite context
 * and clears the change tracker, so the query reads rows back from the database. GetQueueAsync
 * resolves IApplicationWorkflowQuery from a test service provider over that context and runs it as
 * one of the named actors. Numbers reduces a result to comma-joined submission numbers, so each
 * test checks membership and order in one string. The tests cover each role's default queue, the
 * view counts, deadline and date filters, search, stage and task-state filters, and page clamping.
 */
using BririNia.Application.Features.Applications;
using BririNia.Application.Features.Applications.Workflow;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.Applications.ApplicationSeed;

namespace BririNia.UnitTest.Features.Applications;

public class ApplicationWorkQueueQueryTests
{
    /// <summary>
    /// Employee ids used both as actor ids and as task assignees. ResearchLeader is head of
    /// research for B and G. ProjectLeader is added by SeedAsync itself. The theory on actions
    /// checks that no initialized item's next task is assigned to the Sic id.
    /// </summary>
    private const int Sic = 1, ResearchLeader = 2, OtherResearchLeader = 5, ProjectLeader = 6;
    /// <summary>
    /// One id is shared by G's project-assessment task and its project-leader assignment, so both
    /// refer to the same assessment.
    /// </summary>
    private static readonly Guid AssessmentId = Guid.NewGuid();

    /// <summary>
    /// Maps an InlineData name to an actor. The positional flags after the access scope are
    /// WorkflowEnabled, IsSic, IsResearchLeader and IsProjectLeader. "sic-without-workflow" differs
    /// from "sic" only in WorkflowEnabled, and its queue is expected to lose C, the submission
    /// without a workflow. "other-research-leader" heads no seeded submission, so its queue is
    /// expected to be empty. An unknown name throws, so a mistyped case fails instead of running as
    /// some other actor.
    /// </summary>
    private static ApplicationWorkflowQueueActor Actor(string name) => name switch
    {
        "sic" => new(Sic, new ApplicationReadAccessScope(Sic, true, false, true), WorkflowEnabled: true, IsSic: true, IsResearchLeader: false, IsProjectLeader: false),
        "sic-without-workflow" => new(Sic, new ApplicationReadAccessScope(Sic, true, false, true), false, true, false, false),
        "research-leader" => new(ResearchLeader, new ApplicationReadAccessScope(ResearchLeader, false, true, false), true, false, true, false),
        "other-research-leader" => new(OtherResearchLeader, new ApplicationReadAccessScope(OtherResearchLeader, true, false, false), true, false, true, false),
        "project-leader" => new(ProjectLeader, new ApplicationReadAccessScope(ProjectLeader, true, false, false), true, false, false, true),
        _ => throw new ArgumentOutOfRangeException(nameof(name))
    };

    /// <summary>
    /// The reviewed company name is what search and CompanyName see for A, B and G.
    /// </summary>
    private static ApplicationInternalWorkflow Workflow(ApplicationInternalWorkflowStage stage, string companyName, params ApplicationWorkflowTask[] tasks) =>
        new() { Stage = stage, ReviewedCompanyName = companyName, Tasks = tasks };

    /// <summary>
    /// Every task starts Ready. A null assignee leaves the task open to any SIC, as with A's tasks.
    /// A null due date puts the task in the NoDueDate bucket.
    /// </summary>
    private static ApplicationWorkflowTask Task(ApplicationWorkflowTaskType type, int? assignedEmployeeId, DateTime? dueAt, Guid? assessmentId = null) =>
        new() { Type = type, State = ApplicationWorkflowTaskState.Ready, AssignedEmployeeId = assignedEmployeeId, DueAt = dueAt, AssessmentId = assessmentId };

    // A: assignment review, open to any SIC, overdue (and a final decision shown first, not yet actionable). B: research structuring for its research leader, due today.
    // C: no workflow yet (SIC starts it). D: accepted. E: archived. F: a contention case (never queued).
    // G: a required project assessment of the project leader, without due date.
    private static async Task<CertContext> SeedAsync()
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        await SeedEmployeesAsync(dbContext);
        // Gives G's task an assignee with a name, which the waiting-view test expects as "Pia
        // Lund".
        dbContext.Employees.Add(Employee(ProjectLeader, "Pia", "Lund", "pia@sic.example"));
        // Only C links to this company, through CompanyId; that is how C, which has no workflow,
        // still shows "Takverk AS".
        dbContext.Companies.Add(new Company { Id = 1, Name = "Takverk AS" });
        // DateTime.Today is midnight, so all due dates are relative to it. A's task at -1 day is
        // overdue, and B's at +12 hours stays due today whatever hour the tests run.
        var today = DateTime.Today;
        var a = Submission("A", headOfResearchId: null);
        // The final decision is due a day earlier than the assignment review, yet the tests expect
        // NextTask to be the assignment review.
        a.InternalWorkflow = Workflow(ApplicationInternalWorkflowStage.AssignmentReview, "Takverk AS",
            Task(ApplicationWorkflowTaskType.AssignmentReview, null, today.AddDays(-1)), Task(ApplicationWorkflowTaskType.FinalDecisionPreparation, null, today.AddDays(-2)));
        var b = Submission("B", headOfResearchId: ResearchLeader);
        b.InternalWorkflow = Workflow(ApplicationInternalWorkflowStage.ResearchStructuring, "Veggverk AS", Task(ApplicationWorkflowTaskType.ResearchStructuring, ResearchLeader, today.AddHours(12)));
        var c = Submission("C", headOfResearchId: null);
        c.CompanyId = 1;
        var d = Submission("D", headOfResearchId: null);
        d.Status = ApplicationStatus.Accepted;
        var e = Submission("E", headOfResearchId: null);
        e.ArchivedAt = today.AddDays(-3);
        // F's approval type is ContentionResolution, and it is expected in no view and no count.
        var f = Submission("F", ApprovalTypeId.ContentionResolution, null);
        var g = Submission("G", headOfResearchId: ResearchLeader);
        g.InternalWorkflow = Workflow(ApplicationInternalWorkflowStage.ResearchStructuring, "Golvverk AS", Task(ApplicationWorkflowTaskType.ProjectAssessment, ProjectLeader, null, AssessmentId));
        // A required assignment still Waiting, which the waiting-view test expects to count as
        // RequiredAssessments 1, BlockedAssessments 0.
        g.ProjectLeaderAssignments = [new ApplicationSubmissionProjectLeaderAssignment { ProjectLeaderId = ProjectLeader, IsRequired = true, AssessmentId = AssessmentId, AssessmentState = ApplicationAssessmentState.Waiting }];
        var submissions = new[] { a, b, c, d, e, f, g };
        // SubmittedAt rises one day per index, from A on 2026-06-01 to G on 2026-06-07. That gives
        // the expected newest-first orders: C before A, G before B, and E before D.
        for (var index = 0; index < submissions.Length; index++)
        {
            submissions[index].SubmittedAt = new DateTime(2026, 6, 1).AddDays(index);
        }

        dbContext.ApplicationSubmissions.AddRange(submissions);
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        // Later reads come from the database, not from the tracked instances created here.
        dbContext.ChangeTracker.Clear();
        return dbContext;
    }

    /// <summary>
    /// Builds a new provider over the shared context on every call.
    /// </summary>
    private static async Task<ApplicationWorkflowQueueResult> GetQueueAsync(CertContext dbContext, ApplicationWorkflowQueueQuery query, string actor) =>
        await TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationWorkflowQuery>()
            .GetQueueAsync(query, Actor(actor), TestContext.Current.CancellationToken);

    private static string Numbers(ApplicationWorkflowQueueResult result) => string.Join(",", result.Items.Select(item => item.SubmissionNumber));

    [Fact]
    public async Task GetQueueAsync_ForASic_ListsTheirActionsNewestFirstWithTheViewCounts()
    {
        await using var dbContext = await SeedAsync();

        var result = await GetQueueAsync(dbContext, new ApplicationWorkflowQueueQuery(), "sic");

        // Each view holds two submissions: MyActions holds C and A, Waiting holds G and B, Handled
        // holds E and D. F is in none.
        result.Counts.ShouldBe(new ApplicationWorkflowQueueCounts(MyActions: 2, Waiting: 2, Handled: 2));
        (result.TotalCount, result.Page, result.PageSize).ShouldBe((2, 1, 25));
        Numbers(result).ShouldBe("C,A");
        var started = result.Items[1];
        (started.CompanyName, started.Stage, started.WorkflowInitialized).ShouldBe(("Takverk AS", ApplicationInternalWorkflowStage.AssignmentReview, true));
        started.NextTask.ShouldNotBeNull();
        (started.NextTask.Type, started.NextTask.DueAt).ShouldBe((ApplicationWorkflowTaskType.AssignmentReview, (DateTime?)DateTime.Today.AddDays(-1)));
        // Tasks lists the final decision first, even though NextTask is the assignment review.
        started.Tasks.Select(task => task.Type).ShouldBe([ApplicationWorkflowTaskType.FinalDecisionPreparation, ApplicationWorkflowTaskType.AssignmentReview]);
        var notStarted = result.Items[0];
        (notStarted.CompanyName, notStarted.Stage, notStarted.WorkflowInitialized, notStarted.NextTask, notStarted.Tasks.Count).ShouldBe(("Takverk AS", ApplicationInternalWorkflowStage.None, false, null, 0));
    }

    [Theory]
    [InlineData("sic", "C,A")]
    [InlineData("sic-without-workflow", "A")]
    [InlineData("research-leader", "B")]
    [InlineData("other-research-leader", "")]
    [InlineData("project-leader", "G")]
    public async Task GetQueueAsync_MyActions_HoldTheTasksThatTheActorsRoleTakes(string actor, string expected)
    {
        await using var dbContext = await SeedAsync();

        var result = await GetQueueAsync(dbContext, new ApplicationWorkflowQueueQuery(), actor);

        Numbers(result).ShouldBe(expected);
        // For every actor, each initialized item is expected to carry a next task, and none of
        // these tasks is assigned to employee id Sic.
        result.Items.Where(item => item.WorkflowInitialized).ShouldAllBe(item => item.NextTask != null && item.NextTask.AssignedEmployeeId != Sic);
    }

    [Fact]
    public async Task GetQueueAsync_CountsTheRequiredAssessmentsAndShowsTheDisplayedTaskWhenNoneIsActionable()
    {
        await using var dbContext = await SeedAsync();

        var result = await GetQueueAsync(dbContext, new ApplicationWorkflowQueueQuery { View = "Waiting" }, "sic");

        // G comes before B because it was submitted later.
        Numbers(result).ShouldBe("G,B");
        var assessment = result.Items[0];
        (assessment.RequiredAssessments, assessment.BlockedAssessments, assessment.HeadOfResearchId).ShouldBe((1, 0, (int?)ResearchLeader));
        // No task here is the SIC's to act on, so NextTask is expected to fall back to the
        // displayed task, the project leader's assessment.
        assessment.NextTask!.Type.ShouldBe(ApplicationWorkflowTaskType.ProjectAssessment);
        assessment.NextTask.AssignedEmployeeName.ShouldBe("Pia Lund");
    }

    /// <summary>
    /// Worked cases: Overdue in MyActions keeps A, whose task was due yesterday. DueToday is empty
    /// in MyActions because B is only in Waiting. NoDueDate keeps C, which has no tasks, and G,
    /// whose task has no date. DueBefore today keeps B, due today at noon, while DueBefore
    /// yesterday drops it.
    /// </summary>
    [Theory]
    [InlineData("MyActions", "Overdue", null, "A")]
    [InlineData("MyActions", "DueToday", null, "")]
    [InlineData("Waiting", "DueToday", null, "B")]
    [InlineData("MyActions", "NoDueDate", null, "C")]
    [InlineData("Waiting", "NoDueDate", null, "G")]
    [InlineData("MyActions", null, 0, "A")]
    [InlineData("Waiting", null, 0, "B")]
    [InlineData("Waiting", null, -1, "")]
    public async Task GetQueueAsync_FiltersOnTheDeadlineOfTheFirstActionableElseDisplayedTask(string view, string? deadline, int? dueBeforeDays, string expected)
    {
        await using var dbContext = await SeedAsync();
        // Deadline is parsed from its enum name. DueBefore is a date a given number of days from
        // today.
        var query = new ApplicationWorkflowQueueQuery
        {
            View = view,
            Deadline = deadline is null ? null : Enum.Parse<ApplicationWorkflowDeadlineFilter>(deadline),
            DueBefore = dueBeforeDays is null ? null : DateOnly.FromDateTime(DateTime.Today.AddDays(dueBeforeDays.Value))
        };

        Numbers(await GetQueueAsync(dbContext, query, "sic")).ShouldBe(expected);
    }

    /// <summary>
    /// "Takverk" matches C through its company and A through its reviewed name. "B" matches only
    /// the submission number B. Stage None and task state Active both keep only C, which has no
    /// workflow. IncludeHandled adds E and D to Waiting. An empty search in Handled filters nothing
    /// out.
    /// </summary>
    [Theory]
    [InlineData("MyActions", "search", "Takverk", "C,A")]
    [InlineData("Waiting", "search", "Golv", "G")]
    [InlineData("Waiting", "search", "B", "B")]
    [InlineData("MyActions", "stage", "None", "C")]
    [InlineData("Waiting", "stage", "ResearchStructuring", "G,B")]
    [InlineData("MyActions", "taskState", "Active", "C")]
    [InlineData("MyActions", "taskState", "Ready", "A")]
    [InlineData("Waiting", "includeHandled", "true", "G,E,D,B")]
    [InlineData("Handled", "search", "", "E,D")]
    public async Task GetQueueAsync_AppliesTheSearchStageTaskStateAndHandledFilters(string view, string filter, string value, string expected)
    {
        await using var dbContext = await SeedAsync();
        // Any filter name other than search, stage and taskState builds an IncludeHandled query.
        var query = filter switch
        {
            "search" => new ApplicationWorkflowQueueQuery { View = view, Search = value },
            "stage" => new ApplicationWorkflowQueueQuery { View = view, Stage = Enum.Parse<ApplicationInternalWorkflowStage>(value) },
            "taskState" => new ApplicationWorkflowQueueQuery { View = view, TaskState = Enum.Parse<ApplicationWorkflowTaskState>(value) },
            _ => new ApplicationWorkflowQueueQuery { View = view, IncludeHandled = bool.Parse(value) }
        };

        Numbers(await GetQueueAsync(dbContext, query, "sic")).ShouldBe(expected);
    }

    [Fact]
    public async Task GetQueueAsync_PagesWithinOneToAHundredRows()
    {
        await using var dbContext = await SeedAsync();

        // Handled holds E and D. Page 2 with size 1 is therefore D alone, while TotalCount stays
        // 2.
        var second = await GetQueueAsync(dbContext, new ApplicationWorkflowQueueQuery { View = "Handled", Page = 2, PageSize = 1 }, "sic");
        // Page 0 is expected to become 1, and PageSize 500 to become 100.
        var clamped = await GetQueueAsync(dbContext, new ApplicationWorkflowQueueQuery { View = "Handled", Page = 0, PageSize = 500 }, "sic");

        (Numbers(second), second.TotalCount).ShouldBe(("D", 2));
        (clamped.Page, clamped.PageSize, Numbers(clamped)).ShouldBe((1, 100, "E,D"));
    }
}
