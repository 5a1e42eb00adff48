/*
 * A MediatR command that creates an order, or replaces an existing one when Id is set, and writes
 * every field and its forms inside one transaction. The old forms are deleted rather than merged,
 * and the request's forms are added as new rows.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GALREVAN.BaseOrderService.Business;
using GALREVAN.BaseService.Entities.Enums;
using GALREVAN.Framework.ApiUtils.Authentication;
using MediatR;

namespace GALREVAN.BaseOrder.Domain;

public class OrderSaveCommand : IRequest<OrderGroup>
{
    public Guid? Id { get; set; }
    public Guid ApplicationId { get; set; }
    public Actor Actor { get; set; }
    public string OrderNumber { get; set; }
    public string Type { get; set; }
    public OrderStatusEnum Status { get; set; }
    public string WorkflowState { get; set; }
    public List<OrderForm> OrderForms { get; set; }
}

public class OrderSaveCommandHandler : IRequestHandler<OrderSaveCommand, OrderGroup>
{
    private readonly BaseOrderDbContext _db;

    public OrderSaveCommandHandler(BaseOrderDbContext db)
    {
        _db = db;
    }

    public async Task<OrderGroup> Handle(OrderSaveCommand request, CancellationToken cancellationToken)
    {
        // Both saves run inside this transaction; if anything fails before the commit, disposing
        // the transaction rolls back the deletion of the old forms.
        await using var transaction = await _db.Database.BeginTransactionAsync(cancellationToken);
        OrderGroup order;
        if (request.Id.HasValue)
        {
            order = await _db.FindOrderAsync(request.ApplicationId, request.Id);
            // Saving the removal first detaches the old forms, so request forms that reuse their
            // ids can be added without a key clash in the change tracker. The cascade also removes
            // their line items and payments.
            _db.RemoveRange(order.OrderForms);
            await _db.SaveChangesAsync(cancellationToken);
        }
        else
        {
            order = _db.Orders.Add(new OrderGroup { ApplicationId = request.ApplicationId }).Entity;
        }

        order.OrderNumber = request.OrderNumber;
        order.Type = request.Type;
        order.Status = request.Status;
        order.WorkflowState = request.WorkflowState;
        order.OrderForms = request.OrderForms ?? new List<OrderForm>();
        _db.AddRange(order.OrderForms);
        await _db.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        return order;
    }
}
