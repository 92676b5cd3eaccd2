/*
 * A person's picture as a format string and picture text, both empty by default.
 */
namespace BririNia.Application.Features.Persons;

public class PersonPictureVm
{
    public string PictureFormat { get; set; } = string.Empty;
    public string Picture64 { get; set; } = string.Empty;
}
