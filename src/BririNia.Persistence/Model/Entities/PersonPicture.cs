/*
 * Image bytes and their format string for one person, linked by PersonId.
 */
using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

public class PersonPicture
{
    public int Id { get; set; }

    public Person Person { get; set; }
    public int PersonId { get; set; }

    public byte[] Picture { get; set; }
    public string PictureFormat { get; set; }
}
