/*
 * An extra e-mail recipient with an id and an active flag.
 */
namespace BririNia.Application.Features.Admin;

public class AdditionalEmailRecipientDto
{
    public int Id { get; set; }
    public string Email { get; set; } = string.Empty;
    public bool IsActive { get; set; }
}
