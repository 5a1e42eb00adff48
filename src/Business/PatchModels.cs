/*
 * Patch bodies for an order and for its payments. A null member means the stored value is kept,
 * and the ids only select the entity to change.
 */
using System;
using GALREVAN.BaseService.Entities.Enums;
using GALREVAN.Framework.Entities.Enums;

namespace GALREVAN.BaseOrderService.Business;

public class OrderPatchRequestModel
{
    public Guid Id { get; set; }
    public string OrderNumber { get; set; }
    public string Type { get; set; }
    public OrderStatusEnum? Status { get; set; }
    public string WorkflowState { get; set; }
}

public class BaseOrderPaymentPatchUpdateModel
{
    public Guid PaymentId { get; set; }
    public decimal? Amount { get; set; }
    public string PaymentMethod { get; set; }
    public StatusEnum? Status { get; set; }
}
