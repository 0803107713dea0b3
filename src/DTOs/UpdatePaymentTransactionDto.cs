/*
 * Record of fields for updating a payment transaction, where Id and PaymentDate are nullable but
 * Amount is not.
 */
using System;

namespace MembershipPortal.Application.DTOs
{
    public record UpdatePaymentTransactionDto(
        Guid? Id,
        decimal Amount,
        string PaymentMethod,
        DateTime? PaymentDate,
        string TransactionReference,
        string CtsChequeNo);
}
