/*
 * Makes Project.Number unique at the database, so saving a second project with a number already in
 * use fails there.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ProjectConfiguration : IEntityTypeConfiguration<Project>
{
    public void Configure(EntityTypeBuilder<Project> builder)
    {
        // IX_Projects_Number, which ProjectRepository turns into ProjectNumberConflictException.
        builder.HasIndex(x => x.Number).IsUnique();
    }
}
