/*
 * Contract for listing, finding and batch-patching line items, with each call limited by an
 * application id; BaseOrderLineItemService implements it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.BaseOrderService.Business.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseOrderService.Business;

public interface IBaseOrderLineItemService
{
    Task<Pagination<OrderLineItem>> GetAllAsync(Guid applicationId, BaseOrderLineItemQueryModel query);
    Task<OrderLineItem> FindAsync(Guid applicationId, Guid id);
    Task<List<OrderLineItem>> PatchUpdateAsync(Guid applicationId, IEnumerable<BaseOrderLineItemPatchUpdateModel> models, Guid userId);
}
