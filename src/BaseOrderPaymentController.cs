/*
 * Serves a paged, filtered list of order payments under the versioned payments route and hands the
 * query to the order service. The action runs inside the base controller's ExecuteFunction, which
 * passes in the user and an optional application id.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.BaseOrderService.Business;
using Newtonsoft.Json;


namespace GALREVAN.BaseOrder.Apis
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/payments")]
    [ApiController]
    public class BaseOrderPaymentController : ApiControllerBase
    {
        private readonly IOrderService _orderService;

        public BaseOrderPaymentController(
            IOrderService orderService,
            ILogger<BaseOrderPaymentController> logger
        ) : base(logger)
        {

            _orderService = orderService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(ResponsePagination<OrderPayment>), 200)]
        public async Task<IActionResult> GetAllPaymentsAsync(
            [FromQuery] StatusEnum? statusObj,
            [FromQuery] int page = 1,
            [FromQuery] int size = 20,
            [FromQuery] string sort = "",
            [FromQuery] string filter = "{ }"
        ) => await ExecuteFunction<Pagination<OrderPayment>>(async (user, appId) =>
        {
            // There is no parent override here: the supplied application id wins, otherwise the
            // user's own is used.
            var applicationId = appId ?? user.ApplicationId;

            // The JSON filter is parsed first, and sort, paging and application id from the query
            // string then overwrite it. A status inside the filter is kept unless statusObj is
            // supplied.
            var query = JsonConvert.DeserializeObject<BaseOrderPaymentQueryModel>(filter);
            query.Sort = sort;
            query.PageSize = size;
            query.CurrentPage = page;
            query.ApplicationId = applicationId;
            if (statusObj.HasValue)
            {
                query.StatusObj = statusObj;
            }

            var response = await _orderService.GetAllPaymentsAsync(applicationId, query);
            return response;
        });

    }
}
