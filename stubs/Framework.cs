// Stand-in for the maker's shared GALREVAN.Framework libraries, which can't be had: only the members this
// project calls. The sign-in is a stand-in too: the caller is read from the request headers X-User-Id and
// X-Application-Id, and the optional X-App-Id is the application id handed to the function.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.ApiUtils.Responses;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace GALREVAN.Framework.ApiUtils.Authentication
{
    public class Actor
    {
        public Guid UserId { get; set; }
        public Guid ApplicationId { get; set; }
    }
}

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    public abstract class ApiControllerBase : ControllerBase
    {
        private readonly ILogger _logger;

        protected ApiControllerBase(ILogger logger)
        {
            _logger = logger;
        }

        protected async Task<IActionResult> ExecuteFunction<T>(Func<Actor, Guid?, Task<T>> function)
        {
            if (!Guid.TryParse(Request.Headers["X-User-Id"], out var userId))
            {
                return Unauthorized();
            }

            Guid.TryParse(Request.Headers["X-Application-Id"], out var applicationId);
            Guid? appId = Guid.TryParse(Request.Headers["X-App-Id"], out var headerAppId) ? headerAppId : null;

            try
            {
                var result = await function(new Actor { UserId = userId, ApplicationId = applicationId }, appId);
                return Ok(new ResponseObject<T> { Data = result });
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, exception.Message);
                return BadRequest(new ResponseObject<T> { Message = exception.Message });
            }
        }
    }
}

namespace GALREVAN.Framework.ApiUtils.Responses
{
    public class ResponseObject<T>
    {
        public T Data { get; set; }
        public string Message { get; set; }
    }

    public class ResponseList<T> : ResponseObject<List<T>>
    {
    }

    public class ResponsePagination<T> : ResponseObject<GALREVAN.Framework.Common.Pagination<T>>
    {
    }
}

namespace GALREVAN.Framework.Common
{
    public class Pagination<T>
    {
        public List<T> Items { get; set; }
        public int TotalCount { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Enums
{
    public enum StatusEnum
    {
        Active,
        Inactive
    }
}

namespace GALREVAN.Framework.Logging
{
    public interface ILoggingService
    {
    }

    public class LoggingService : ILoggingService
    {
    }
}
