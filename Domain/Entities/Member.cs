/*
 * A member record with contact, address, membership and audit fields, each changed through a Set
 * method that assigns one field. Its renewal status is computed from ExpiryDate and the loaded
 * Renewals and their payments, not stored. SetUpdatedBy stamps the editor and the UTC time
 * together, while CreatedAt is taken at construction.
 */
using MembershipPortal.Domain.Entities.Auth;
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Domain.Entities;

public class Member
{
    /// <summary>
    /// The parameterless constructor is private, so outside code has to use the full constructor.
    /// </summary>
    private Member() { }

    /// <summary>
    /// Only the required fields are taken here. MobileNo starts empty, and the other optional
    /// fields start null until their Set methods are called.
    /// </summary>
    public Member(string memberNo, string fullName, int membershipTypeId, Guid squadLocationId, MemberStatus status,
        bool isMailingEnabled, DateTime dateJoined, Guid? createdById)
    {
        MemberNo = memberNo;
        FullName = fullName;
        MembershipTypeId = membershipTypeId;
        SquadLocationId = squadLocationId;
        Status = status;
        IsMailingEnabled = isMailingEnabled;
        DateJoined = dateJoined;
        CreatedById = createdById;
    }

    /// <summary>
    /// The id is generated when the object is created, not when it is saved.
    /// </summary>
    public Guid Id { get; private set; } = Guid.NewGuid();
    public string MemberNo { get; private set; } = string.Empty;
    public string FullName { get; private set; } = string.Empty;
    public string? BloodGroup { get; private set; }
    public int MembershipTypeId { get; private set; }
    /// <summary>
    /// No method here sets MembershipType or SquadLocation, only their id properties, so these
    /// navigations stay null unless something else fills them.
    /// </summary>
    public MembershipType MembershipType { get; private set; } = null!;
    public Guid SquadLocationId { get; private set; }
    public SquadLocation SquadLocation { get; private set; } = null!;
    public string MobileNo { get; private set; } = string.Empty;
    public string? WhatsappNo { get; private set; }
    public string? Email { get; private set; }
    public string? OfficeAddress { get; private set; }
    public string? OfficePin { get; private set; }
    public string? ResidenceAddress { get; private set; }
    public string? ResidencePin { get; private set; }
    public string? CulturalActivities { get; private set; }
    public MemberStatus Status { get; private set; }
    public bool IsMailingEnabled { get; private set; }
    public DateTime DateJoined { get; private set; }
    /// <summary>
    /// A null ExpiryDate makes RenewalStatus report Lifetime.
    /// </summary>
    public DateTime? ExpiryDate { get; private set; }
    public string? PhotoUrl { get; private set; }
    public string? Remarks { get; private set; }
    public CommunicationAddressType AddressType { get; private set; }
    public Guid? CreatedById { get; private set; }
    public ApplicationUser? CreatedBy { get; private set; }
    public Guid? UpdatedById { get; private set; }
    public ApplicationUser? UpdatedBy { get; private set; }
    public DateTime CreatedAt { get; private set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; private set; }
    public DateTime? DeletedAt { get; private set; }
    public List<PaymentTransaction> PaymentTransactions { get; private set; } = [];
    /// <summary>
    /// RenewalStatus reads this list and each renewal's PaymentTransaction. Example: a null
    /// ExpiryDate gives Lifetime whatever the renewals. An expiry of yesterday with one renewal
    /// whose payment is Pending gives RenewalPending, because that check comes before Expired.
    /// Without a pending payment the same member is Expired. An expiry of today gives Active,
    /// because only the date part is compared with DateTime.Today.
    /// </summary>
    public List<MembershipRenewal> Renewals { get; private set; } = [];

    /// <summary>
    /// Derived from the expiry date and the loaded renewals with their payments; not stored.
    /// </summary>
    public RenewalStatus RenewalStatus =>
        ExpiryDate == null ? RenewalStatus.Lifetime
        : Renewals.Any(r => r.PaymentTransaction?.Status == PaymentStatus.Pending) ? RenewalStatus.RenewalPending
        : ExpiryDate.Value.Date < DateTime.Today ? RenewalStatus.Expired
        : RenewalStatus.Active;

    /// <summary>
    /// Each setter stores its value as given, with no checks, and none of them calls SetUpdatedBy,
    /// so callers stamp the change separately.
    /// </summary>
    public void SetFullName(string fullName) => FullName = fullName;
    public void SetBloodGroup(string? bloodGroup) => BloodGroup = bloodGroup;
    /// <summary>
    /// Changing the type or the squad location updates only the foreign key. The navigation
    /// property keeps whatever it held before.
    /// </summary>
    public void SetMembershipType(int membershipTypeId) => MembershipTypeId = membershipTypeId;
    public void SetSquadLocation(Guid squadLocationId) => SquadLocationId = squadLocationId;
    public void SetMobileNo(string mobileNo) => MobileNo = mobileNo;
    public void SetWhatsappNo(string? whatsappNo) => WhatsappNo = whatsappNo;
    public void SetEmail(string? email) => Email = email;
    public void SetOfficeAddress(string? officeAddress) => OfficeAddress = officeAddress;
    public void SetOfficePin(string? officePin) => OfficePin = officePin;
    public void SetResidenceAddress(string? residenceAddress) => ResidenceAddress = residenceAddress;
    public void SetResidencePin(string? residencePin) => ResidencePin = residencePin;
    public void SetCulturalActivities(string? culturalActivities) => CulturalActivities = culturalActivities;
    public void SetStatus(MemberStatus status) => Status = status;
    public void SetIsMailingEnabled(bool isMailingEnabled) => IsMailingEnabled = isMailingEnabled;
    public void SetDateJoined(DateTime dateJoined) => DateJoined = dateJoined;
    public void SetExpiryDate(DateTime? expiryDate) => ExpiryDate = expiryDate;
    public void SetPhotoUrl(string? photoUrl) => PhotoUrl = photoUrl;
    public void SetRemarks(string? remarks) => Remarks = remarks;
    public void SetAddressType(CommunicationAddressType addressType) => AddressType = addressType;

    /// <summary>
    /// UpdatedAt uses UTC. CreatedById is set only by the constructor and never changes here.
    /// </summary>
    public void SetUpdatedBy(Guid updatedById)
    {
        UpdatedById = updatedById;
        UpdatedAt = DateTime.UtcNow;
    }
}
