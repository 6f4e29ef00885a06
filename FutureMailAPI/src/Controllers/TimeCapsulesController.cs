/*
 * Exposes time capsule operations over HTTP, and each action hands the actual work to the time
 * capsule service. Actions that take a body first check model state, then read the caller's id and
 * answer 401 when it is not positive, then pass that id with the route or body values to the
 * service. The service's ApiResponse is always the body. Where an action checks Success, false
 * becomes 400, except for fetching one capsule, where it becomes 404. Both list actions return 200
 * without looking at Success, and only the public list skips the id check.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    [Route("api/v1/[controller]")]
    public class TimeCapsulesController : BaseController
    {
        /// <summary>
        /// Shared by every action; each call except the public list gets the caller's id as its
        /// first argument.
        /// </summary>
        private readonly ITimeCapsuleService _timeCapsuleService;
        private readonly ILogger<TimeCapsulesController> _logger;

        public TimeCapsulesController(ITimeCapsuleService timeCapsuleService, ILogger<TimeCapsulesController> logger)
        {
            _timeCapsuleService = timeCapsuleService;
            _logger = logger;
        }

        /// <summary>
        /// 创建时间胶囊
        /// </summary>
        /// <param name="createDto">创建数据</param>
        /// <returns>创建的时间胶囊</returns>
        [HttpPost]
        public async Task<IActionResult> CreateTimeCapsule([FromBody] TimeCapsuleCreateDto createDto)
        {
            // This runs before the id check, so a request with both an invalid body and no valid
            // user gets 400 rather than 401.
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<TimeCapsuleResponseDto>.ErrorResult("输入数据无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<TimeCapsuleResponseDto>.ErrorResult("未授权访问"));
            }

            var result = await _timeCapsuleService.CreateTimeCapsuleAsync(currentUserId, createDto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            // The anonymous object's property must stay named capsuleId to match GetTimeCapsule's
            // parameter, or link generation for the Location header fails. Data is taken as
            // present whenever Success is true. For example, a new capsule with Id 12 yields a
            // link to api/v1/TimeCapsules/12.
            return CreatedAtAction(nameof(GetTimeCapsule), new { capsuleId = result.Data!.Id }, result);
        }

        /// <summary>
        /// 获取时间胶囊详情
        /// </summary>
        /// <param name="capsuleId">时间胶囊ID</param>
        /// <returns>时间胶囊详情</returns>
        [HttpGet("{capsuleId}")]
        public async Task<IActionResult> GetTimeCapsule(int capsuleId)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<TimeCapsuleResponseDto>.ErrorResult("未授权访问"));
            }

            var result = await _timeCapsuleService.GetTimeCapsuleByIdAsync(currentUserId, capsuleId);
            
            if (!result.Success)
            {
                // A failed lookup is reported as 404 here, while the other actions map failure to
                // 400.
                return NotFound(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 获取用户的时间胶囊列表
        /// </summary>
        /// <param name="queryDto">查询参数</param>
        /// <returns>时间胶囊列表</returns>
        [HttpGet]
        public async Task<IActionResult> GetTimeCapsules([FromQuery] TimeCapsuleListQueryDto queryDto)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<PagedResponse<TimeCapsuleResponseDto>>.ErrorResult("未授权访问"));
            }

            var result = await _timeCapsuleService.GetTimeCapsulesAsync(currentUserId, queryDto);
            // Returned with 200 without checking Success, so a failure reported by the service
            // arrives as 200 with Success false in the body.
            return Ok(result);
        }

        /// <summary>
        /// 更新时间胶囊
        /// </summary>
        /// <param name="capsuleId">时间胶囊ID</param>
        /// <param name="updateDto">更新数据</param>
        /// <returns>更新后的时间胶囊</returns>
        [HttpPut("{capsuleId}")]
        public async Task<IActionResult> UpdateTimeCapsule(int capsuleId, [FromBody] TimeCapsuleUpdateDto updateDto)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<TimeCapsuleResponseDto>.ErrorResult("输入数据无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<TimeCapsuleResponseDto>.ErrorResult("未授权访问"));
            }

            // The route's capsuleId and the body travel as separate arguments; the controller
            // reads no id from the body.
            var result = await _timeCapsuleService.UpdateTimeCapsuleAsync(currentUserId, capsuleId, updateDto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 删除时间胶囊
        /// </summary>
        /// <param name="capsuleId">时间胶囊ID</param>
        /// <returns>删除结果</returns>
        [HttpDelete("{capsuleId}")]
        public async Task<IActionResult> DeleteTimeCapsule(int capsuleId)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<bool>.ErrorResult("未授权访问"));
            }

            // The payload is a bool, and failure gives 400.
            var result = await _timeCapsuleService.DeleteTimeCapsuleAsync(currentUserId, capsuleId);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 获取公开时间胶囊列表
        /// </summary>
        /// <param name="queryDto">查询参数</param>
        /// <returns>公开时间胶囊列表</returns>
        [HttpGet("public")]
        [AllowAnonymous]
        public async Task<IActionResult> GetPublicTimeCapsules([FromQuery] TimeCapsuleListQueryDto queryDto)
        {
            // No user id is read here, which lets this run under AllowAnonymous. The literal
            // segment public outranks the {capsuleId} parameter, so api/v1/TimeCapsules/public
            // reaches this action and not GetTimeCapsule.
            var result = await _timeCapsuleService.GetPublicTimeCapsulesAsync(queryDto);
            return Ok(result);
        }

        /// <summary>
        /// 领取公开时间胶囊
        /// </summary>
        /// <param name="capsuleId">时间胶囊ID</param>
        /// <returns>领取结果</returns>
        [HttpPost("public/{capsuleId}/claim")]
        public async Task<IActionResult> ClaimPublicCapsule(int capsuleId)
        {
            // Unlike the public list, claiming needs a positive caller id, because the service is
            // told who is claiming.
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<TimeCapsuleResponseDto>.ErrorResult("未授权访问"));
            }

            var result = await _timeCapsuleService.ClaimPublicCapsuleAsync(currentUserId, capsuleId);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 获取时间胶囊视图
        /// </summary>
        /// <returns>时间胶囊视图</returns>
        [HttpGet("view")]
        public async Task<IActionResult> GetTimeCapsuleView()
        {
            // The literal segment view likewise wins over {capsuleId}; the view is built from the
            // caller's id alone.
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<TimeCapsuleViewResponseDto>.ErrorResult("未授权访问"));
            }

            var result = await _timeCapsuleService.GetTimeCapsuleViewAsync(currentUserId);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 更新时间胶囊个性化样式
        /// </summary>
        /// <param name="capsuleId">时间胶囊ID</param>
        /// <param name="updateDto">样式更新信息</param>
        /// <returns>更新结果</returns>
        [HttpPut("{capsuleId}/style")]
        public async Task<IActionResult> UpdateTimeCapsuleStyle(int capsuleId, [FromBody] TimeCapsuleStyleUpdateDto updateDto)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<TimeCapsuleResponseDto>.ErrorResult("输入数据无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<TimeCapsuleResponseDto>.ErrorResult("未授权访问"));
            }

            // Only the style body and both ids go to the service; failure gives 400.
            var result = await _timeCapsuleService.UpdateTimeCapsuleStyleAsync(currentUserId, capsuleId, updateDto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }
    }
}
