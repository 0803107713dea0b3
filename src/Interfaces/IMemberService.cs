/*
 * Asynchronous contract for member management, covering paged queries, single-member reads and
 * writes, and a registration decision that ties each approval or rejection to a payment
 * transaction.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Application.Interfaces;

public interface IMemberService
{
    Task<PagedResult<MemberDto>> GetAllMembersAsync(QueryParameters request, Guid? squadId = null);
    Task<MemberDetailDto> GetMemberByIdAsync(Guid id);
    /// <summary>
    /// createdBy accepts null, unlike updatedBy and approvedBy, so a creation request can carry no
    /// user id.
    /// </summary>
    Task<MemberDetailDto> CreateMemberAsync(CreateMemberDto dto, Guid? createdBy);
    Task<MemberDetailDto> UpdateMemberAsync(Guid id, UpdateMemberDto dto, Guid updatedBy);
    Task<bool> DeleteMemberByIdAsync(Guid id);
    Task<MemberDetailDto> ApproveRegistrationAsync(Guid id, Guid paymentTransactionId, Guid approvedBy);
    Task<MemberDetailDto> RejectRegistrationAsync(Guid id, Guid paymentTransactionId, string? reason);
    Task<PagedResult<MemberLabelPrintingDto>> GetMembersForLabelPrintingAsync(QueryParameters request);
}
