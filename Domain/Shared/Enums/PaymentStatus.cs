/*
 * The values are implicit, so Pending, Approved and Rejected are 0, 1 and 2.
 */
namespace MembershipPortal.Shared.Enums;

public enum PaymentStatus
{
    Pending,
    Approved,
    Rejected
}
