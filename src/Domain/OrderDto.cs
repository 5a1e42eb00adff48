/*
 * The shape returned by the single-order query: the order's own fields plus its forms with their
 * line items and payments.
 */
using System;
using System.Collections.Generic;
using GALREVAN.BaseOrderService.Business;
using GALREVAN.BaseService.Entities.Enums;

namespace GALREVAN.BaseOrder.Domain;

public class OrderDto
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string OrderNumber { get; set; }
    public string Type { get; set; }
    public OrderStatusEnum Status { get; set; }
    public string WorkflowState { get; set; }
    public List<OrderForm> OrderForms { get; set; }
}
