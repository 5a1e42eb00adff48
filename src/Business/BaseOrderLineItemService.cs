/*
 * Reads and patches the line items of one application, reaching them through
 * BaseOrderDbContext.OrderForms so that every query stays inside that application's orders.
 * Listing applies an optional status filter and leaves sorting and paging to the query model.
 * Patching loads all requested items in one query, overwrites only the fields each model sets, and
 * saves once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.BaseOrderService.Business.Models;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseOrderService.Business;

public class BaseOrderLineItemService : IBaseOrderLineItemService
{
    private readonly BaseOrderDbContext _db;

    public BaseOrderLineItemService(BaseOrderDbContext db)
    {
        _db = db;
    }

    private IQueryable<OrderLineItem> LineItems(Guid applicationId) =>
        _db.OrderForms(applicationId).SelectMany(f => f.LineItems);

    public async Task<Pagination<OrderLineItem>> GetAllAsync(Guid applicationId, BaseOrderLineItemQueryModel query)
    {
        var lineItems = LineItems(applicationId);
        if (query.StatusObj.HasValue)
        {
            lineItems = lineItems.Where(l => l.Status == query.StatusObj);
        }

        return await query.ToPaginationAsync(lineItems);
    }

    /// <summary>
    /// Returns null rather than throwing when the application has no line item with this id.
    /// </summary>
    public async Task<OrderLineItem> FindAsync(Guid applicationId, Guid id) =>
        await LineItems(applicationId).FirstOrDefaultAsync(l => l.Id == id);

    public async Task<List<OrderLineItem>> PatchUpdateAsync(Guid applicationId, IEnumerable<BaseOrderLineItemPatchUpdateModel> models, Guid userId)
    {
        // The ids are collected first so that the whole batch is fetched by one query instead of
        // one query per model.
        var ids = models.Select(m => m.Id).ToList();
        var lineItems = await LineItems(applicationId).Where(l => ids.Contains(l.Id)).ToListAsync();
        var updated = new List<OrderLineItem>();
        foreach (var model in models)
        {
            // An unknown id throws before SaveChangesAsync, so nothing from the batch is saved. A
            // duplicate id applies its models in turn to the same item, and that item appears
            // twice in the result.
            var lineItem = lineItems.FirstOrDefault(l => l.Id == model.Id) ?? throw new Exception("lineItemNotFound");
            // Null fields keep the stored value; a model that sets only Quantity = 7 leaves Code
            // and Status as they were.
            lineItem.Code = model.Code ?? lineItem.Code;
            lineItem.Quantity = model.Quantity ?? lineItem.Quantity;
            lineItem.Status = model.Status ?? lineItem.Status;
            updated.Add(lineItem);
        }

        await _db.SaveChangesAsync();
        return updated;
    }
}
