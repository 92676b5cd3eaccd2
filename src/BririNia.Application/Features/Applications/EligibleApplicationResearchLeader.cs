/*
 * A research leader an application can go to: id, name and e-mail.
 */
namespace BririNia.Application.Features.Applications;

public sealed record EligibleApplicationResearchLeader(int Id, string Name, string Email);
