/*
 * A MediatR command and handler that create or overwrite one payment on an order form. Looking up
 * the form first means a wrong application, order or form id throws before anything changes. A
 * null PaymentId adds a new payment; otherwise the existing payment must be found. Every field is
 * written, so any field left unset in the request stores its default.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GALREVAN.BaseOrderService.Business;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Entities.Enums;
using MediatR;

namespace GALREVAN.BaseOrder.Domain;

public class OrderPaymentSaveCommand : IRequest<OrderPayment>
{
    public Guid ApplicationId { get; set; }
    public Actor Actor { get; set; }
    public Guid OrderId { get; set; }
    public Guid OrderFormId { get; set; }
    public Guid? PaymentId { get; set; }
    public decimal Amount { get; set; }
    public string PaymentMethod { get; set; }
    public StatusEnum Status { get; set; }
}

public class OrderPaymentSaveCommandHandler : IRequestHandler<OrderPaymentSaveCommand, OrderPayment>
{
    private readonly BaseOrderDbContext _db;

    public OrderPaymentSaveCommandHandler(BaseOrderDbContext db)
    {
        _db = db;
    }

    public async Task<OrderPayment> Handle(OrderPaymentSaveCommand request, CancellationToken cancellationToken)
    {
        var orderForm = await _db.FindOrderFormAsync(request.ApplicationId, request.OrderId, request.OrderFormId);
        var payment = request.PaymentId.HasValue
            ? orderForm.Payments.FirstOrDefault(p => p.Id == request.PaymentId) ?? throw new Exception("paymentNotFound")
            : new OrderPayment();
        // A new payment is attached to the tracked form, so saving inserts it under that form.
        if (!request.PaymentId.HasValue)
        {
            orderForm.Payments.Add(payment);
        }

        payment.Amount = request.Amount;
        payment.PaymentMethod = request.PaymentMethod;
        payment.Status = request.Status;
        await _db.SaveChangesAsync(cancellationToken);
        return payment;
    }
}
