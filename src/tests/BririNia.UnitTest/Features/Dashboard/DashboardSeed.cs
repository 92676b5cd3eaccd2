/*
 * Builds the shared dashboard test data on a SQLite CertContext and gives tests the query service
 * they ask for. The constructor seeds the fixed rows and saves them. Tests then add approvals,
 * checklists, applications and follow-ups through the helper methods, call Save, and resolve a
 * query over the same context with Sut. The helpers only add rows, so nothing is written and no
 * generated id is known until Save runs. Approval and Application draw on one shared counter, so
 * their numbers do not repeat within a seed.
 */
using BririNia.Application.Authentication;
using BririNia.Application.Features.Dashboard;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;

namespace BririNia.UnitTest.Features.Dashboard;

// A SQLite CertContext with the rows every dashboard test needs: approval types, statuses, a holder, a follow-up frequency
// and type, and four employees (a project leader and a colleague under one head of research, and a quality assurer).
internal sealed class DashboardSeed : IDisposable
{
    /// <summary>
    /// A fixed clock, so every date counted in days (valid-to, due and submission dates) comes out
    /// the same on each run.
    /// </summary>
    public static readonly DateTime Now = new(2026, 5, 15, 9, 0, 0);
    /// <summary>
    /// Midnight of the fixed day. Valid-to and due dates count whole days from it.
    /// </summary>
    public static readonly DateTime Today = Now.Date;

    public CertContext Db { get; } = TestCertContextFactory.CreateSqlite();
    public Employee Leader { get; }
    public Employee Colleague { get; }
    public Employee Assurer { get; }
    public Employee ResearchHead { get; }
    public Project LeadersProject { get; }
    /// <summary>
    /// A single frequency row, used as both the inspection and the control frequency of every
    /// approval.
    /// </summary>
    private readonly FollowUpFrequency _frequency = new() { Name = "Årlig", Frequency = 1, Interval = 12 };
    /// <summary>
    /// Counter shared by Approval and Application, raised before each use.
    /// </summary>
    private int _number;

    public DashboardSeed()
    {
        // Created first so that the leader and the colleague can point at it as their head of
        // research.
        ResearchHead = NewEmployee("Hans", "Forsker");
        Leader = NewEmployee("Lise", "Leder", ResearchHead);
        Colleague = NewEmployee("Ola", "Annen", ResearchHead);
        Assurer = NewEmployee("Kari", "Kvalitet");
        LeadersProject = new Project { Number = "P-1", ProjectManager = Leader };
        Db.AddRange(
            new ApprovalType { Id = ApprovalTypeId.TechnicalApproval, Code = "TG", Name = "Teknisk godkjenning" },
            new ApprovalType { Id = ApprovalTypeId.ProductCertificate, Code = "PS", Name = "Produktsertifikat" },
            new ApprovalType { Id = ApprovalTypeId.NewProject, Code = "NP", Name = "Nytt prosjekt" },
            new ApprovalType { Id = ApprovalTypeId.PersonCertification, Code = "PC", Name = "Personsertifisering" },
            new ApprovalStatus { Id = 1, Name = "Gyldig" },
            new ApprovalStatus { Id = 2, Name = "Ugyldig" },
            new Company { Id = 1, Name = "Holder AS" },
            new FollowUpType { Id = 1, Name = "Inspeksjon" },
            _frequency, LeadersProject);
        // Saved here so the employees already have ids when tests pass them to ReadingAll.
        Save();
    }

    public Employee NewEmployee(string firstName, string lastName, Employee? headOfResearch = null, bool former = false)
    {
        // UserName is the lower-cased first name. The employee is only added and gets its id at
        // the next Save.
        var employee = new Employee
        {
            FirstName = firstName, LastName = lastName, UserName = firstName.ToLowerInvariant(),
            HeadOfResearch = headOfResearch, FormerEmployee = former
        };
        Db.Add(employee);
        return employee;
    }

    // A valid technical approval valid for the given days from today, held by Holder AS, with the changes given.
    public ProductApproval Approval(int validForDays, Action<ProductApproval>? configure = null)
    {
        // The number is the counter plus 1000, and the name uses the counter itself. The first
        // approval is therefore "1001" and "Produkt 1", and if an Application takes the next
        // value, the following approval is "1003". Status 1 is "Gyldig" and holder 1 is Holder AS,
        // both seeded in the constructor.
        var approval = new ProductApproval
        {
            Number = (++_number + 1000).ToString(),
            Name = $"Produkt {_number}",
            ApprovalTypeId = ApprovalTypeId.TechnicalApproval,
            ApprovalStatusId = 1,
            HolderId = 1,
            ValidToDate = Today.AddDays(validForDays),
            InspectionFrequency = _frequency,
            ControlFrequency = _frequency
        };
        // Runs after the defaults are set, so a test can override any of them, including the
        // approval type.
        configure?.Invoke(approval);
        Db.Add(approval);
        return approval;
    }

    // An active checklist (or a completed one) with one section holding tasks due in the given days, the completed ones done.
    public RevisionChecklist Checklist(ProductApproval approval, bool completed, params (int DueInDays, bool Done)[] tasks)
    {
        // IsActive is the inverse of completed, and a completed checklist gets CompletedAt set to
        // Now.
        var checklist = new RevisionChecklist { Approval = approval, Title = "Revisjon", IsActive = !completed, CreatedDate = Now, CompletedAt = completed ? Now : null };
        var section = new RevisionChecklistSection { RevisionChecklist = checklist, SectionNumber = 1, Title = "Dokumentasjon" };
        Db.AddRange(checklist, section);
        // Due dates count from Today, done tasks get CompletedAt set to Now, and Order follows the
        // argument order. A task given as (-3, false) is therefore three days overdue and not
        // done.
        Db.AddRange(tasks.Select((task, index) => new RevisionChecklistTask
        {
            Section = section,
            Description = $"Oppgave {index + 1}",
            Owner = "Lise", OwnerEmail = "lise@example.no", AssignedTo = "Lise",
            DueDate = Today.AddDays(task.DueInDays),
            CompletedAt = task.Done ? Now : null,
            Order = index
        }));
        return checklist;
    }

    public ApplicationSubmission Application(string applicant, ApprovalTypeId typeId, int daysAgo, Action<ApplicationSubmission>? configure = null)
    {
        // Each submission starts as Pending, with a new Guid, a number of "S-" plus the counter,
        // and a submission time daysAgo days before Now.
        var submission = new ApplicationSubmission
        {
            Id = Guid.NewGuid(),
            SubmissionNumber = $"S-{++_number}",
            ApprovalTypeId = typeId,
            Status = ApplicationStatus.Pending,
            SubmittedAt = Now.AddDays(-daysAgo),
            PayloadJson = "{}",
            ApplicantName = applicant
        };
        configure?.Invoke(submission);
        Db.Add(submission);
        return submission;
    }

    /// <summary>
    /// Adds to the submission's own collection, so the assignment is written together with the
    /// submission at the next Save.
    /// </summary>
    public void AssignProjectLeader(ApplicationSubmission submission, Employee projectLeader) =>
        submission.ProjectLeaderAssignments.Add(new ApplicationSubmissionProjectLeaderAssignment { ProjectLeader = projectLeader });

    public FollowUp FollowUp(ProductApproval approval, DateTime? plannedDate, bool done = false)
    {
        // Each follow-up gets a new product "Vindu" under the given approval. TypeId 1 is the
        // seeded "Inspeksjon" type.
        var followUp = new FollowUp { Product = new Product { Name = "Vindu", ProductApproval = approval }, TypeId = 1, PlannedDate = plannedDate, Done = done };
        Db.Add(followUp);
        return followUp;
    }

    // The seeded entities stay tracked, so that later rows can point at them; the queries read without tracking.
    public void Save() => Db.SaveChanges();

    /// <summary>
    /// Gives a context for the employee with CanReadAllPortfolios set. The employee must already be
    /// saved so that its Id is filled in.
    /// </summary>
    public static CurrentEmployeeContext ReadingAll(Employee employee) => new() { EmployeeId = employee.Id, CanReadAllPortfolios = true };

    public T Sut<T>(Action<DashboardHomeOptions>? options = null) where T : notnull
    {
        var services = new ServiceCollection();
        // Options are registered only when given. Otherwise the query gets whatever options the
        // provider sets up by default.
        if (options is not null)
        {
            services.Configure(options);
        }

        // Resolved from a new scope on a provider built over Db, so the query reads the rows tests
        // added through the same context.
        return TestServiceProviderFactory.Build(Db, services).CreateScope().ServiceProvider.GetRequiredService<T>();
    }

    /// <summary>
    /// Disposes the context. Test classes call this from their own Dispose.
    /// </summary>
    public void Dispose() => Db.Dispose();
}
