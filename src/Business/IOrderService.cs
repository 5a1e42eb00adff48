/*
 * Contract for the order operations of one application: paged lists of orders and of all payments,
 * payment lookups under one order form, field-wise patches of an order or its payments, deletion
 * and bulk creation. Each call that changes data also takes an Actor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseOrderService.Business;

public interface IOrderService
{
    Task<Pagination<OrderGroup>> GetAllAsync(Guid applicationId, BaseOrderQueryModel model);
    Task<List<OrderPayment>> GetOrderPaymentsAsync(Guid applicationId, Guid orderId, Guid orderFormId);
    Task<OrderPayment> FindOrderPaymentAsync(Guid applicationId, Guid orderId, Guid orderFormId, Guid id);
    Task<OrderGroup> PatchUpdateAsync(Guid applicationId, OrderPatchRequestModel model, Actor actor);
    Task<List<OrderPayment>> PatchUpdateOrderPaymentsByOrderAsync(Guid applicationId, Guid orderId, IEnumerable<BaseOrderPaymentPatchUpdateModel> models, Actor actor);
    Task<OrderGroup> DeleteAsync(Guid applicationId, Guid id, Actor actor);
    Task<List<OrderGroup>> SaveOrderDetailAsync(Guid applicationId, List<OrderGroup> models, Actor actor);
    Task<Pagination<OrderPayment>> GetAllPaymentsAsync(Guid applicationId, BaseOrderPaymentQueryModel query);
}
