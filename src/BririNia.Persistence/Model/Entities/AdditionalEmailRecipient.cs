/*
 * An email address row with an active flag that starts as true.
 */
using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

public class AdditionalEmailRecipient
{
    public int Id { get; set; }

    public string Email { get; set; }

    public bool IsActive { get; set; } = true;
}
