/*
 * Extends the generic Guid-keyed repository for membership renewals in the same shape as members:
 * composable query, paged query and nullable by-id lookup, queries optionally limited to a squad.
 */
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Interfaces.Persistence;

public interface IMembershipRenewalRepository : IRepository<MembershipRenewal, Guid>
{
    /// <summary>
    /// Returns IQueryable rather than a Task, so callers can add filters before the query runs.
    /// </summary>
    IQueryable<MembershipRenewal> GetMembershipRenewalsAsync(QueryParameters parameters, Guid? squadId = null);
    Task<PagedResult<MembershipRenewal>> GetMembershipRenewalsPagedAsync(QueryParameters parameters, Guid? squadId = null);
    Task<MembershipRenewal?> GetMembershipRenewalByIdAsync(Guid id);
}
