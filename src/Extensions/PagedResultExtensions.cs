using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Application.Extensions;

/// <summary>
/// Provides extension methods for mapping and transforming paginated results between different types.
/// </summary>
public static class PagedResultExtensions
{
    /// <summary>
    /// Maps a paginated result of one type to a paginated result of another type using the provided mapping function.
    /// </summary>
    /// <typeparam name="TSource">The type of the items in the source collection.</typeparam>
    /// <typeparam name="TDestination">The type of the items in the destination collection.</typeparam>
    /// <param name="source">The source paginated result to transform.</param>
    /// <param name="mapFunc">The function used to map each item from the source type to the destination type.</param>
    /// <returns>A new paginated result containing the transformed items while preserving the original pagination metadata.</returns>
    public static PagedResult<TDestination> Map<TSource, TDestination>(
        this PagedResult<TSource> source,
        Func<TSource, TDestination> mapFunc)
    {
        // A null source returns null even though the return type is non-nullable, so callers must
        // check.
        if (source == null)
        {
            return null!;
        }

        // ToList runs mapFunc over every item now rather than lazily. Paging metadata is copied
        // from the source, so TotalCount stays the overall total, not Items.Count.
        return new PagedResult<TDestination>
        {
            Items = source.Items.Select(mapFunc)
                .ToList(),
            TotalCount = source.TotalCount,
            Page = source.Page,
            PageSize = source.PageSize
        };
    }
}
