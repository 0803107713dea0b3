/*
 * Immutable input for recording a new payment: only Amount is required, every other field may be
 * null.
 */
namespace MembershipPortal.Application.DTOs;

public record CreatePaymentTransactionDto(
    decimal Amount,
    string? PaymentMethod,
    DateTime? PaymentDate,
    string? TransactionReference,
    string? CtsChequeNo);
