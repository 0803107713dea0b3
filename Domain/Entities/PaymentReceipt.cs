namespace MembershipPortal.Domain.Entities;

/// <summary>
/// ReceiptNo is given by the database from a sequence when the receipt is saved.
/// </summary>
public class PaymentReceipt
{
    public PaymentReceipt(Guid paymentTransactionId)
    {
        PaymentTransactionId = paymentTransactionId;
    }

    public Guid Id { get; private set; } = Guid.NewGuid();
    public Guid PaymentTransactionId { get; private set; }
    public int ReceiptNo { get; private set; }
    public DateTime? ReceiptGeneratedAt { get; private set; } = DateTime.UtcNow;
    public string? ReceiptUrl { get; private set; }
}
