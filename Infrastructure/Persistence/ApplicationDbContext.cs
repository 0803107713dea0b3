/*
 * Identity context with Guid keys and its own user-role join entity. It also declares two
 * PostgreSQL sequences and hides soft-deleted squads, members and renewals through query filters.
 * The database numbers receipts by default, while member numbers must be drawn from
 * MemberNoSequence explicitly, for example with Repository.GetNextSequenceValueAsync.
 */
using MembershipPortal.Domain.Entities;
using MembershipPortal.Domain.Entities.Auth;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace MembershipPortal.Infrastructure.Persistence;

public class ApplicationDbContext : IdentityDbContext<ApplicationUser, ApplicationRole, Guid, IdentityUserClaim<Guid>,
    ApplicationUserRole, IdentityUserLogin<Guid>, IdentityRoleClaim<Guid>, IdentityUserToken<Guid>>
{
    /// <summary>
    /// These names are used both in HasSequence and in raw SQL, so each name is the name of the
    /// database object itself.
    /// </summary>
    public const string MemberNoSequence = "member_no_seq";
    public const string ReceiptNoSequence = "receipt_no_seq";

    // Request dates arrive with an unspecified kind and stamps are UTC; the legacy mapping saves both.
    static ApplicationDbContext() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options) { }

    public DbSet<Member> Members => Set<Member>();
    public DbSet<MembershipRenewal> MembershipRenewals => Set<MembershipRenewal>();
    public DbSet<MembershipType> MembershipTypes => Set<MembershipType>();
    public DbSet<Organization> Organizations => Set<Organization>();
    public DbSet<PaymentTransaction> PaymentTransactions => Set<PaymentTransaction>();
    public DbSet<PaymentReceipt> PaymentReceipts => Set<PaymentReceipt>();
    public DbSet<Squad> Squads => Set<Squad>();
    public DbSet<SquadLocation> SquadLocations => Set<SquadLocation>();
    public DbSet<SquadUser> SquadUsers => Set<SquadUser>();
    public DbSet<ApplicationPermission> Permissions => Set<ApplicationPermission>();
    public DbSet<ApplicationRolePermission> RolePermissions => Set<ApplicationRolePermission>();

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Identity's own table mapping is applied first, so the configuration below refines it.
        base.OnModelCreating(builder);

        builder.HasSequence<int>(MemberNoSequence);
        builder.HasSequence<int>(ReceiptNoSequence);

        // The join entity has User and Role navigations. Mapping them onto the existing UserId and
        // RoleId keys keeps EF from adding shadow foreign keys.
        builder.Entity<ApplicationUserRole>(b =>
        {
            b.HasOne(ur => ur.User).WithMany().HasForeignKey(ur => ur.UserId);
            b.HasOne(ur => ur.Role).WithMany().HasForeignKey(ur => ur.RoleId);
        });

        // The role side has no navigation, so WithMany() takes no argument and RoleId is still the
        // foreign key.
        builder.Entity<ApplicationRolePermission>().HasOne<ApplicationRole>().WithMany().HasForeignKey(rp => rp.RoleId);

        // Inserting a duplicate organization code or membership type name fails at SaveChanges
        // with a database error.
        builder.Entity<Organization>().HasIndex(o => o.Code).IsUnique();
        builder.Entity<MembershipType>().HasIndex(t => t.Name).IsUnique();

        builder.Entity<Squad>(b =>
        {
            // Soft-deleted squads drop out of every query that does not call IgnoreQueryFilters.
            // Repository.SoftDelete is what sets DeletedAt.
            b.HasQueryFilter(s => s.DeletedAt == null);
            b.HasMany(s => s.SquadLocations).WithOne(l => l.Squad).HasForeignKey(l => l.SquadId);
            b.HasMany(s => s.SquadUsers).WithOne().HasForeignKey(u => u.SquadId);
        });

        builder.Entity<Member>(b =>
        {
            b.HasQueryFilter(m => m.DeletedAt == null);
            // RenewalStatus has no column, so it cannot appear in a query.
            // MemberRepository.HasRenewalStatus rebuilds the same rule on mapped columns.
            b.Ignore(m => m.RenewalStatus);
            // Restrict means a squad location cannot be deleted while members reference it.
            b.HasOne(m => m.SquadLocation).WithMany().HasForeignKey(m => m.SquadLocationId).OnDelete(DeleteBehavior.Restrict);
            b.HasOne(m => m.CreatedBy).WithMany().HasForeignKey(m => m.CreatedById);
            b.HasOne(m => m.UpdatedBy).WithMany().HasForeignKey(m => m.UpdatedById);
            b.HasMany(m => m.PaymentTransactions).WithOne().HasForeignKey(p => p.MemberId);
            b.HasMany(m => m.Renewals).WithOne(r => r.Member).HasForeignKey(r => r.MemberId);
        });

        builder.Entity<MembershipRenewal>(b =>
        {
            b.HasQueryFilter(r => r.DeletedAt == null);
            // One-to-one, with the foreign key on the payment side: PaymentTransaction.RenewalId
            // points to the renewal.
            b.HasOne(r => r.PaymentTransaction).WithOne().HasForeignKey<PaymentTransaction>(p => p.RenewalId);
        });

        builder.Entity<PaymentTransaction>(b =>
        {
            b.HasOne(p => p.ProcessedBy).WithMany().HasForeignKey(p => p.ProcessedById);
            b.HasOne(p => p.ApprovedBy).WithMany().HasForeignKey(p => p.ApprovedById);
            // In the same way, the receipt holds the foreign key PaymentTransactionId.
            b.HasOne(p => p.PaymentReceipt).WithOne().HasForeignKey<PaymentReceipt>(r => r.PaymentTransactionId);
        });

        // EF leaves a ReceiptNo of 0 out of the insert, so the database fills it from
        // receipt_no_seq. A nonzero value is written as given.
        builder.Entity<PaymentReceipt>().Property(r => r.ReceiptNo).HasDefaultValueSql($"nextval('{ReceiptNoSequence}')");
    }
}
