/*
 * Manages membership renewals: paged and single reads mapped to DTOs, creation limited to once per
 * previous-expiry year, edits and decisions allowed only while the renewal's payment is pending,
 * and soft deletion. Each renewal has one payment transaction, which is created, updated,
 * approved, rejected or deleted through the payment transaction service. The renewal and its
 * member are written through their repositories and committed with the unit of work. Approving a
 * renewal moves the member's expiry date to the renewal's new expiry date, and rejecting one
 * soft-deletes the renewal.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Common.Models;
using MembershipPortal.Domain.Entities;
using MembershipPortal.Shared.Enums;


namespace MembershipPortal.Application.Services;

public class MembershipRenewalService : IMembershipRenewalService
{
    private readonly IMembershipRenewalRepository _repository;
    private readonly IMemberRepository _memberRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IPaymentTransactionService _paymentTransactionService;

    public MembershipRenewalService(IMembershipRenewalRepository repository, IMemberRepository memberRepository, IUnitOfWork unitOfWork, IPaymentTransactionService paymentTransactionService)
    {
        _repository = repository;
        _memberRepository = memberRepository;
        _unitOfWork = unitOfWork;
        _paymentTransactionService = paymentTransactionService;
    }

    public async Task<PagedResult<MembershipRenewalDto>> GetRenewalsAsync(QueryParameters filter)
    {
        var paged = await _repository.GetMembershipRenewalsPagedAsync(filter);
        return paged.Map(m => m.ToDto());
    }

    public async Task<MembershipRenewalDto?> GetRenewalByIdAsync(Guid id)
    {
        var renewal = await _repository.GetMembershipRenewalByIdAsync(id);
        return renewal?.ToDto();
    }

    public async Task<MembershipRenewalDto> CreateRenewalAsync(CreateMembershipRenewalDto request, Guid createdBy)
    {
        var member = await _memberRepository.GetByIdAsync(request.MemberId);
        if (member == null) throw new ArgumentException("Member not found");

        // Duplicates are judged only by the calendar year of the previous expiry date. An existing
        // renewal for this member whose previous expiry falls in any month of the same year blocks
        // a new one, and the error message names that year.
        if (await ExistDuplicateRenewalForMemberInYear(request.MemberId, request.PreviousExpiryDate))
        {
            throw new InvalidOperationException($"Member has already submitted a renewal for the expiry year {request.PreviousExpiryDate.Year}");
        }

        var renewal = new MembershipRenewal(request.MemberId, request.RenewalDate, request.PreviousExpiryDate, request.NewExpiryDate);
        await _repository.AddAsync(renewal);

        // A membership type in the request changes the member's type as part of the renewal;
        // without one, the member keeps its current type.
        if (request.MembershipTypeId.HasValue)
        {

            member.SetMembershipType(request.MembershipTypeId.Value);
            _memberRepository.Update(member);
        }

        // Passing renewal.Id links the new payment to this renewal. The save below then commits
        // the renewal, any member change and the payment together.
        await _paymentTransactionService.CreateAsync(member.Id, renewal.Id, request.PaymentTransaction, createdBy);

        await _unitOfWork.SaveChangesAsync();

        var result = await GetRenewalByIdAsync(renewal.Id);

        return result ?? renewal.ToDto();
    }

    public async Task<MembershipRenewalDto> UpdateRenewalAsync(Guid id, UpdateMembershipRenewalDto request)
    {
        var renewal = await _repository.GetMembershipRenewalByIdAsync(id);

        if (renewal == null) throw new ArgumentException("Membership Renewal not found");


        // Editing is allowed only while the renewal's payment is pending.
        if (renewal.PaymentTransaction.Status != PaymentStatus.Pending)
        {
            throw new InvalidOperationException("Only pending renewals can be updated.");
        }

        // The renewal date and new expiry date change only when supplied. The previous expiry date
        // cannot be changed through this method.
        if (request.RenewalDate.HasValue)
        {
            renewal.SetRenewalDate(request.RenewalDate.Value);
        }

        if (request.NewExpiryDate.HasValue)
        {
            renewal.SetNewExpiryDate(request.NewExpiryDate.Value);
        }

        if (request.PaymentTransaction != null)
        {

            // A payment update needs an Id, and that Id must belong to this renewal's own payment.
            // A payment sent without an Id is ignored.
            if (request.PaymentTransaction.Id.HasValue)
            {
                if (request.PaymentTransaction.Id != renewal.PaymentTransaction.Id) throw new InvalidOperationException("Renewal payment not found.");
                await _paymentTransactionService.UpdateAsync(request.PaymentTransaction.Id.Value, request.PaymentTransaction);
            }
        }

        // The navigation is cleared after its last use, so the renewal passed to Update no longer
        // carries the payment object. Payment changes go through the payment service instead.
        renewal.PaymentTransaction = null!;
        _repository.Update(renewal);
        await _unitOfWork.SaveChangesAsync();

        var result = await GetRenewalByIdAsync(renewal.Id);
        return result ?? renewal.ToDto();
    }

    public async Task<MembershipRenewalDto> ApproveRenewalAsync(Guid id, Guid paymentTransactionId, Guid approvedBy)
    {
        var renewal = await _repository.GetMembershipRenewalByIdAsync(id);

        if (renewal == null) throw new ArgumentException("Membership Renewal not found");

        // The payment id in the request must match the renewal's own payment, and that payment
        // must still be pending.
        if (renewal.PaymentTransaction == null || renewal.PaymentTransaction.Id != paymentTransactionId)
        {
            throw new InvalidOperationException("Renewal payment not found.");
        }

        if (renewal.PaymentTransaction.Status != PaymentStatus.Pending)
        {
            throw new InvalidOperationException("Renewal is not in pending state.");
        }


        await _paymentTransactionService.ApproveAsync(renewal.PaymentTransaction.Id, approvedBy);

        // Date drops the time of day, so a new expiry stored at 14:30 gives the member an expiry
        // at midnight of that day.
        renewal.Member.SetExpiryDate(renewal.NewExpiryDate.Date);

        // As in UpdateRenewalAsync, the payment navigation is cleared before the renewal and its
        // member are passed to Update and saved together.
        renewal.PaymentTransaction = null!;
        _repository.Update(renewal);
        _memberRepository.Update(renewal.Member);

        await _unitOfWork.SaveChangesAsync();

        var result = await GetRenewalByIdAsync(renewal.Id);
        return result ?? renewal.ToDto();
    }

    public async Task<bool> RejectRenewalAsync(Guid id, Guid paymentTransactionId, string reason)
    {
        var renewal = await _repository.GetMembershipRenewalByIdAsync(id);

        if (renewal == null) throw new ArgumentException("Membership Renewal not found");

        if (renewal.PaymentTransaction == null || renewal.PaymentTransaction.Id != paymentTransactionId)
        {
            throw new InvalidOperationException("Renewal payment not found.");
        }

        if (renewal.PaymentTransaction.Status != PaymentStatus.Pending)
        {
            throw new InvalidOperationException("Renewal is not in pending state.");
        }

        // A rejected renewal is soft-deleted after its payment is rejected. The method either
        // returns true or throws; it never returns false.
        await _paymentTransactionService.RejectAsync(renewal.PaymentTransaction.Id, reason);

        renewal.PaymentTransaction = null!;
       
        _repository.SoftDelete(renewal);
        await _unitOfWork.SaveChangesAsync();
        return true;
    }

    public async Task<PagedResult<MembershipRenewalDto>> GetPendingRenewalsAsync(QueryParameters filter)
    {
        // The indexer replaces any "status" filter the caller supplied, as label printing does.
        filter.Filters["status"] = "Pending";
        var paged = await _repository.GetMembershipRenewalsPagedAsync(filter);

        return paged.Map(m => m.ToDto());
    }

    public async Task<bool> DeleteRenewalAsync(Guid id)
    {
        var renewal = await _repository.FirstOrDefaultAsync(x => x.Id == id);
        if (renewal is null) return false;

        _repository.SoftDelete(renewal);
        await _unitOfWork.SaveChangesAsync();

        // The payment is deleted through its service only after the renewal's soft delete has been
        // saved.
        await _paymentTransactionService.DeleteAsync(renewal.PaymentTransaction.Id);

        return true;
    }

    /// <summary>
    /// When id is given, that renewal is excluded from the check so it is not counted as its own
    /// duplicate. CreateRenewalAsync calls this without an id.
    /// </summary>
    private async Task<bool> ExistDuplicateRenewalForMemberInYear(Guid memberId, DateTime previousExpiry, Guid? id = null)
    {
        if (id.HasValue)
        {
            return await _repository.ExistsAsync(x => x.Id != id && x.MemberId == memberId && (x.PreviousExpiryDate.Year == previousExpiry.Year));
        }

        return await _repository.ExistsAsync(x => x.MemberId == memberId && (x.PreviousExpiryDate.Year == previousExpiry.Year));
    }
}
