/*
 * Implements the order operations over BaseOrderDbContext and limits every query and lookup by
 * application id. Single reads go through the context's Find methods, which throw keyed
 * exceptions, and then search the auto-included children in memory. Patches change tracked
 * entities, copy only the non-null model fields and save once. Lists build a filtered IQueryable
 * and leave sorting and paging to the query model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseOrderService.Business;

public class OrderService : IOrderService
{
    private readonly BaseOrderDbContext _db;

    public OrderService(BaseOrderDbContext db)
    {
        _db = db;
    }

    public async Task<Pagination<OrderGroup>> GetAllAsync(Guid applicationId, BaseOrderQueryModel model)
    {
        var query = _db.Orders.Where(o => o.ApplicationId == applicationId);
        // The filters combine with AND; each one is applied only when its query field is set.
        if (model.Type != null)
        {
            query = query.Where(o => o.Type == model.Type);
        }
        if (model.StatusObj.HasValue)
        {
            query = query.Where(o => o.Status == model.StatusObj);
        }
        // A null or empty WorkflowStates list means no filter. Otherwise an order matches when its
        // state equals any listed value, so draft and paid together keep both kinds.
        if (model.WorkflowStates?.Count > 0)
        {
            query = query.Where(o => model.WorkflowStates.Contains(o.WorkflowState));
        }

        return await model.ToPaginationAsync(query);
    }

    /// <summary>
    /// Returns the form's own tracked Payments list, that is, all of its payments with no paging.
    /// </summary>
    public async Task<List<OrderPayment>> GetOrderPaymentsAsync(Guid applicationId, Guid orderId, Guid orderFormId) =>
        (await _db.FindOrderFormAsync(applicationId, orderId, orderFormId)).Payments;

    public async Task<OrderPayment> FindOrderPaymentAsync(Guid applicationId, Guid orderId, Guid orderFormId, Guid id) =>
        (await GetOrderPaymentsAsync(applicationId, orderId, orderFormId)).FirstOrDefault(p => p.Id == id)
        ?? throw new Exception("paymentNotFound");

    public async Task<OrderGroup> PatchUpdateAsync(Guid applicationId, OrderPatchRequestModel model, Actor actor)
    {
        // model.Id is a non-nullable Guid, so the lookup always matches by id and never by order
        // number.
        var order = await _db.FindOrderAsync(applicationId, model.Id);
        // A null member keeps the stored value, so a patch cannot clear a field; for example,
        // {status: 2} changes Status and leaves WorkflowState as it was.
        order.OrderNumber = model.OrderNumber ?? order.OrderNumber;
        order.Type = model.Type ?? order.Type;
        order.Status = model.Status ?? order.Status;
        order.WorkflowState = model.WorkflowState ?? order.WorkflowState;
        await _db.SaveChangesAsync();
        return order;
    }

    public async Task<List<OrderPayment>> PatchUpdateOrderPaymentsByOrderAsync(Guid applicationId, Guid orderId, IEnumerable<BaseOrderPaymentPatchUpdateModel> models, Actor actor)
    {
        // Payments from all forms of the order are pooled, so a payment id matches whichever form
        // holds it.
        var payments = (await _db.FindOrderAsync(applicationId, orderId)).OrderForms.SelectMany(f => f.Payments).ToList();
        var updated = new List<OrderPayment>();
        foreach (var model in models)
        {
            // An unknown payment id throws before SaveChangesAsync, so none of the batch is
            // stored.
            var payment = payments.FirstOrDefault(p => p.Id == model.PaymentId) ?? throw new Exception("paymentNotFound");
            payment.Amount = model.Amount ?? payment.Amount;
            payment.PaymentMethod = model.PaymentMethod ?? payment.PaymentMethod;
            payment.Status = model.Status ?? payment.Status;
            updated.Add(payment);
        }

        await _db.SaveChangesAsync();
        return updated;
    }

    public async Task<OrderGroup> DeleteAsync(Guid applicationId, Guid id, Actor actor)
    {
        var order = await _db.FindOrderAsync(applicationId, id);
        // The required relationships make EF delete the order's forms, line items and payments
        // along with it.
        _db.Orders.Remove(order);
        await _db.SaveChangesAsync();
        return order;
    }

    public async Task<List<OrderGroup>> SaveOrderDetailAsync(Guid applicationId, List<OrderGroup> models, Actor actor)
    {
        // Any application id sent in the models is overwritten, so the new orders belong to the
        // caller's application.
        models.ForEach(o => o.ApplicationId = applicationId);
        // AddRange walks each graph, so the forms, line items and payments inside the models are
        // inserted too.
        _db.Orders.AddRange(models);
        await _db.SaveChangesAsync();
        return models;
    }

    public async Task<Pagination<OrderPayment>> GetAllPaymentsAsync(Guid applicationId, BaseOrderPaymentQueryModel query)
    {
        // Starts from all forms of the application, so payments of every order are listed; no
        // order or form filter applies.
        var payments = _db.OrderForms(applicationId).SelectMany(f => f.Payments);
        if (query.StatusObj.HasValue)
        {
            payments = payments.Where(p => p.Status == query.StatusObj);
        }

        return await query.ToPaginationAsync(payments);
    }
}
