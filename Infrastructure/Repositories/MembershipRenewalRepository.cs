using System.Linq.Expressions;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;
using MembershipPortal.Infrastructure.Persistence;
using MembershipPortal.Shared.Enums;
using Microsoft.EntityFrameworkCore;

namespace MembershipPortal.Infrastructure.Repositories;

/// <summary>
/// Renewal reads for the mappers are not tracked: the service detaches the payment before Update,
/// which on a tracked renewal would cut the payment's link. Filters: "status" (the payment's) and
/// "squadId".
/// </summary>
public class MembershipRenewalRepository(ApplicationDbContext context)
    : Repository<MembershipRenewal, Guid>(context), IMembershipRenewalRepository
{
    public IQueryable<MembershipRenewal> GetMembershipRenewalsAsync(QueryParameters parameters, Guid? squadId = null)
    {
        var query = WithDetails();

        var statuses = EnumFilter<PaymentStatus>(parameters, "status");
        if (statuses.Count > 0)
            query = query.Where(r => statuses.Contains(r.PaymentTransaction.Status));

        var squad = SquadFilter(parameters, squadId);
        if (squad.HasValue)
            query = query.Where(r => r.Member.SquadLocation.SquadId == squad.Value);

        return query.OrderByDescending(r => r.RenewalDate).ThenBy(r => r.Id);
    }

    public Task<PagedResult<MembershipRenewal>> GetMembershipRenewalsPagedAsync(QueryParameters parameters, Guid? squadId = null) =>
        ToPagedResultAsync(GetMembershipRenewalsAsync(parameters, squadId), parameters);

    public Task<MembershipRenewal?> GetMembershipRenewalByIdAsync(Guid id) => WithDetails().FirstOrDefaultAsync(r => r.Id == id);

    /// <summary>
    /// Loads the payment too, which the renewal delete reads.
    /// </summary>
    public override async Task<MembershipRenewal> FirstOrDefaultAsync(Expression<Func<MembershipRenewal, bool>> predicate,
        CancellationToken cancellationToken = default) =>
        (await DbSet.Include(r => r.PaymentTransaction).FirstOrDefaultAsync(predicate, cancellationToken))!;

    private IQueryable<MembershipRenewal> WithDetails() => DbSet.AsNoTracking()
        .Include(r => r.Member).ThenInclude(m => m.SquadLocation).ThenInclude(l => l.Squad)
        .Include(r => r.PaymentTransaction).ThenInclude(p => p.ProcessedBy)
        .Include(r => r.PaymentTransaction).ThenInclude(p => p.ApprovedBy);
}
