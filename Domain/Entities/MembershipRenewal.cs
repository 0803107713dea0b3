/*
 * One renewal of a member, with the old and new expiry dates, the renewal date and a linked
 * payment. Only the renewal date and the new expiry date have setters, so PreviousExpiryDate keeps
 * its constructor value.
 */
namespace MembershipPortal.Domain.Entities;

public class MembershipRenewal
{
    public MembershipRenewal(Guid memberId, DateTime renewalDate, DateTime previousExpiryDate, DateTime newExpiryDate)
    {
        MemberId = memberId;
        RenewalDate = renewalDate;
        PreviousExpiryDate = previousExpiryDate;
        NewExpiryDate = newExpiryDate;
    }

    public Guid Id { get; private set; } = Guid.NewGuid();
    public Guid MemberId { get; private set; }
    public Member Member { get; private set; } = null!;
    public DateTime RenewalDate { get; private set; }
    public DateTime PreviousExpiryDate { get; private set; }
    public DateTime NewExpiryDate { get; private set; }
    public DateTime CreatedAt { get; private set; } = DateTime.UtcNow;
    public DateTime? DeletedAt { get; private set; }
    /// <summary>
    /// It has a public setter and starts null despite its type. Member.RenewalStatus reads its
    /// Status to detect a pending renewal.
    /// </summary>
    public PaymentTransaction PaymentTransaction { get; set; } = null!;

    public void SetRenewalDate(DateTime renewalDate) => RenewalDate = renewalDate;
    public void SetNewExpiryDate(DateTime newExpiryDate) => NewExpiryDate = newExpiryDate;
}
