/*
 * Generic data access over one DbSet of the shared context. Add, Update, Remove and SoftDelete
 * only change tracking state, and nothing reaches the database until the unit of work saves the
 * same scoped context. Subclasses build their queries from the protected Include,
 * ToPagedResultAsync, EnumFilter and SquadFilter helpers.
 */
using System.Linq.Expressions;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace MembershipPortal.Infrastructure.Repositories;

/// <summary>
/// EF Core repository. Queries track their results, so the unit of work saves changes made to them.
/// </summary>
public class Repository<TEntity, TKey> : IRepository<TEntity, TKey> where TEntity : class
{
    /// <summary>
    /// Protected so that subclasses can use Entry and Database.
    /// </summary>
    protected readonly ApplicationDbContext Context;
    protected readonly DbSet<TEntity> DbSet;

    public Repository(ApplicationDbContext context)
    {
        Context = context;
        DbSet = context.Set<TEntity>();
    }

    /// <summary>
    /// FindAsync returns an already tracked instance before it queries the database. A missing key
    /// yields null despite the non-nullable return type.
    /// </summary>
    public virtual async Task<TEntity> GetByIdAsync(TKey id, CancellationToken cancellationToken = default) =>
        (await DbSet.FindAsync([id], cancellationToken))!;

    /// <summary>
    /// Matches a property named "Id" by name, so TEntity must have one. EF translates EF.Property
    /// into that column.
    /// </summary>
    public async Task<TEntity> GetByIdWithIncludesAsync(TKey id, params Expression<Func<TEntity, object>>[] includes) =>
        (await Include(includes).FirstOrDefaultAsync(e => EF.Property<TKey>(e, "Id")!.Equals(id)))!;

    public async Task<IEnumerable<TEntity>> GetAllAsync(CancellationToken cancellationToken = default) =>
        await DbSet.ToListAsync(cancellationToken);

    public async Task<IEnumerable<TEntity>> GetAllWithIncludesAsync(params Expression<Func<TEntity, object>>[] includes) =>
        await Include(includes).ToListAsync();

    public async Task<IEnumerable<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default) =>
        await DbSet.Where(predicate).ToListAsync(cancellationToken);

    public async Task<IEnumerable<TEntity>> FindWithIncludesAsync(Expression<Func<TEntity, bool>> predicate,
        params Expression<Func<TEntity, object>>[] includes) =>
        await Include(includes).Where(predicate).ToListAsync();

    /// <summary>
    /// Virtual so that subclasses can add includes. It yields null when nothing matches.
    /// </summary>
    public virtual async Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default) =>
        (await DbSet.FirstOrDefaultAsync(predicate, cancellationToken))!;

    public Task<bool> ExistsAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default) =>
        DbSet.AnyAsync(predicate, cancellationToken);

    /// <summary>
    /// Counts only the rows that the query filters leave visible, so soft-deleted rows are
    /// excluded.
    /// </summary>
    public Task<int> CountAsync(Expression<Func<TEntity, bool>>? predicate = null, CancellationToken cancellationToken = default) =>
        predicate == null ? DbSet.CountAsync(cancellationToken) : DbSet.CountAsync(predicate, cancellationToken);

    public virtual async Task<TEntity> AddAsync(TEntity entity, CancellationToken cancellationToken = default)
    {
        await DbSet.AddAsync(entity, cancellationToken);
        return entity;
    }

    public async Task<IEnumerable<TEntity>> AddRangeAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default)
    {
        // Materialized once, so the list returned holds the same objects that were added, even
        // when the input is a lazy sequence.
        var list = entities.ToList();
        await DbSet.AddRangeAsync(list, cancellationToken);
        return list;
    }

    /// <summary>
    /// Update marks the whole reachable graph: entities with a key set become Modified, and those
    /// without a key become Added.
    /// </summary>
    public void Update(TEntity entity) => DbSet.Update(entity);

    public void UpdateRange(IEnumerable<TEntity> entities) => DbSet.UpdateRange(entities);

    public void Remove(TEntity entity) => DbSet.Remove(entity);

    public void RemoveRange(IEnumerable<TEntity> entities) => DbSet.RemoveRange(entities);

    /// <summary>
    /// Requires a DeletedAt property. A detached entity is attached through Update first, so every
    /// column is written, not only DeletedAt. After saving, the row drops out of filtered queries.
    /// </summary>
    public void SoftDelete(TEntity entity)
    {
        if (Context.Entry(entity).State == EntityState.Detached)
            DbSet.Update(entity);
        Context.Entry(entity).Property("DeletedAt").CurrentValue = DateTime.UtcNow;
    }

    public void SoftDeleteRange(IEnumerable<TEntity> entities)
    {
        foreach (var entity in entities)
            SoftDelete(entity);
    }

    /// <summary>
    /// Ordering by Id gives Skip/Take a stable order.
    /// </summary>
    public Task<PagedResult<TEntity>> GetPagedAsync(QueryParameters parameters, CancellationToken cancellationToken = default) =>
        ToPagedResultAsync(DbSet.OrderBy(e => EF.Property<TKey>(e, "Id")), parameters, cancellationToken);

    public Task<PagedResult<TEntity>> GetPagedAsync(Expression<Func<TEntity, bool>> predicate, QueryParameters parameters,
        CancellationToken cancellationToken = default) =>
        ToPagedResultAsync(DbSet.Where(predicate).OrderBy(e => EF.Property<TKey>(e, "Id")), parameters, cancellationToken);

    public Task<PagedResult<TEntity>> GetPagedWithIncludesAsync(QueryParameters parameters, params Expression<Func<TEntity, object>>[] includes) =>
        ToPagedResultAsync(Include(includes).OrderBy(e => EF.Property<TKey>(e, "Id")), parameters);

    /// <summary>
    /// The interpolated name is sent as a SQL parameter and cast to regclass. nextval returns a
    /// bigint, which is narrowed to int here. Each call uses up a value even if the caller never
    /// saves.
    /// </summary>
    public async Task<int> GetNextSequenceValueAsync(string sequenceName) =>
        (int)await Context.Database
            .SqlQuery<long>($"SELECT nextval({sequenceName}::regclass) AS \"Value\"")
            .SingleAsync();

    /// <summary>
    /// setval with two arguments marks the value as used, so the next nextval returns newValue + 1.
    /// Example: 100 here makes the next call give 101.
    /// </summary>
    public async Task SetSequenceValueAsync(string sequenceName, int newValue) =>
        await Context.Database
            .SqlQuery<long>($"SELECT setval({sequenceName}::regclass, {newValue}) AS \"Value\"")
            .SingleAsync();

    /// <summary>
    /// Chains each include onto the DbSet; an empty list gives the plain set.
    /// </summary>
    protected IQueryable<TEntity> Include(IEnumerable<Expression<Func<TEntity, object>>> includes) =>
        includes.Aggregate(DbSet.AsQueryable(), (query, include) => query.Include(include));

    /// <summary>
    /// Runs two queries: a count of the whole query, then the page. Page is 1-based: Page 3 with
    /// PageSize 20 skips 40 rows and takes 20.
    /// </summary>
    protected static async Task<PagedResult<TEntity>> ToPagedResultAsync(IQueryable<TEntity> query, QueryParameters parameters,
        CancellationToken cancellationToken = default) => new()
    {
        TotalCount = await query.CountAsync(cancellationToken),
        Items = await query.Skip((parameters.Page - 1) * parameters.PageSize).Take(parameters.PageSize).ToListAsync(cancellationToken),
        Page = parameters.Page,
        PageSize = parameters.PageSize
    };

    /// <summary>
    /// The values of a comma list filter, such as "0,3" or "Active,Lifetime"; empty when the key is absent.
    /// </summary>
    protected static List<TEnum> EnumFilter<TEnum>(QueryParameters parameters, string key) where TEnum : struct, Enum =>
        parameters.Filters.TryGetValue(key, out var value)
            ? value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(v => Enum.Parse<TEnum>(v, true)).ToList()
            : [];

    /// <summary>
    /// A non-null squadId argument wins over the filter. A filter value that is not a GUID makes
    /// Guid.Parse throw a FormatException.
    /// </summary>
    protected static Guid? SquadFilter(QueryParameters parameters, Guid? squadId) =>
        squadId ?? (parameters.Filters.TryGetValue("squadId", out var value) ? Guid.Parse(value) : null);
}
