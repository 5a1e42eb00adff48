/*
 * Request shapes for line items: a status filter for paged lists, and a patch in which a null
 * member leaves the stored value unchanged.
 */
using System;
using GALREVAN.Framework.Entities.Enums;

namespace GALREVAN.BaseOrderService.Business.Models;

public class BaseOrderLineItemQueryModel : BaseQueryModel
{
    public StatusEnum? StatusObj { get; set; }
}

public class BaseOrderLineItemPatchUpdateModel
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public int? Quantity { get; set; }
    public StatusEnum? Status { get; set; }
}
