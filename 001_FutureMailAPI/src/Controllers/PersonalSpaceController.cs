/*
 * Serves personal-space reads (timeline, statistics, subscription, profile) under a route built
 * from the class name. Each action replies through the inherited CreateSuccessResponse with a
 * fixed message, so query values do not change the output, and the constructor stores none of its
 * injected services.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Mvc;

namespace FutureMailAPI.Controllers
{
    /// <summary>
    /// 个人空间控制器
    /// </summary>
    [ApiController]
    [Route("api/v1/[controller]")]
    public class PersonalSpaceController : BaseController
    {
        public PersonalSpaceController(IPersonalSpaceService personalSpaceService, ILogger<PersonalSpaceController> logger) : base()
        {
        }

        /// <summary>
        /// 获取时间轴数据
        /// </summary>
        /// <param name="type">时间轴类型（ALL-全部, UPCOMING-即将送达, PAST-已送达）</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>时间轴数据</returns>
        [HttpGet("timeline")]
        public async Task<IActionResult> GetTimeline(
            [FromQuery] TimelineType type = TimelineType.ALL,
            [FromQuery] DateTime? startDate = null,
            [FromQuery] DateTime? endDate = null)
        {
            // type binds from the enum member name, matched case-insensitively, or from its
            // numeric value, and is ALL when omitted. For example, ?type=upcoming binds UPCOMING,
            // while a value matching no member fails binding and returns 400.
            return CreateSuccessResponse(new { message = "Timeline retrieved successfully" });
        }

        /// <summary>
        /// 获取统计数据
        /// </summary>
        /// <returns>统计数据</returns>
        [HttpGet("statistics")]
        public async Task<IActionResult> GetStatistics()
        {
            return CreateSuccessResponse(new { message = "Statistics retrieved successfully" });
        }

        /// <summary>
        /// 获取订阅状态
        /// </summary>
        /// <returns>订阅状态</returns>
        [HttpGet("subscription")]
        public async Task<IActionResult> GetSubscription()
        {
            return CreateSuccessResponse(new { message = "Subscription status retrieved successfully" });
        }

        /// <summary>
        /// 获取用户资料
        /// </summary>
        /// <returns>用户资料</returns>
        [HttpGet("profile")]
        public async Task<IActionResult> GetUserProfile()
        {
            return CreateSuccessResponse(new { message = "User profile retrieved successfully" });
        }
    }
}
