/*
 * Extends the generic Guid-keyed repository for members with a composable IQueryable, a paged
 * query and a nullable by-id lookup, both queries optionally narrowed by squad.
 */
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Interfaces.Persistence;

public interface IMemberRepository : IRepository<Member, Guid>
{
    IQueryable<Member> GetMembersAsync(QueryParameters parameters, Guid? squadId = null);
    Task<PagedResult<Member>> GetMembersPagedAsync(QueryParameters parameters, Guid? squadId = null);
    Task<Member?> GetMemberByIdAsync(Guid id);
}
