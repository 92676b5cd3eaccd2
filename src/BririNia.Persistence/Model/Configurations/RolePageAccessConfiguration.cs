/*
 * Keys role page access by role id and page id together, so a role holds each page at most once.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RolePageAccessConfiguration : IEntityTypeConfiguration<RolePageAccess>
{
    public void Configure(EntityTypeBuilder<RolePageAccess> builder)
    {
        builder.HasKey(x => new { x.RoleId, x.PageId });
    }
}
