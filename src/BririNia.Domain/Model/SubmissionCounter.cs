/*
 * An entity that holds only an integer Id and no other data.
 */
namespace BririNia.Domain.Model;

public class SubmissionCounter
{
    public int Id { get; set; }
}
