/*
 * Renewal states. EF ignores Member.RenewalStatus, so MemberRepository derives them in SQL.
 */
namespace MembershipPortal.Shared.Enums;

public enum RenewalStatus
{
    Active = 0,
    RenewalPending = 1,
    Expired = 2,
    Lifetime = 3
}
