namespace MembershipPortal.Application.Interfaces.Persistence;

/// <summary>
/// Unit of Work pattern interface for coordinating database operations
/// </summary>
public interface IUnitOfWork : IDisposable
{
    // Save and Transaction Operations
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Begin, commit and rollback bracket several saves so they succeed or fail together.
    /// </summary>
    Task BeginTransactionAsync(CancellationToken cancellationToken = default);
    Task CommitTransactionAsync(CancellationToken cancellationToken = default);
    Task RollbackTransactionAsync(CancellationToken cancellationToken = default);
}
