/*
 * A MediatR query that loads one order of an application and maps it to an OrderDto. A missing
 * order surfaces as the orderNotFound exception from the context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GALREVAN.BaseOrderService.Business;
using GALREVAN.Framework.ApiUtils.Authentication;
using MediatR;

namespace GALREVAN.BaseOrder.Domain.Queries;

public class GetOrderQuery : IRequest<OrderDto>
{
    public Actor Actor { get; set; }
    public Guid ApplicationId { get; set; }
    public Guid? OrderId { get; set; }
    public string OrderNumber { get; set; }
}

public class GetOrderQueryHandler : IRequestHandler<GetOrderQuery, OrderDto>
{
    private readonly BaseOrderDbContext _db;

    public GetOrderQueryHandler(BaseOrderDbContext db)
    {
        _db = db;
    }

    public async Task<OrderDto> Handle(GetOrderQuery request, CancellationToken cancellationToken)
    {
        // OrderId takes precedence; OrderNumber is used only when OrderId is null.
        var order = await _db.FindOrderAsync(request.ApplicationId, request.OrderId, request.OrderNumber);
        // OrderForms is the loaded entity list itself, not a copy.
        return new OrderDto
        {
            Id = order.Id,
            ApplicationId = order.ApplicationId,
            OrderNumber = order.OrderNumber,
            Type = order.Type,
            Status = order.Status,
            WorkflowState = order.WorkflowState,
            OrderForms = order.OrderForms
        };
    }
}
