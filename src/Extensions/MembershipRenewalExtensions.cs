using MembershipPortal.Application.DTOs;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Extensions;

public static class MembershipRenewalExtensions
{
    /// <summary>
    /// Member.SquadLocation.Squad must be loaded. PaymentTransaction must not be null: the !
    /// operator only silences the warning, and a null would throw inside ToDto.
    /// </summary>
    public static MembershipRenewalDto ToDto(this MembershipRenewal membershipRenewals) => new(
        membershipRenewals.Id,
        membershipRenewals.MemberId,
        membershipRenewals.Member.MembershipTypeId,
        membershipRenewals.Member.MemberNo,
        membershipRenewals.Member.SquadLocation.Squad.Code,
        membershipRenewals.Member.FullName,
        membershipRenewals.RenewalDate,
        membershipRenewals.PreviousExpiryDate,
        membershipRenewals.NewExpiryDate,
        membershipRenewals.PaymentTransaction!.ToDto()
    );
}
