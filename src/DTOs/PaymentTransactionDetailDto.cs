/*
 * Immutable output record for one payment transaction, carrying its status, approval details and
 * receipt details.
 */
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Application.DTOs;

/// <summary>
/// Unlike PaymentTransactionDto, it adds ReceiptNo, ReceiptDate and ReceiptUrl but has no
/// RenewalId.
/// </summary>
public record PaymentTransactionDetailDto(
    Guid Id,
    decimal Amount,
    string? PaymentMethod,
    string? TransactionReference,
    string? CtsChequeNo,
    DateTime? PaymentDate,
    PaymentStatus Status,
    DateTime? ApprovalDate,
    string? ApprovedBy,
    string? RejectionReason,
    string? ProcessedBy,
    string? ReceiptNo,
    DateTime? ReceiptDate,
    string? ReceiptUrl);
