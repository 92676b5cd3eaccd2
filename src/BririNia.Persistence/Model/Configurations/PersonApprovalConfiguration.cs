/*
 * Maps a person approval's employer link and the join table that ties person approvals to scopes.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class PersonApprovalConfiguration : IEntityTypeConfiguration<PersonApproval>
    {
        public void Configure(EntityTypeBuilder<PersonApproval> builder)
        {
            builder.HasOne(x => x.Employer)
                .WithMany()
                .HasForeignKey(x => x.EmployerId);
        }
    }

    public class PersonApprovalScopeConfiguration : IEntityTypeConfiguration<PersonApprovalScope>
    {
        public void Configure(EntityTypeBuilder<PersonApprovalScope> builder)
        {
            // The key is made of both ids, so a person approval holds each scope only once and a
            // duplicate pair fails on insert.
            builder.HasKey(k => new { k.PersonApprovalId, k.ScopeId });

            // WithMany() without a navigation means neither side declares a collection of these
            // join rows.
            builder.HasOne(x => x.PersonApproval)
                .WithMany()
                .HasForeignKey(x => x.PersonApprovalId);

            builder.HasOne(x => x.Scope)
                .WithMany()
                .HasForeignKey(x => x.ScopeId);
        }
    }
}
