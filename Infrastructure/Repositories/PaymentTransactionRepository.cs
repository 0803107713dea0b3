/*
 * Registered in DependencyInjection as IRepository<PaymentTransaction, Guid>, so it replaces the
 * generic repository for payments.
 */
using MembershipPortal.Domain.Entities;
using MembershipPortal.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace MembershipPortal.Infrastructure.Repositories;

/// <summary>
/// Loads the users and the receipt that the payment mappers read.
/// </summary>
public class PaymentTransactionRepository(ApplicationDbContext context) : Repository<PaymentTransaction, Guid>(context)
{
    /// <summary>
    /// Unlike the base FindAsync, this always queries the database and loads the navigations. It
    /// yields null when no payment matches.
    /// </summary>
    public override async Task<PaymentTransaction> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) =>
        (await DbSet
            .Include(p => p.ProcessedBy)
            .Include(p => p.ApprovedBy)
            .Include(p => p.PaymentReceipt)
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken))!;

    public override async Task<PaymentTransaction> AddAsync(PaymentTransaction entity, CancellationToken cancellationToken = default)
    {
        await base.AddAsync(entity, cancellationToken);
        // Loads the ProcessedBy user by its foreign key, so the payment returned already carries
        // that user.
        await Context.Entry(entity).Reference(p => p.ProcessedBy).LoadAsync(cancellationToken);
        return entity;
    }
}
