/*
 * Asynchronous contract for payment transactions, where the single read returns a detail DTO and
 * create and update return the summary DTO.
 */
using MembershipPortal.Application.DTOs;

namespace MembershipPortal.Application.Interfaces;

public interface IPaymentTransactionService
{
    Task<PaymentTransactionDetailDto> GetByIdAsync(Guid id);
    /// <summary>
    /// renewalId may be null, so a transaction always needs a member but not a renewal.
    /// </summary>
    Task<PaymentTransactionDto> CreateAsync(Guid memberId, Guid? renewalId, CreatePaymentTransactionDto request, Guid processedById);
    Task<PaymentTransactionDto> UpdateAsync(Guid id, UpdatePaymentTransactionDto request);
    Task ApproveAsync(Guid id, Guid approvedById);
    Task RejectAsync(Guid id, string reason);
    Task<bool> DeleteAsync(Guid id);
}
