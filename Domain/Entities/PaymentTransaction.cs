/*
 * A member's payment, which starts Pending and moves to Approved through Approve or to Rejected
 * through Reject. Approve records the approver and the UTC time and returns a new PaymentReceipt
 * tied to this payment's Id for the caller to persist. Reject needs a non-blank reason. Amount,
 * method, date, reference, cheque number and renewal link are changed through plain setters.
 */
using MembershipPortal.Domain.Entities.Auth;
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Domain.Entities;

public class PaymentTransaction
{
    private PaymentTransaction() { }

    public PaymentTransaction(Guid memberId, decimal amount, string? paymentMethod, Guid processedById)
    {
        MemberId = memberId;
        Amount = amount;
        PaymentMethod = paymentMethod;
        ProcessedById = processedById;
    }

    public Guid Id { get; private set; } = Guid.NewGuid();
    public Guid MemberId { get; private set; }
    public Guid? RenewalId { get; private set; }
    public decimal Amount { get; private set; }
    public string? PaymentMethod { get; private set; }
    public string? TransactionReference { get; private set; }
    public string? CtsChequeNo { get; private set; }
    /// <summary>
    /// Defaults to the UTC time of construction and can be overwritten with SetPaymentDate.
    /// </summary>
    public DateTime? PaymentDate { get; private set; } = DateTime.UtcNow;
    public PaymentStatus Status { get; private set; } = PaymentStatus.Pending;
    public DateTime? ApprovalDate { get; private set; }
    public Guid? ApprovedById { get; private set; }
    public ApplicationUser? ApprovedBy { get; private set; }
    public string? RejectionReason { get; private set; }
    public Guid ProcessedById { get; private set; }
    public ApplicationUser ProcessedBy { get; private set; } = null!;
    public PaymentReceipt? PaymentReceipt { get; private set; }

    public void SetAmount(decimal amount) => Amount = amount;
    public void SetPaymentMethod(string? paymentMethod) => PaymentMethod = paymentMethod;
    public void SetPaymentDate(DateTime paymentDate) => PaymentDate = paymentDate;
    /// <summary>
    /// RenewalId stays null unless this is called, which ties the payment to one renewal.
    /// </summary>
    public void SetRenewal(Guid renewalId) => RenewalId = renewalId;
    public void SetTransactionReference(string? transactionReference) => TransactionReference = transactionReference;
    public void SetCtsChequeNo(string? ctsChequeNo) => CtsChequeNo = ctsChequeNo;

    /// <summary>
    /// Each call builds a new receipt object. Its ReceiptNo stays 0 in memory until the database
    /// assigns it on save.
    /// </summary>
    public PaymentReceipt Approve(Guid approvedById)
    {
        Status = PaymentStatus.Approved;
        ApprovedById = approvedById;
        ApprovalDate = DateTime.UtcNow;
        return new PaymentReceipt(Id);
    }

    public void Reject(string reason)
    {
        // A null, empty or whitespace-only reason throws InvalidOperationException before anything
        // changes, so the status stays as it was. The API middleware maps this exception to 400.
        if (string.IsNullOrWhiteSpace(reason))
            throw new InvalidOperationException("A rejection reason is required.");

        Status = PaymentStatus.Rejected;
        RejectionReason = reason;
    }
}
