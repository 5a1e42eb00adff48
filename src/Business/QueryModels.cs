/*
 * Query parameters shared by the list endpoints, plus one helper that counts, sorts and pages any
 * IQueryable. The derived models carry the filters that each service applies before it calls the
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using GALREVAN.BaseService.Entities.Enums;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Enums;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseOrderService.Business;

public abstract class BaseQueryModel
{
    public string Sort { get; set; }
    public int PageSize { get; set; }
    public int CurrentPage { get; set; }
    public Guid ApplicationId { get; set; }

    /// <summary>
    /// Counts before paging, so TotalCount is the filtered total. Sort is a Dynamic LINQ expression
    /// such as "orderNumber desc" and defaults to Id. CurrentPage starts at 1: page 2 with size 1
    /// skips 1 item and takes 1. A PageSize of 0 returns no items.
    /// </summary>
    public async Task<Pagination<T>> ToPaginationAsync<T>(IQueryable<T> query)
    {
        var totalCount = await query.CountAsync();
        var items = await query
            .OrderBy(string.IsNullOrWhiteSpace(Sort) ? "Id" : Sort)
            .Skip((CurrentPage - 1) * PageSize)
            .Take(PageSize)
            .ToListAsync();

        return new Pagination<T> { Items = items, TotalCount = totalCount, CurrentPage = CurrentPage, PageSize = PageSize };
    }
}

public class BaseOrderQueryModel : BaseQueryModel
{
    public string Type { get; set; }
    public OrderStatusEnum? StatusObj { get; set; }
    public List<string> WorkflowStates { get; set; }
}

public class BaseOrderPaymentQueryModel : BaseQueryModel
{
    public StatusEnum? StatusObj { get; set; }
}
