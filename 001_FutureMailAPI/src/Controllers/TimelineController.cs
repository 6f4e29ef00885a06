/*
 * Serves GET api/v1/timeline, which takes an optional event filter and date range from the query
 * string and answers with an empty 200 OK.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace FutureMailAPI.Controllers;

[ApiController]
[Route("api/v1/timeline")]
public class TimelineController : BaseController
{
    public TimelineController(
        IPersonalSpaceService personalSpaceService,
        ILogger<TimelineController> logger)
    {
    }

    /// <summary>
    /// type defaults to ALL when omitted and binds from an enum name or number. Either date bound
    /// may be left null to leave that side of the range open.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetTimeline(
        [FromQuery] TimelineType type = TimelineType.ALL,
        [FromQuery] DateTime? startDate = null,
        [FromQuery] DateTime? endDate = null)
    {
        return await Task.FromResult<IActionResult>(Ok());
    }
}
