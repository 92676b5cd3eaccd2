namespace BririNia.Application.Features.Persons;

// The saved person and, when the save gave the person logon access, the address to send the invitation to.
public sealed record PersonMutation<T>(T Value, string? InvitationEmail);
