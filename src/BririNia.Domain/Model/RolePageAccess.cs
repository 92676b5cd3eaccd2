/*
 * Gives one role access to one page, identified by a role id and a page string.
 */
namespace BririNia.Domain.Model;

public class RolePageAccess
{
    public int RoleId { get; set; }
    public string PageId { get; set; }
}
