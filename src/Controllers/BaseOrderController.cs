/*
 * Exposes a versioned HTTP API for orders and their payments. Every action runs its work inside
 * ExecuteFunction from the base class, which hands it the caller and an optional application id;
 * the action uses that id or, when it is null, the caller's own ApplicationId. Listing, payment
 * reads, patching, deletion and bulk saves go to IOrderService, while single-order lookups and the
 * order and payment save commands are sent through MediatR. Route values and the resolved caller
 * data are written onto the bound command or model after binding, so they replace any matching
 * values sent in the body.
 */
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Common;
using GALREVAN.BaseOrder.Domain;
using GALREVAN.BaseService.Entities.Enums;
using GALREVAN.BaseOrderService.Business;
using GALREVAN.BaseOrder.Domain.Queries;
using System;
using MediatR;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using GALREVAN.BaseService.Entities.Interfaces;

namespace GALREVAN.BaseOrder.Apis.Controllers;

/// <summary>
/// The api-version route token is matched against the declared version 1.0, so requests reach paths
/// such as v1.0/orders.
/// </summary>
[ApiVersion("1.0")]
[Route("v{api-version:apiVersion}/orders")]
[ApiController]
public class BaseOrderController : ApiControllerBase
{
    /// <summary>
    /// Serves listing, payment reads, patch, delete and bulk-save requests.
    /// </summary>
    private readonly IOrderService _orderService;
    /// <summary>
    /// Dispatches the single-order query and the order and payment save commands to their handlers.
    /// </summary>
    private readonly IMediator _mediator;

    public BaseOrderController(
        IOrderService orderService,
        IMediator mediator,
        ILogger<BaseOrderController> logger) : base(logger)
    {
        _orderService = orderService;
        _mediator = mediator;
    }

    /// <summary>
    /// Builds a query model from a JSON filter plus query-string values and returns one page of
    /// orders.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(ResponsePagination<OrderGroup>), 200)]
    public async Task<IActionResult> GetAllAsync(
        [FromQuery] string type,
        [FromQuery] Guid? parentAppId,
        [FromQuery] OrderStatusEnum? statusObj,
        [FromQuery] List<string> workflowState,
        [FromQuery] bool getFullOrderInfo,
        [FromQuery] int page = 1,
        [FromQuery] int size = 20,
        [FromQuery] string sort = "",
        [FromQuery] string filter = "{ }")
    {
        return await ExecuteFunction(async (user, appId) =>
        {
            // A parentAppId in the query string takes precedence over both the supplied
            // application id and the caller's own.
            var usedAppId = appId ?? user.ApplicationId;
            if (parentAppId.HasValue)
            {
                usedAppId = parentAppId.Value;
            }

            // The filter arrives as JSON text and defaults to an empty object, giving a model with
            // default values before the query-string values below are applied.
            BaseOrderQueryModel model = JsonConvert.DeserializeObject<BaseOrderQueryModel>(filter);
            // These assignments always run, so a type, sort, paging, application id or
            // workflow-state value inside the filter JSON is replaced by the query-string value,
            // even when that value is a default.
            model.Type = type;
            model.Sort = sort;
            model.PageSize = size;
            model.CurrentPage = page;
            model.ApplicationId = usedAppId;
            // Repeated workflowState keys in the query string bind into this list.
            model.WorkflowStates = workflowState;
            // Status is applied only when given in the query string, so a status set inside the
            // filter JSON survives when the query string leaves it out.
            if (statusObj != null)
            {
                model.StatusObj = statusObj;
            }

            // The resolved application id is passed both as an argument and inside the model.
            var orders = await _orderService.GetAllAsync(usedAppId, model);

            return orders;
        });
    }

    [HttpGet("{orderId}")]
    [ProducesResponseType(typeof(ResponseObject<OrderDto>), 200)]
    public async Task<IActionResult> GetByIdAsync(
        Guid orderId)
    {
        return await ExecuteFunction(async (actor, appId) =>
        {
            var usedAppId = appId ?? actor.ApplicationId;

            // Looks the order up by its id; the by-number action sends the same query type with
            // OrderNumber set instead.
            var order = await _mediator.Send(new GetOrderQuery
            {
                Actor = actor,
                ApplicationId = usedAppId,
                OrderId = orderId
            });

            return order;
        });
    }

    [HttpGet("by-ordernumber/{orderNumber}")]
    [ProducesResponseType(typeof(ResponseObject<OrderGroup>), 200)]
    public async Task<IActionResult> GetByOrderNumberAsync(
        string orderNumber)
    {
        return await ExecuteFunction(async (actor, appId) =>
        {
            var usedAppId = appId ?? actor.ApplicationId;

            // Only OrderNumber is set here, leaving OrderId at its default.
            var order = await _mediator.Send(new GetOrderQuery
            {
                Actor = actor,
                ApplicationId = usedAppId,
                OrderNumber = orderNumber
            });

            return order;
        });
    }

    [HttpGet("{orderId}/orderforms/{orderFormId}/payments")]
    [ProducesResponseType(typeof(ResponseList<OrderPayment>), 200)]
    public async Task<IActionResult> GetAllOrderPaymentsByOrderAsync(
        [FromRoute] Guid orderId,
        [FromRoute] Guid orderFormId)
    {
        return await ExecuteFunction(async (user, appId) =>
        {
            var usedAppId = appId ?? user.ApplicationId;

            // Payments are scoped by application, order and order form together.
            var orderPayments = await _orderService.GetOrderPaymentsAsync(
                applicationId: usedAppId,
                orderId: orderId,
                orderFormId: orderFormId);

            return orderPayments;
        });
    }

    [HttpGet("{orderId}/orderforms/{orderFormId}/payments/{id}")]
    [ProducesResponseType(typeof(ResponseObject<OrderPayment>), 200)]
    public async Task<IActionResult> GetOrderPaymentsByOrderAsync(
        [FromRoute] Guid orderId,
        [FromRoute] Guid orderFormId,
        [FromRoute] Guid id)
    {
        return await ExecuteFunction(async (user, appId) =>
        {
            var usedAppId = appId ?? user.ApplicationId;

            // One payment, identified by the three route ids under the resolved application.
            var payment = await _orderService.FindOrderPaymentAsync(
                 usedAppId,
                 orderId,
                 orderFormId,
                 id);

            return payment;
        });
    }

    [HttpPost]
    [ProducesResponseType(typeof(ResponseObject<OrderGroup>), 400)]
    [ProducesResponseType(typeof(ResponseObject<OrderGroup>), 200)]
    public async Task<IActionResult> CreateOrder(
        OrderSaveCommand command,
        CancellationToken cancellationToken)
    {
        return await ExecuteFunction(async (actor, applicationId) =>
        {
            // The application id and actor are overwritten on the command, so values sent for them
            // in the body have no effect.
            command.ApplicationId = applicationId ?? actor.ApplicationId;
            command.Actor = actor;

            var response = await _mediator.Send(command, cancellationToken);

            return response;
        });
    }

    [HttpPost("{orderId}/orderforms/{orderFormId}/payments")]
    [ProducesResponseType(typeof(ResponseObject<OrderPayment>), 200)]
    public async Task<IActionResult> CreateOrderPaymentByOrder(
        [FromRoute] Guid orderId,
        [FromRoute] Guid orderFormId,
        OrderPaymentSaveCommand command,
        CancellationToken cancellationToken)
    {
        return await ExecuteFunction(async (actor, applicationId) =>
        {
            // Route ids are copied onto the command after binding and take precedence over ids in
            // the body.
            command.ApplicationId = applicationId ?? actor.ApplicationId;
            command.Actor = actor;
            command.OrderId = orderId;
            command.OrderFormId = orderFormId;

            var payment = await _mediator.Send(command, cancellationToken);

            return payment;
        });
    }

    [HttpPut("{id}")]
    [ProducesResponseType(typeof(ResponseObject<OrderGroup>), 400)]
    [ProducesResponseType(typeof(ResponseObject<OrderGroup>), 200)]
    public async Task<IActionResult> UpdateOrder(
        Guid id,
        [FromBody] OrderSaveCommand command,
        CancellationToken cancellationToken)
    {
        return await ExecuteFunction(async (actor, applicationId) =>
        {
            // Update reuses the create command type; the route id is written onto it, replacing
            // any id in the body.
            command.Id = id;
            command.ApplicationId = applicationId ?? actor.ApplicationId;
            command.Actor = actor;

            var response = await _mediator.Send(command, cancellationToken);

            return response;
        });
    }

    [HttpPut("{orderId}/orderforms/{orderFormId}/payments/{id}")]
    [ProducesResponseType(typeof(ResponseObject<OrderPayment>), 200)]
    public async Task<IActionResult> UpdateOrderPayment(
        [FromRoute] Guid orderId,
        [FromRoute] Guid orderFormId,
        [FromRoute] Guid id,
        OrderPaymentSaveCommand command,
        CancellationToken cancellationToken)
    {
        return await ExecuteFunction(async (actor, applicationId) =>
        {
            command.ApplicationId = applicationId ?? actor.ApplicationId;
            command.Actor = actor;
            command.OrderId = orderId;
            command.OrderFormId = orderFormId;
            // The payment id comes from the route along with the order and order form ids.
            command.PaymentId = id;

            var payment = await _mediator.Send(command, cancellationToken);

            return payment;
        });
    }

    [HttpPatch("{id}")]
    [ProducesResponseType(typeof(ResponseObject<OrderGroup>), 200)]
    public async Task<IActionResult> PatchUpdateOrder(
        Guid id,
        [FromBody] OrderPatchRequestModel model)
    {
        return await ExecuteFunction(async (actor, applicationId) =>
        {
            var usedAppId = applicationId ?? actor.ApplicationId;

            // The route id is written onto the patch model before it is passed with the actor to
            // the service.
            model.Id = id;

            var response = await _orderService.PatchUpdateAsync(usedAppId, model, actor);

            return response;
        });
    }

    /// <summary>
    /// Unlike the other payment routes, this one has no order form segment; the payment is located
    /// by order and payment id only.
    /// </summary>
    [HttpPatch("{orderId}/payments/{id}")]
    [ProducesResponseType(typeof(ResponseObject<OrderPayment>), 200)]
    public async Task<IActionResult> PatchUpdateOrderPaymentByOrder(
        Guid orderId,
        Guid id,
        [FromBody] BaseOrderPaymentPatchUpdateModel model)
    {
        return await ExecuteFunction(async (actor, applicationId) =>
        {
            var usedAppId = applicationId ?? actor.ApplicationId;

            model.PaymentId = id;

            // The service takes a collection of patch models, so the single model is wrapped in a
            // one-element array.
            var payments = await _orderService.PatchUpdateOrderPaymentsByOrderAsync(usedAppId, orderId, new[] { model }, actor);

            return payments;
        });
    }

    [HttpDelete("{id}")]
    [ProducesResponseType(typeof(ResponseObject<OrderGroup>), 200)]
    public async Task<IActionResult> Delete(Guid id)
    {
        return await ExecuteFunction(async (actor, applicationId) =>
        {
            var usedAppId = applicationId ?? actor.ApplicationId;
            // The actor is passed along with the application and order ids.
            var response = await _orderService.DeleteAsync(usedAppId, id, actor);
            return response;
        });
    }

    /// <summary>
    /// Saves a list of orders in one call under the resolved application.
    /// </summary>
    [HttpPost("many")]
    [ProducesResponseType(typeof(ResponseList<OrderGroup>), 200)]
    public async Task<IActionResult> CreateOrders(
        [FromBody] List<OrderGroup> models)
    {
        return await ExecuteFunction(async (actor, applicationId) =>
        {
            var usedAppId = applicationId ?? actor.ApplicationId;
            // The whole list goes to the service unchanged; this action writes no route or caller
            // data onto the individual orders.
            var response = await _orderService.SaveOrderDetailAsync(usedAppId, models, actor);
            return response;
        });
    }
}
