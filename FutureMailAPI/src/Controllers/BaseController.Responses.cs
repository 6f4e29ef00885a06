using FutureMailAPI.DTOs;
using Microsoft.AspNetCore.Mvc;

namespace FutureMailAPI.Controllers
{
    /// <summary>
    /// The response helpers of BaseController; the claim readers stand in BaseController.cs.
    /// </summary>
    public partial class BaseController
    {
        /// <summary>
        /// 200，data 原样作为响应体（服务结果已是 ApiResponse，不再包装）
        /// </summary>
        protected IActionResult Success(object? data)
        {
            return Ok(data);
        }

        protected IActionResult BadRequestResponse(string message)
        {
            return BadRequest(ApiResponse<object>.ErrorResult(message));
        }

        protected IActionResult NotFoundResponse(string message)
        {
            return NotFound(ApiResponse<object>.ErrorResult(message));
        }
    }
}
