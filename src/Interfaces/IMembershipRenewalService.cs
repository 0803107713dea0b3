using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Common.Models;

namespace MembershipPortal.Application.Interfaces;

/// <summary>
/// Service interface for membership renewal management
/// Handles CRUD operations and workflow for membership renewals
/// </summary>
public interface IMembershipRenewalService
{
    /// <summary>
    /// Get paginated membership renewals with filtering and sorting
    /// </summary>
    /// <param name="filter">Filter parameters</param>
    /// <returns>Paginated list of membership renewals</returns>
    Task<PagedResult<MembershipRenewalDto>> GetRenewalsAsync(QueryParameters filter);

    /// <summary>
    /// Get a membership renewal by ID with full details
    /// </summary>
    /// <param name="id">Membership renewal identifier</param>
    /// <returns>Membership renewal DTO or null if not found</returns>
    Task<MembershipRenewalDto?> GetRenewalByIdAsync(Guid id);

    /// <summary>
    /// Get all pending membership renewals for approval dashboard
    /// </summary>
    /// <param name="filter">Filter parameters</param>
    /// <returns>Paginated list of pending renewals</returns>
    Task<PagedResult<MembershipRenewalDto>> GetPendingRenewalsAsync(QueryParameters filter);

    /// <summary>
    /// Create a new membership renewal
    /// </summary>
    /// <param name="request">Membership renewal creation request</param>
    /// <param name="createdBy">ID of user creating the membership renewal</param>
    /// <returns>Created membership renewal DTO</returns>
    Task<MembershipRenewalDto> CreateRenewalAsync(CreateMembershipRenewalDto request, Guid createdBy);

    /// <summary>
    /// Update an existing membership renewal
    /// </summary>
    /// <param name="id">Membership renewal identifier</param>
    /// <param name="request">Membership renewal update request</param>
    /// <returns>Updated membership renewal DTO</returns>
    Task<MembershipRenewalDto> UpdateRenewalAsync(Guid id, UpdateMembershipRenewalDto request);

    /// <summary>
    /// Approve a pending membership renewal
    /// </summary>
    /// <param name="id">Membership renewal identifier</param>
    /// <param name="paymentTransactionId">Payment transaction identifier</param>
    /// <param name="approvedBy">ID of user approving the membership renewal</param>
    /// <returns>Updated membership renewal DTO</returns>
    Task<MembershipRenewalDto> ApproveRenewalAsync(Guid id, Guid paymentTransactionId, Guid approvedBy);

    /// <summary>
    /// Reject a pending membership renewal with reason
    /// </summary>
    /// <param name="id">Membership renewal identifier</param>
    /// <param name="paymentTransactionId">Payment transaction identifier</param>
    /// <param name="reason">Reason for rejection</param>
    /// <returns>True if membership renewal was rejected, false if not found</returns>
    Task<bool> RejectRenewalAsync(Guid id, Guid paymentTransactionId, string? reason);

    /// <summary>
    /// Delete a membership renewal (soft delete)
    /// </summary>
    /// <param name="id">Membership renewal identifier</param>
    /// <returns>True if membership renewal was deleted, false if not found</returns>
    Task<bool> DeleteRenewalAsync(Guid id);
}
