/*
 * Serves the current user's time capsules under api/v1/capsules: a list fetch and a style update.
 * Both are keyed by the user id read from the claims, which is passed on as is, so a caller
 * without a usable claim reaches the service as user 0.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    [Route("api/v1/[controller]")]
    public class CapsulesController : BaseController
    {
        private readonly ITimeCapsuleService _timeCapsuleService;

        public CapsulesController(ITimeCapsuleService timeCapsuleService, ILogger<CapsulesController> logger) 
            : base()
        {
            _timeCapsuleService = timeCapsuleService;
        }

        /// <summary>
        /// 获取当前用户的所有时间胶囊
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetCapsules()
        {
            var userId = GetCurrentUserId();
            // A fresh query DTO is passed, so the list uses only that DTO's defaults and ignores
            // any query string values.
            var capsules = await _timeCapsuleService.GetTimeCapsulesAsync(userId, new TimeCapsuleListQueryDto());
            return Success(capsules);
        }

        /// <summary>
        /// 更新时间胶囊样式
        /// </summary>
        [HttpPut("{capsuleId}/style")]
        public async Task<IActionResult> UpdateCapsuleStyle(int capsuleId, [FromBody] TimeCapsuleStyleUpdateDto updateDto)
        {
            var userId = GetCurrentUserId();
            var result = await _timeCapsuleService.UpdateTimeCapsuleStyleAsync(userId, capsuleId, updateDto);
            
            // A failed result covers every failure the service reports, and all of them map to one
            // generic bad request.
            if (!result.Success)
                return BadRequestResponse("更新时间胶囊样式失败");
            
            // On success the whole result object, not just its data, is handed to Success.
            return Success(result);
        }
    }
}
