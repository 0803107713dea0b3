/*
 * Turns a payment transaction into either a summary DTO or a detail DTO that swaps RenewalId for
 * receipt fields. Both pass PaymentDate through ToIstFromUtc, while ApprovalDate is copied
 * unchanged. Both need ProcessedBy loaded, since its name is read without a null check.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Extensions;

public static class PaymentTransactionExtensions
{
    /// <summary>
    /// An absent approver yields an empty ApprovedBy name, so a payment with no approver maps
    /// without error; ProcessedBy has no such fallback.
    /// </summary>
    public static PaymentTransactionDto ToDto(this PaymentTransaction paymentTransaction) => new(
        paymentTransaction.Id,
        paymentTransaction.RenewalId,
        paymentTransaction.Amount,
        paymentTransaction.PaymentMethod,
        paymentTransaction.TransactionReference,
        paymentTransaction.CtsChequeNo,
        paymentTransaction.PaymentDate.ToIstFromUtc(),
        paymentTransaction.Status,
        paymentTransaction.ApprovalDate,
        paymentTransaction.ApprovedBy == null
            ? string.Empty
            : paymentTransaction.ApprovedBy.Name,
        paymentTransaction.RejectionReason,
        paymentTransaction.ProcessedBy.Name
    );

    /// <summary>
    /// PaymentReceipt must also be loaded; a payment with no receipt yet gets null receipt fields.
    /// ReceiptNo becomes a string. This shape omits RenewalId.
    /// </summary>
    public static PaymentTransactionDetailDto ToDetailDto(this PaymentTransaction paymentTransaction) => new(
        paymentTransaction.Id,
        paymentTransaction.Amount,
        paymentTransaction.PaymentMethod,
        paymentTransaction.TransactionReference,
        paymentTransaction.CtsChequeNo,
        paymentTransaction.PaymentDate.ToIstFromUtc(),
        paymentTransaction.Status,
        paymentTransaction.ApprovalDate,
        paymentTransaction.ApprovedBy == null
            ? string.Empty
            : paymentTransaction.ApprovedBy.Name,
        paymentTransaction.RejectionReason,
        paymentTransaction.ProcessedBy.Name,
        paymentTransaction.PaymentReceipt?.ReceiptNo
            .ToString(),
        paymentTransaction.PaymentReceipt?.ReceiptGeneratedAt,
        paymentTransaction.PaymentReceipt?.ReceiptUrl
    );
}
