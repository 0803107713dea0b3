/*
 * Wraps the shared scoped context: SaveChangesAsync writes the tracked changes, and an optional
 * explicit transaction can span several saves. BeginTransactionAsync must come before
 * CommitTransactionAsync or RollbackTransactionAsync. Both of those end the transaction and clear
 * it, so a new one can begin afterwards.
 */
using MembershipPortal.Application.Interfaces.Persistence;
using Microsoft.EntityFrameworkCore.Storage;

namespace MembershipPortal.Infrastructure.Persistence;

public class UnitOfWork(ApplicationDbContext context) : IUnitOfWork
{
    /// <summary>
    /// Null outside an explicit transaction; Dispose resets it to null.
    /// </summary>
    private IDbContextTransaction? _transaction;

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => context.SaveChangesAsync(cancellationToken);

    public async Task BeginTransactionAsync(CancellationToken cancellationToken = default) =>
        _transaction = await context.Database.BeginTransactionAsync(cancellationToken);

    public async Task CommitTransactionAsync(CancellationToken cancellationToken = default)
    {
        await _transaction!.CommitAsync(cancellationToken);
        Dispose();
    }

    public async Task RollbackTransactionAsync(CancellationToken cancellationToken = default)
    {
        await _transaction!.RollbackAsync(cancellationToken);
        Dispose();
    }

    public void Dispose()
    {
        _transaction?.Dispose();
        _transaction = null;
    }
}
