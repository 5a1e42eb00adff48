/*
 * Exposes order line items under the versioned lineitems route through one paged query and two
 * patch endpoints. Each action runs its body inside the base controller's ExecuteFunction, which
 * passes in the acting user and an optional application id. The body works out the effective
 * application id and hands the work to the line item service, returning its result. The single
 * patch checks that the item exists before patching, while the many endpoint passes the list
 * straight through.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.BaseOrder.Apis.Controllers;
using Newtonsoft.Json;
using System.Collections.Generic;

using GALREVAN.Framework.Logging;

using GALREVAN.BaseOrderService.Business;
using GALREVAN.BaseOrderService.Business.Models;


namespace GALREVAN.BaseOrder.Apis
{
    [Obsolete("Using BaseOrder instead.")]
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/lineitems")]
    [ApiController]
    public class BaseLineItemController : ApiControllerBase
    {
        private readonly IBaseOrderLineItemService _baseOrderLineItemService;
        private readonly ILoggingService _loggingService;

        public BaseLineItemController(
            IBaseOrderLineItemService baseOrderLineItemService,
            ILoggingService loggingService,
            ILogger<BaseOrderController> logger) : base(logger)
        {
            _baseOrderLineItemService = baseOrderLineItemService;
            _loggingService = loggingService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(ResponsePagination<OrderGroup>), 200)]
        public async Task<IActionResult> GetAll(
            [FromQuery] string type,
            [FromQuery] Guid? parentAppId,
            [FromQuery] StatusEnum? statusObj,
            [FromQuery] int page = 1,
            [FromQuery] int size = 20,
            [FromQuery] string sort = "",
            [FromQuery] string filter = "{ }"
        ) => await ExecuteFunction<Pagination<OrderLineItem>>(async (user, appId) =>
        {
            // The application id supplied by ExecuteFunction takes precedence over the user's own,
            // and parentAppId, when given, overrides both; for example, appId null,
            // user.ApplicationId A and parentAppId P gives P.
            var applicationId = appId ?? user.ApplicationId;

            if (parentAppId.HasValue)
            {
                applicationId = parentAppId.Value;
            }

            // The filter must be a JSON object matching the query model, and the default "{ }"
            // gives an empty query. Sort, paging and application id from the query string are
            // written afterwards, so they override any same-named values in the filter.
            var query = JsonConvert.DeserializeObject<BaseOrderLineItemQueryModel>(filter);
            query.Sort = sort;
            query.PageSize = size;
            query.CurrentPage = page;
            query.ApplicationId = applicationId;

            // Status is set only when supplied, so a status given inside the filter survives when
            // the query parameter is absent.
            if (statusObj.HasValue)
                query.StatusObj = statusObj;


            var response = await _baseOrderLineItemService.GetAllAsync(applicationId, query);
            return response;

        });


        [HttpPatch("{id}")]
        [ProducesResponseType(typeof(ResponseObject<OrderGroup>), 200)]
        public async Task<IActionResult> UpdatePatch(
                Guid id,
                [FromBody] BaseOrderLineItemPatchUpdateModel request)
        {
            return await ExecuteFunction(async (actor, applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                // The existence check uses the same appId as the patch, so an item belonging to
                // another application counts as not found and nothing is updated.
                var existingLineItem = await _baseOrderLineItemService.FindAsync(appId, id);
                if (existingLineItem == null)
                {
                    throw new Exception("orderNotFound");
                }

                // The route id overwrites any id in the body. The request is wrapped in a
                // one-element array so that both patch endpoints use the same service call.
                request.Id = id;
                var updateModelArray = new BaseOrderLineItemPatchUpdateModel[] { request };
                var result = await _baseOrderLineItemService.PatchUpdateAsync(appId, updateModelArray, actor.UserId);

                return result;
            });
        }

        [HttpPatch("many")]
        [ProducesResponseType(typeof(ResponseObject<OrderGroup>), 200)]
        public async Task<IActionResult> UpdatePatchMany([FromBody] List<BaseOrderLineItemPatchUpdateModel> request) =>
            await ExecuteFunction(async (actor, applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                // No existence check is made here; the ids come from the body exactly as sent.
                var result = await _baseOrderLineItemService.PatchUpdateAsync(appId, request, actor.UserId);
                return result;
            });



    }
}
