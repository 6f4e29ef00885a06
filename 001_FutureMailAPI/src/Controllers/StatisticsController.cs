/*
 * Serves GET api/v1/statistics, a second route to the same reply text as the personal-space
 * statistics action. The constructor stores neither injected service, and the action returns a
 * fixed success message.
 */
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Mvc;

namespace FutureMailAPI.Controllers
{
    /// <summary>
    /// 统计控制器
    /// </summary>
    [ApiController]
    [Route("api/v1/statistics")]
    public class StatisticsController : BaseController
    {
        public StatisticsController(IPersonalSpaceService personalSpaceService, ILogger<StatisticsController> logger) : base()
        {
        }

        /// <summary>
        /// 获取统计数据
        /// </summary>
        /// <returns>统计数据</returns>
        [HttpGet]
        public async Task<IActionResult> GetStatistics()
        {
            return CreateSuccessResponse(new { message = "Statistics retrieved successfully" });
        }
    }
}
