/*
 * Stores one Nrf number as text under its own integer id.
 */
namespace BririNia.Domain.Model;

public class Nrf
{
    public int Id { get; set; }
    public string Number { get; set; }
}
