/*
 * Defines a generic persistence contract over any reference-type entity and key type, grouped into
 * queries, commands, pagination and named sequence access. Reads and additions are asynchronous
 * and accept a CancellationToken, while Update, Remove and SoftDelete and their range forms are
 * synchronous void methods.
 */
using System.Linq.Expressions;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Application.Interfaces.Persistence;

/// <summary>
/// Generic repository interface for common CRUD operations
/// </summary>
/// <typeparam name="TEntity">The entity type</typeparam>
/// <typeparam name="TKey">The primary key type</typeparam>
public interface IRepository<TEntity, TKey> where TEntity : class
{
    // Query Operations
    Task<TEntity> GetByIdAsync(TKey id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Each include expression selects a member of the entity to load with it; passing none gives
    /// an empty params array.
    /// </summary>
    Task<TEntity> GetByIdWithIncludesAsync(TKey id, params Expression<Func<TEntity, object>>[] includes);
    Task<IEnumerable<TEntity>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<TEntity>> GetAllWithIncludesAsync(params Expression<Func<TEntity, object>>[] includes);
    Task<IEnumerable<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);
    Task<IEnumerable<TEntity>> FindWithIncludesAsync(Expression<Func<TEntity, bool>> predicate, params Expression<Func<TEntity, object>>[] includes);
    Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);
    Task<bool> ExistsAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);
    /// <summary>
    /// The predicate may be null, which is its declared default.
    /// </summary>
    Task<int> CountAsync(Expression<Func<TEntity, bool>>? predicate = null, CancellationToken cancellationToken = default);
    
    // Command Operations
    Task<TEntity> AddAsync(TEntity entity, CancellationToken cancellationToken = default);
    Task<IEnumerable<TEntity>> AddRangeAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default);
    void Update(TEntity entity);
    void UpdateRange(IEnumerable<TEntity> entities);
    void Remove(TEntity entity);
    void RemoveRange(IEnumerable<TEntity> entities);
    void SoftDelete(TEntity entity);
    void SoftDeleteRange(IEnumerable<TEntity> entities);
    
    // Pagination
    Task<PagedResult<TEntity>> GetPagedAsync(QueryParameters parameters, CancellationToken cancellationToken = default);
    /// <summary>
    /// This overload applies the predicate together with the paging settings carried in
    /// QueryParameters.
    /// </summary>
    Task<PagedResult<TEntity>> GetPagedAsync(Expression<Func<TEntity, bool>> predicate, QueryParameters parameters, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the GetPagedAsync overloads, this one takes no CancellationToken, since a params
    /// array must be the last parameter.
    /// </summary>
    Task<PagedResult<TEntity>> GetPagedWithIncludesAsync(
        QueryParameters parameters,
        params Expression<Func<TEntity, object>>[] includes);
    /// <summary>
    /// Sequences are addressed by name: Get returns the next int value and Set assigns a new value.
    /// </summary>
    Task<int> GetNextSequenceValueAsync(string sequenceName);
    Task SetSequenceValueAsync(string sequenceName, int newValue);
}
