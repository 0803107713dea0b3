/*
 * Builds one member query. WithDetails adds the navigations, each filter that is present narrows
 * the query, and the result is ordered for stable paging. GetMembersPagedAsync counts and slices
 * that same query. A squadId argument passed in takes precedence over the squadId filter.
 */
using System.Linq.Expressions;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;
using MembershipPortal.Infrastructure.Persistence;
using MembershipPortal.Shared.Enums;
using Microsoft.EntityFrameworkCore;

namespace MembershipPortal.Infrastructure.Repositories;

/// <summary>
/// Loads members with everything the member mappers read. Filters: "status" and "renewalStatus"
/// (comma lists of names or numbers) and "squadId".
/// </summary>
public class MemberRepository(ApplicationDbContext context) : Repository<Member, Guid>(context), IMemberRepository
{
    public IQueryable<Member> GetMembersAsync(QueryParameters parameters, Guid? squadId = null)
    {
        var query = WithDetails();

        // Filter names are parsed with Enum.Parse, so an unknown name throws before any query
        // runs.
        var statuses = EnumFilter<MemberStatus>(parameters, "status");
        if (statuses.Count > 0)
            query = query.Where(m => statuses.Contains(m.Status));

        var renewalStatuses = EnumFilter<RenewalStatus>(parameters, "renewalStatus");
        if (renewalStatuses.Count > 0)
            query = query.Where(HasRenewalStatus(renewalStatuses));

        var squad = SquadFilter(parameters, squadId);
        if (squad.HasValue)
            query = query.Where(m => m.SquadLocation.SquadId == squad.Value);

        // Id breaks ties between equal MemberNo values, so Skip/Take pages neither overlap nor
        // skip rows.
        return query.OrderBy(m => m.MemberNo).ThenBy(m => m.Id);
    }

    public Task<PagedResult<Member>> GetMembersPagedAsync(QueryParameters parameters, Guid? squadId = null) =>
        ToPagedResultAsync(GetMembersAsync(parameters, squadId), parameters);

    public Task<Member?> GetMemberByIdAsync(Guid id) => WithDetails().FirstOrDefaultAsync(m => m.Id == id);

    /// <summary>
    /// AsSplitQuery loads each included collection in its own SQL query. This avoids the row
    /// multiplication that joining payments and renewals in one statement would cause.
    /// </summary>
    private IQueryable<Member> WithDetails() => DbSet
        .Include(m => m.MembershipType)
        .Include(m => m.SquadLocation).ThenInclude(l => l.Squad)
        .Include(m => m.SquadLocation).ThenInclude(l => l.Organization)
        .Include(m => m.PaymentTransactions).ThenInclude(p => p.ProcessedBy)
        .Include(m => m.PaymentTransactions).ThenInclude(p => p.ApprovedBy)
        .Include(m => m.Renewals).ThenInclude(r => r.PaymentTransaction)
        .Include(m => m.CreatedBy)
        .Include(m => m.UpdatedBy)
        .AsSplitQuery();

    /// <summary>
    /// The rule of Member.RenewalStatus, as SQL: no expiry is Lifetime; else a renewal with a pending
    /// payment is RenewalPending; else an expiry before today is Expired; else Active.
    /// </summary>
    private static Expression<Func<Member, bool>> HasRenewalStatus(List<RenewalStatus> statuses)
    {
        // DateTime.Today is the local date at midnight. Only an expiry before today counts as
        // Expired, so a member whose expiry is today is still Active.
        var today = DateTime.Today;
        var lifetime = statuses.Contains(RenewalStatus.Lifetime);
        var pending = statuses.Contains(RenewalStatus.RenewalPending);
        var expired = statuses.Contains(RenewalStatus.Expired);
        var active = statuses.Contains(RenewalStatus.Active);

        // Each branch returns whether its status was requested. Example: for the filter
        // "Expired,Lifetime", a member with no expiry matches, a member with a pending renewal
        // payment does not, and a member whose expiry is in the past matches.
        return m => m.ExpiryDate == null
            ? lifetime
            : m.Renewals.Any(r => r.PaymentTransaction.Status == PaymentStatus.Pending)
                ? pending
                : m.ExpiryDate < today ? expired : active;
    }
}
