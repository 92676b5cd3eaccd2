// The host's part, and no more: configuration, logging, the memory cache, CertContext on SQLite in memory, the audit set-up
// and the persistence registrations. It saves a company and two persons linked to it, then reads one person back.
using BririNia.Application.Features.Persons;
using BririNia.Domain.Model;
using BririNia.Persistence;
using BririNia.Persistence.Auditing;
using BririNia.Persistence.Model;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// The single setting lists ApprovalStatusId as a field to track for ProductApproval under
// AuditEventOptions, and this configuration is handed to AddAuditNetConfiguration below.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string?> { ["AuditEventOptions:ProductApproval:FieldsToTrack:0"] = "ApprovalStatusId" })
    .Build();

// An in-memory SQLite database exists only while a connection to it is open.
using var connection = new SqliteConnection("DataSource=:memory:");
// The connection is opened here and shared with CertContext, so the schema and rows live for the
// whole run and are dropped when the connection is disposed.
connection.Open();

var services = new ServiceCollection();
// Only warnings and above reach the console, so the printed lines below are not mixed with
// information logs.
services.AddLogging(logging => logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning));
services.AddMemoryCache();
services.AddDbContext<CertContext>(options => options.UseSqlite(connection));
services.AddAuditNetConfiguration(configuration);
services.AddPersistenceDataAccess();

await using var provider = services.BuildServiceProvider();
// AddDbContext registers CertContext as scoped, so it is resolved from a scope, and the person
// query is taken from the same scope.
await using var scope = provider.CreateAsyncScope();
var dbContext = scope.ServiceProvider.GetRequiredService<CertContext>();
// Builds the schema from the model in the empty in-memory database, with no migrations.
await dbContext.Database.EnsureCreatedAsync();

var company = new Company { Name = "Fjordbygg AS" };
var first = new Person { FirstName = "Ingrid", LastName = "Berg", Email = "ingrid@fjordbygg.example" };
var second = new Person { FirstName = "Ola", LastName = "Dahl" };
dbContext.AddRange(company, first, second);
// This first save lets the Id values be assigned before the CompanyPerson rows copy company.Id,
// first.Id and second.Id.
await dbContext.SaveChangesAsync();

dbContext.CompanyPeople.AddRange(
    new CompanyPerson { CompanyId = company.Id, PersonId = first.Id, Role = "Daglig leder" },
    new CompanyPerson { CompanyId = company.Id, PersonId = second.Id, Role = "Kontakt" });
await dbContext.SaveChangesAsync();

// GetPerson returns a nullable result, and the ! below relies on the person saved above being
// found.
var details = await scope.ServiceProvider.GetRequiredService<IPersonDetailsQuery>().GetPerson(first.Id, CancellationToken.None);
Console.WriteLine($"Person {details!.Id}: {details.FirstName} {details.LastName}, {details.Email}");
foreach (var organisation in details.Organisations)
{
    Console.WriteLine($"  works at {organisation.Name} (link {organisation.Id})");
}

Console.WriteLine("Audit events:");
// AsNoTracking reads the audit rows without adding them to the change tracker.
foreach (var auditEvent in await dbContext.AuditEvents.AsNoTracking().OrderBy(auditEvent => auditEvent.Id).ToListAsync())
{
    // An event with no NewValues prints its OldValues instead.
    Console.WriteLine($"  {auditEvent.Action} {auditEvent.TableName} [{auditEvent.PrimaryKey}] by {auditEvent.ChangedBy}: {auditEvent.NewValues ?? auditEvent.OldValues}");
}
