/*
 * Application-level operations on members: paged and single lookups mapped to DTOs, creation and
 * partial update, soft deletion, approval or rejection of a member's registration payment, and a
 * fixed-filter query for label printing. Member writes go through the member repository and are
 * committed by SaveChangesAsync on the unit of work. Payment work is handed to the payment
 * transaction service. Create and update read the member back through GetMemberByIdAsync after
 * saving, so the returned detail shows what the repository now holds; if that read finds nothing,
 * the in-memory entity is mapped instead.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;
using MembershipPortal.Shared.Enums;

namespace MembershipPortal.Application.Services;

public class MemberService : IMemberService
{
    private readonly IMemberRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IPaymentTransactionService _paymentTransactionService;

    public MemberService(IMemberRepository repository, IUnitOfWork unitOfWork, IPaymentTransactionService paymentTransactionService)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _paymentTransactionService = paymentTransactionService;
    }

    /// <summary>
    /// When squadId is given, it is passed to the repository along with the query parameters. Each
    /// Member on the returned page is then mapped to MemberDto through Map.
    /// </summary>
    public async Task<PagedResult<MemberDto>> GetAllMembersAsync(QueryParameters request, Guid? squadId = null)
    {

        var pagedResult = await _repository.GetMembersPagedAsync(request, squadId);


        return pagedResult.Map(m => m.ToDto());
    }

    public async Task<MemberDetailDto?> GetMemberByIdAsync(Guid id)
    {
        var member = await _repository.GetMemberByIdAsync(id);
        // Returns null when the repository finds no member. Create, update, approve and reject use
        // this null to fall back to mapping their in-memory entity.
        return member?.ToDetailDto();
    }

    public async Task<MemberDetailDto> CreateMemberAsync(CreateMemberDto requestDto, Guid? createdBy)
    {
        var memberNo = requestDto.MemberNo;
        // A blank or whitespace member number is replaced by the next value of the repository
        // sequence named member_no_seq; a supplied number is kept as is. For example, a sequence
        // value of 1045 becomes the member number "1045".
        if (string.IsNullOrWhiteSpace(memberNo))
        {
            var sequenceValue = await _repository.GetNextSequenceValueAsync("member_no_seq");
            memberNo = sequenceValue.ToString();
        }

        var member = new Member(
            memberNo,
            requestDto.FullName,
            requestDto.MembershipTypeId,
            requestDto.SquadLocationId,
            requestDto.Status,
            requestDto.IsMailingEnabled,
            requestDto.DateJoined,
            createdBy);

        // Optional details are set only when they hold a non-blank value, so the entity keeps its
        // constructor defaults for anything left empty. ExpiryDate is tested with HasValue
        // instead.
        if (!string.IsNullOrWhiteSpace(requestDto.BloodGroup)) member.SetBloodGroup(requestDto.BloodGroup);
        if (!string.IsNullOrWhiteSpace(requestDto.MobileNo)) member.SetMobileNo(requestDto.MobileNo);
        if (!string.IsNullOrWhiteSpace(requestDto.WhatsappNo)) member.SetWhatsappNo(requestDto.WhatsappNo);
        if (!string.IsNullOrWhiteSpace(requestDto.Email)) member.SetEmail(requestDto.Email);
        if (!string.IsNullOrWhiteSpace(requestDto.OfficeAddress)) member.SetOfficeAddress(requestDto.OfficeAddress);
        if (!string.IsNullOrWhiteSpace(requestDto.OfficePin)) member.SetOfficePin(requestDto.OfficePin);
        if (!string.IsNullOrWhiteSpace(requestDto.ResidenceAddress)) member.SetResidenceAddress(requestDto.ResidenceAddress);
        if (!string.IsNullOrWhiteSpace(requestDto.ResidencePin)) member.SetResidencePin(requestDto.ResidencePin);
        if (!string.IsNullOrWhiteSpace(requestDto.CulturalActivities)) member.SetCulturalActivities(requestDto.CulturalActivities);
        if (requestDto.ExpiryDate.HasValue) member.SetExpiryDate(requestDto.ExpiryDate);
        if (!string.IsNullOrWhiteSpace(requestDto.PhotoUrl)) member.SetPhotoUrl(requestDto.PhotoUrl);
        if (!string.IsNullOrWhiteSpace(requestDto.Remarks)) member.SetRemarks(requestDto.Remarks);
        // AddressType is passed on every create without a presence check.
        member.SetAddressType(requestDto.AddressType);

        await _repository.AddAsync(member);

        // A payment record is created only when the request carries one and a creator is known.
        // Without createdBy, the payment part of the request is not used.
        if (requestDto.PaymentTransaction != null && createdBy.HasValue)
        {
            // A null renewal id marks this as the registration payment, which is the kind
            // ApproveRegistrationAsync and RejectRegistrationAsync look for. member.Id is read
            // here, before the save.
            await _paymentTransactionService.CreateAsync(member.Id, null, requestDto.PaymentTransaction, createdBy.Value);
        }

        // A single save follows both the member add and the payment creation.
        await _unitOfWork.SaveChangesAsync();

        var result = await GetMemberByIdAsync(member.Id);
        return result ?? member.ToDetailDto();
    }

    public async Task<MemberDetailDto> UpdateMemberAsync(Guid id, UpdateMemberDto requestDto, Guid updatedBy)
    {
        var member = await _repository.GetByIdAsync(id);
        // A missing member raises ArgumentException here, whereas DeleteMemberByIdAsync reports
        // the same case by returning false.
        if (member == null) throw new ArgumentException("Member not found");

        // Each field changes only when the request supplies it. Null values and null or whitespace
        // strings leave the stored value untouched, so this path cannot clear a text field to
        // empty. MembershipTypeId must also be above zero, so 0 means no change.
        if (!string.IsNullOrWhiteSpace(requestDto.FullName)) member.SetFullName(requestDto.FullName);
        if (requestDto.MembershipTypeId.HasValue && requestDto.MembershipTypeId > 0) member.SetMembershipType(requestDto.MembershipTypeId.Value);
        if (requestDto.SquadLocationId.HasValue) member.SetSquadLocation(requestDto.SquadLocationId.Value);
        if (requestDto.Status.HasValue) member.SetStatus(requestDto.Status.Value);
        if (requestDto.IsMailingEnabled.HasValue) member.SetIsMailingEnabled(requestDto.IsMailingEnabled.Value);
        if (requestDto.DateJoined.HasValue) member.SetDateJoined(requestDto.DateJoined.Value);
        if (!string.IsNullOrWhiteSpace(requestDto.BloodGroup)) member.SetBloodGroup(requestDto.BloodGroup);
        if (!string.IsNullOrWhiteSpace(requestDto.MobileNo)) member.SetMobileNo(requestDto.MobileNo);
        if (!string.IsNullOrWhiteSpace(requestDto.WhatsappNo)) member.SetWhatsappNo(requestDto.WhatsappNo);
        if (!string.IsNullOrWhiteSpace(requestDto.Email)) member.SetEmail(requestDto.Email);
        if (!string.IsNullOrWhiteSpace(requestDto.OfficeAddress)) member.SetOfficeAddress(requestDto.OfficeAddress);
        if (!string.IsNullOrWhiteSpace(requestDto.OfficePin)) member.SetOfficePin(requestDto.OfficePin);
        if (!string.IsNullOrWhiteSpace(requestDto.ResidenceAddress)) member.SetResidenceAddress(requestDto.ResidenceAddress);
        if (!string.IsNullOrWhiteSpace(requestDto.ResidencePin)) member.SetResidencePin(requestDto.ResidencePin);
        if (!string.IsNullOrWhiteSpace(requestDto.CulturalActivities)) member.SetCulturalActivities(requestDto.CulturalActivities);
        if (requestDto.ExpiryDate.HasValue) member.SetExpiryDate(requestDto.ExpiryDate);
        if (!string.IsNullOrWhiteSpace(requestDto.PhotoUrl)) member.SetPhotoUrl(requestDto.PhotoUrl);
        if (!string.IsNullOrWhiteSpace(requestDto.Remarks)) member.SetRemarks(requestDto.Remarks);
        // Unlike the fields above, AddressType has no presence check, so whatever the request
        // holds reaches SetAddressType on every update.
        member.SetAddressType(requestDto.AddressType);

        member.SetUpdatedBy(updatedBy);
        _repository.Update(member);
        await _unitOfWork.SaveChangesAsync();

        var result = await GetMemberByIdAsync(member.Id);
        return result ?? member.ToDetailDto();
    }

    public async Task<bool> DeleteMemberByIdAsync(Guid id)
    {
        // A missing id returns false rather than throwing. A found member is handed to SoftDelete
        // instead of being removed.
        var member = await _repository.FirstOrDefaultAsync(c => c.Id == id);
        if (member is null) return false;

        _repository.SoftDelete(member);
        await _unitOfWork.SaveChangesAsync();
        return true;
    }


    public async Task<MemberDetailDto> ApproveRegistrationAsync(Guid id, Guid paymentTransactionId, Guid approvedBy)
    {
        // PaymentTransactions is loaded with the member so the registration payment can be picked
        // out in memory below.
        var member = await _repository.GetByIdWithIncludesAsync(id, r => r.PaymentTransactions);
        if (member == null) throw new ArgumentException("Member not found");

        // Only a payment that has no renewal and has the given id counts as the registration
        // payment. Passing the id of a renewal payment ends in the not-found error below.
        var registrationPayment = member.PaymentTransactions.FirstOrDefault(m => m.RenewalId == null && m.Id == paymentTransactionId);

        if (registrationPayment == null)
        {
            throw new InvalidOperationException("Member registration payment not found.");
        }

        // Only a pending payment can be decided. The error message includes the payment's current
        // status.
        if (registrationPayment.Status != PaymentStatus.Pending)
        {
            throw new InvalidOperationException($"Member registration is already {registrationPayment.Status}.");
        }

        // No SaveChangesAsync is called in this method, so any persistence of the approval rests
        // with ApproveAsync. The member is then read again for the response.
        await _paymentTransactionService.ApproveAsync(registrationPayment.Id, approvedBy);
        var result = await GetMemberByIdAsync(member.Id);
        return result ?? member.ToDetailDto();
    }

    /// <summary>
    /// Uses the same lookup and pending check as ApproveRegistrationAsync. It then rejects the
    /// payment with the given reason through the payment service, again without a save of its own.
    /// </summary>
    public async Task<MemberDetailDto> RejectRegistrationAsync(Guid id, Guid paymentTransactionId, string reason)
    {
        var member = await _repository.GetByIdWithIncludesAsync(id, r => r.PaymentTransactions);
        if (member == null) throw new ArgumentException("Member not found");

        var registrationPayment = member.PaymentTransactions.FirstOrDefault(m => m.RenewalId == null && m.Id == paymentTransactionId);

        if (registrationPayment == null)
        {
            throw new InvalidOperationException("Member registration payment not found.");
        }

        if (registrationPayment.Status != PaymentStatus.Pending)
        {
            throw new InvalidOperationException($"Member registration is already {registrationPayment.Status}.");
        }

        await _paymentTransactionService.RejectAsync(registrationPayment.Id, reason);

        var result = await GetMemberByIdAsync(member.Id);
        return result ?? member.ToDetailDto();
    }


    public async Task<PagedResult<MemberLabelPrintingDto>> GetMembersForLabelPrintingAsync(QueryParameters request)
    {
        // Both filter entries overwrite anything the caller put under the same keys. They are
        // written into the caller's own QueryParameters object, so the caller still sees them
        // after the call.
        request.Filters["renewalStatus"] = "0,3";

        request.Filters["status"] = "1";

        var pagedResult = await _repository.GetMembersPagedAsync(request);

        return pagedResult.Map(m => m.ToMemberLabelPrintingDto());
    }
}
