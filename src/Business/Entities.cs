/*
 * Entity classes for an order tree: an order group owns forms, and each form owns line items and
 * payments. The collections start empty, so new objects can be filled without null checks. The
 * keys that link children to parents are not properties here; the context's model keeps them.
 */
using System;
using System.Collections.Generic;
using GALREVAN.BaseService.Entities.Enums;
using GALREVAN.Framework.Entities.Enums;

namespace GALREVAN.BaseOrderService.Business;

public class OrderGroup
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string OrderNumber { get; set; }
    public string Type { get; set; }
    public OrderStatusEnum Status { get; set; }
    public string WorkflowState { get; set; }
    public List<OrderForm> OrderForms { get; set; } = new();
}

public class OrderForm
{
    public Guid Id { get; set; }
    public List<OrderLineItem> LineItems { get; set; } = new();
    public List<OrderPayment> Payments { get; set; } = new();
}

public class OrderLineItem
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public int Quantity { get; set; }
    public StatusEnum Status { get; set; }
}

public class OrderPayment
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public string PaymentMethod { get; set; }
    public StatusEnum Status { get; set; }
}
