/*
 * Records members' payment transactions and moves them through update, approval, rejection and
 * deletion. Each write builds or loads a PaymentTransaction and changes it through its own
 * methods. It then stages the transaction in the payment repository and commits with one
 * SaveChangesAsync call on the unit of work. Approval is the only path that uses the receipt
 * repository: the receipt comes from the transaction's Approve method and is staged beside the
 * updated transaction. An unknown id gives null in GetByIdAsync, but every write that takes an
 * existing id throws KeyNotFoundException.
 */
using MembershipPortal.Application.DTOs;
using MembershipPortal.Application.Extensions;
using MembershipPortal.Application.Interfaces;
using MembershipPortal.Application.Interfaces.Persistence;
using MembershipPortal.Domain.Entities;

namespace MembershipPortal.Application.Services;

public class PaymentTransactionService : IPaymentTransactionService
{
    private readonly IRepository<PaymentTransaction, Guid> _paymentRepository;
    /// <summary>
    /// ApproveAsync is the only method that writes to this repository.
    /// </summary>
    private readonly IRepository<PaymentReceipt, Guid> _receiptRepository;
    private readonly IUnitOfWork _unitOfWork;

    public PaymentTransactionService(
        IRepository<PaymentTransaction, Guid> paymentRepository,
        IRepository<PaymentReceipt, Guid> receiptRepository,
        IUnitOfWork unitOfWork)
    {
        _paymentRepository = paymentRepository;
        _receiptRepository = receiptRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<PaymentTransactionDetailDto?> GetByIdAsync(Guid id)
    {
        var payment = await _paymentRepository.GetByIdAsync(id);

        return payment?.ToDetailDto();
    }

    public async Task<PaymentTransactionDto> CreateAsync(Guid memberId, Guid? renewalId, CreatePaymentTransactionDto request, Guid processedById)
    {
        var paymentTransaction = new PaymentTransaction(
            memberId,
            request.Amount,
            request.PaymentMethod,
            processedById);

        if (request.PaymentDate.HasValue)
        {
            // SpecifyKind keeps the clock value but marks it Unspecified, so a UTC or local tag
            // from the request is dropped without shifting the time. When the request has no date,
            // no date is set here.
            paymentTransaction.SetPaymentDate(DateTime.SpecifyKind(request.PaymentDate.Value, DateTimeKind.Unspecified));
        }

        if (renewalId.HasValue)
        {
            // The renewal id comes as its own argument, not from the request, and is applied only
            // when one is passed.
            paymentTransaction.SetRenewal(renewalId.Value);
        }

        // The reference and cheque number are passed on whether or not they are null.
        paymentTransaction.SetTransactionReference(request.TransactionReference);
        paymentTransaction.SetCtsChequeNo(request.CtsChequeNo);

        await _paymentRepository.AddAsync(paymentTransaction);
        await _unitOfWork.SaveChangesAsync();

        return paymentTransaction.ToDto();
    }

    public async Task<PaymentTransactionDto> UpdateAsync(
        Guid id,
        UpdatePaymentTransactionDto dto)
    {
        // The ProcessedBy navigation is loaded together with the transaction, unlike in the other
        // lookups in this class.
        var paymentTransaction = await _paymentRepository.GetByIdWithIncludesAsync(id, p => p.ProcessedBy);

        if (paymentTransaction == null)
            throw new KeyNotFoundException($"PaymentTransaction {id} not found");

        // Member, processor and renewal stay as created. Only amount, method, date, reference and
        // cheque number can change here.
        paymentTransaction.SetAmount(dto.Amount);
        paymentTransaction.SetPaymentMethod(dto.PaymentMethod);

        // A missing date leaves the stored one in place, while the reference and cheque number
        // below are overwritten even with null.
        if (dto.PaymentDate.HasValue)
            paymentTransaction.SetPaymentDate(DateTime.SpecifyKind(dto.PaymentDate.Value, DateTimeKind.Unspecified));

        paymentTransaction.SetTransactionReference(dto.TransactionReference);
        paymentTransaction.SetCtsChequeNo(dto.CtsChequeNo);

        _paymentRepository.Update(paymentTransaction);
        await _unitOfWork.SaveChangesAsync();

        return paymentTransaction.ToDto();
    }

    public async Task ApproveAsync(Guid id, Guid approvedById)
    {
        var paymentTransaction = await _paymentRepository.GetByIdAsync(id);

        if (paymentTransaction == null)
            throw new KeyNotFoundException($"PaymentTransaction {id} not found");

        // Approve changes the transaction and also returns a new receipt. The receipt must be
        // staged before the save, or it is never stored.
        var receipt = paymentTransaction.Approve(approvedById);

        _paymentRepository.Update(paymentTransaction);
        await _receiptRepository.AddAsync(receipt);

        // The transaction update and the receipt insert go out in this same SaveChangesAsync call.
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task RejectAsync(Guid id, string reason)
    {
        var paymentTransaction = await _paymentRepository.GetByIdAsync(id);

        if (paymentTransaction == null)
            throw new KeyNotFoundException($"PaymentTransaction {id} not found");

        // Rejection creates no receipt, so only the payment repository is touched.
        paymentTransaction.Reject(reason);

        _paymentRepository.Update(paymentTransaction);
        await _unitOfWork.SaveChangesAsync();
    }

    // Returns true if the payment was deleted, else throws an exception.
    public async Task<bool> DeleteAsync(Guid id)
    {
        var paymentTransaction = await _paymentRepository.GetByIdAsync(id);

        if (paymentTransaction == null)
            throw new KeyNotFoundException($"PaymentTransaction {id} not found");

        // Remove only stages the deletion. The row stays until the save below.
        _paymentRepository.Remove(paymentTransaction);

        await _unitOfWork.SaveChangesAsync();

        return true;
    }
}
