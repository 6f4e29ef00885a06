/*
 * Exposes the mail endpoints under api/v1/mails: sent mails, the inbox, capsule mails and
 * send-to-future, with each action a thin wrapper over IMailService. Every action resolves the
 * caller through GetCurrentUserId and answers 401 when that yields zero or less; actions with a
 * bound body check ModelState before that. The service returns an ApiResponse whose Success flag
 * the action maps onto an HTTP status, and that same object becomes the response body. The
 * create-raw action instead parses the request body by hand into the compatibility DTO and hands
 * the converted internal DTO to the same CreateMailAsync that the other two create routes use.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Mvc;

namespace FutureMailAPI.Controllers
{
    /// <summary>
    /// 邮件管理控制器
    /// </summary>
    [ApiController]
    [Route("api/v1/mails")]
    public class MailsController : BaseController
    {
        /// <summary>
        /// Injected mail service. Every action delegates its real work here and uses the returned
        /// ApiResponse both to pick the status code and as the body.
        /// </summary>
        private readonly IMailService _mailService;
        /// <summary>
        /// Used only by the two actions that catch exceptions (create-raw and the sent-mail list),
        /// which log the exception before answering 500.
        /// </summary>
        private readonly ILogger<MailsController> _logger;

        public MailsController(IMailService mailService, ILogger<MailsController> logger)
        {
            _mailService = mailService;
            _logger = logger;
        }

        /// <summary>
        /// 创建邮件
        /// </summary>
        /// <param name="createDto">邮件创建数据</param>
        /// <returns>创建的邮件信息</returns>
        [HttpPost]
        public async Task<IActionResult> CreateMail([FromBody] SentMailCreateDto createDto)
        {
            // Rejects bodies that failed binding or validation with 400 before the user id or the
            // service is consulted.
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<SentMailResponseDto>.ErrorResult("输入数据无效"));
            }

            // A user id of zero or below means there is no signed-in user, so the action stops
            // with 401. Because this check comes second, invalid input is reported as 400 even to
            // anonymous callers.
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<SentMailResponseDto>.ErrorResult("未授权访问"));
            }

            var result = await _mailService.CreateMailAsync(currentUserId, createDto);
            
            // Any failure from the service, whatever its cause, is reported as 400, with the
            // service's own response as the body.
            if (!result.Success)
            {
                return BadRequest(result);
            }

            // Answers 201 with a Location header built from GetMail. The key in the anonymous
            // object must stay mailId to match that action's parameter, or link generation fails.
            // result.Data is read without a null check, so this relies on a successful result
            // carrying the created mail.
            return CreatedAtAction(nameof(GetMail), new { mailId = result.Data.Id }, result);
        }

        /// <summary>
        /// 创建邮件 - 兼容旧API方式
        /// </summary>
        /// <param name="createDto">邮件创建数据</param>
        /// <returns>创建的邮件信息</returns>
        [HttpPost("create")]
        public async Task<IActionResult> CreateMailCompat([FromBody] SentMailCreateCompatDto createDto)
        {
            // Same flow as the plain create route, but the body is bound to the compatibility DTO.
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<SentMailResponseDto>.ErrorResult("输入数据无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<SentMailResponseDto>.ErrorResult("未授权访问"));
            }

            // 转换为内部DTO
            var internalDto = createDto.ToInternalDto();
            
            // After ToInternalDto the request follows the plain create route's service call, so
            // every creation rule past this point is shared by both routes.
            var result = await _mailService.CreateMailAsync(currentUserId, internalDto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return CreatedAtAction(nameof(GetMail), new { mailId = result.Data.Id }, result);
        }

        /// <summary>
        /// 创建邮件 - 完全兼容旧API的方式
        /// </summary>
        /// <returns>创建结果</returns>
        [HttpPost("create-raw")]
        public async Task<IActionResult> CreateMailRaw()
        {
            // Any exception below is logged and turned into 500 rather than 400. This includes the
            // JsonException thrown for an empty body or text that is not valid JSON.
            try
            {
                // 读取原始JSON请求数据
                var request = HttpContext.Request;
                // Disposing the reader at the end of the block also disposes the request body
                // stream it wraps.
                using (var reader = new StreamReader(request.Body))
                {
                    var body = await reader.ReadToEndAsync();
                    // System.Text.Json returns each value as a JsonElement, or as null for a JSON
                    // null. JsonElement.ToString yields a string's content without quotes and the
                    // raw JSON text for numbers, booleans, arrays and objects. Keys match
                    // case-sensitively, so only the exact camelCase names below are mapped.
                    var rawMail = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(body);
                    
                    // Reached when the whole body is the JSON literal null.
                    if (rawMail == null)
                    {
                        return BadRequest(ApiResponse<SentMailResponseDto>.ErrorResult("请求数据为空"));
                    }
          
                    // 创建兼容DTO
               var compatDto = new SentMailCreateCompatDto();
                    
                    // 尝试映射字段
                    if (rawMail.ContainsKey("title") && rawMail["title"] != null)
                        compatDto.title = rawMail["title"].ToString() ?? string.Empty;
                    
                    // As with title, a missing key or a JSON null leaves the DTO's default. A
                    // non-string value is stored as its raw JSON text, so 42 becomes "42".
                    if (rawMail.ContainsKey("content") && rawMail["content"] != null)
                        compatDto.content = rawMail["content"].ToString() ?? string.Empty;
                    
                    if (rawMail.ContainsKey("recipientType") && rawMail["recipientType"] != null)
                    {
                        string recipientTypeStr = rawMail["recipientType"].ToString();
                        // Matching ignores case, so "email" and "EMAIL" both parse. Enum.TryParse
                        // also accepts numeric text such as "1". If parsing fails, the field keeps
                        // its default and no 400 is raised.
                        if (Enum.TryParse<RecipientTypeEnum>(recipientTypeStr, true, out var recipientType))
                            compatDto.recipientType = recipientType;
                    }
                    
                    if (rawMail.ContainsKey("recipientEmail") && rawMail["recipientEmail"] != null)
                        compatDto.recipientEmail = rawMail["recipientEmail"].ToString();
                    
                    if (rawMail.ContainsKey("sendTime") && rawMail["sendTime"] != null)
                    {
                        // Parsed with the current culture's rules. Text that cannot be parsed
                        // keeps the default send time and raises no error.
                        if (DateTime.TryParse(rawMail["sendTime"].ToString(), out var sendTime))
                            compatDto.sendTime = sendTime;
                    }
                    
                    if (rawMail.ContainsKey("triggerType") && rawMail["triggerType"] != null)
                    {
                        string triggerTypeStr = rawMail["triggerType"].ToString();
                        // Same case-insensitive parsing as recipientType. Unrecognised text leaves
                        // the trigger type at its default.
                        if (Enum.TryParse<TriggerTypeEnum>(triggerTypeStr, true, out var triggerType))
                            compatDto.triggerType = triggerType;
                    }
                    
                    // Stored as the untouched JsonElement, or null, so any JSON shape is passed on
                    // to ToInternalDto.
                    if (rawMail.ContainsKey("triggerCondition"))
                        compatDto.triggerCondition = rawMail["triggerCondition"];
                    
                    if (rawMail.ContainsKey("attachments"))
                    {
                        // 处理附件列表的转换
                try
                        {
                            // The raw JSON text is parsed again as a list, so an array such as
                            // [1,2] gives two items. An object, most plain strings, or a JSON null
                            // (where ToString on the null value throws) all land in the catch and
                            // give an empty list.
                            compatDto.attachments = System.Text.Json.JsonSerializer.Deserialize<List<object>>(rawMail["attachments"].ToString());
                        }
                        catch
                        {
                            // 如果转换失败，设置为空列表
                            compatDto.attachments = new List<object>();
                        }
                    }
                    
                    // The raw text must be "true" or "false", in any case. A quoted string is
                    // accepted too, since ToString drops the quotes. JSON null keeps the default;
                    // any other value is refused as a bad request.
                    if (rawMail.ContainsKey("isEncrypted") && rawMail["isEncrypted"] != null)
                    {
                        if (!bool.TryParse(rawMail["isEncrypted"].ToString(), out var isEncrypted))
                            return BadRequest(ApiResponse<SentMailResponseDto>.ErrorResult("isEncrypted必须为true或false"));
                        compatDto.isEncrypted = isEncrypted;
                    }
                    
                    // If the key is present with a JSON null, the style falls back to "default".
                    // If the key is absent, the style keeps the DTO's own starting value.
                    if (rawMail.ContainsKey("capsuleStyle"))
                        compatDto.capsuleStyle = rawMail["capsuleStyle"]?.ToString() ?? "default";
                    
                    // The user is checked only after the body has been parsed. An anonymous caller
                    // who sends malformed JSON therefore gets 500, and one who sends a bad
                    // isEncrypted gets 400, before any 401.
                    var currentUserId = GetCurrentUserId();
                    if (currentUserId <= 0)
                    {
                        return Unauthorized(ApiResponse<SentMailResponseDto>.ErrorResult("未授权访问"));
                    }
                    
                    // 转换为内部DTO并创建邮件
                    var internalDto = compatDto.ToInternalDto();
                    // From here on the flow matches the other create routes: a failure gives 400,
                    // and a success gives 201 pointing at GetMail.
                    var result = await _mailService.CreateMailAsync(currentUserId, internalDto);
                    
                    if (!result.Success)
                    {
                        return BadRequest(result);
                    }
                    
                    return CreatedAtAction(nameof(GetMail), new { mailId = result.Data.Id }, result);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged here, and the client receives only a generic message.
                _logger.LogError(ex, "创建邮件时发生错误");
                return StatusCode(500, ApiResponse<SentMailResponseDto>.ErrorResult("服务器内部错误"));
            }
        }

        /// <summary>
        /// 获取邮件详情
        /// </summary>
        /// <param name="mailId">邮件ID</param>
        /// <returns>邮件详情</returns>
        [HttpGet("{mailId}")]
        public async Task<IActionResult> GetMail(int mailId)
        {
            // Fetches one sent mail for the caller by the route id.
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<SentMailResponseDto>.ErrorResult("未授权访问"));
            }

            var result = await _mailService.GetSentMailByIdAsync(currentUserId, mailId);
            
            // Every unsuccessful result becomes 404 here, whereas update and delete answer 400 for
            // the same flag.
            if (!result.Success)
            {
                return NotFound(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 获取邮件列表
        /// </summary>
        /// <param name="queryDto">查询参数</param>
        /// <returns>邮件列表（分页）</returns>
        [HttpGet]
        public async Task<IActionResult> GetMails([FromQuery] MailListQueryDto queryDto)
        {
            // Unlike most actions here, this one catches exceptions from the service and answers
            // 500 after logging. The other actions let exceptions leave unhandled.
            try
            {
                var currentUserId = GetCurrentUserId();
                if (currentUserId <= 0)
                {
                    return Unauthorized(ApiResponse<PagedResponse<SentMailResponseDto>>.ErrorResult("未授权访问"));
                }

                // The query DTO is bound straight from the query string and forwarded as is;
                // paging and filters are interpreted by the service.
                var result = await _mailService.GetSentMailsAsync(currentUserId, queryDto);
                
                if (result.Success)
                {
                    return Ok(result);
                }

                return BadRequest(result);
            }
            catch (Exception ex)
            {
        _logger.LogError(ex, "获取邮件列表时发生错误");
           return StatusCode(500, ApiResponse<PagedResponse<SentMailResponseDto>>.ErrorResult("服务器内部错误"));
            }
        }

        /// <summary>
        /// 更新邮件
        /// </summary>
        /// <param name="mailId">邮件ID</param>
        /// <param name="updateDto">更新数据</param>
        /// <returns>更新后的邮件信息</returns>
        [HttpPut("{mailId}")]
        public async Task<IActionResult> UpdateMail(int mailId, [FromBody] SentMailUpdateDto updateDto)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<SentMailResponseDto>.ErrorResult("输入数据无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<SentMailResponseDto>.ErrorResult("未授权访问"));
            }

            // The route id and the caller's id are passed separately, and the body carries only
            // the changes.
            var result = await _mailService.UpdateMailAsync(currentUserId, mailId, updateDto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 删除邮件
        /// </summary>
        /// <param name="mailId">邮件ID</param>
        /// <returns>删除结果</returns>
        [HttpDelete("{mailId}")]
        public async Task<IActionResult> DeleteMail(int mailId)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<bool>.ErrorResult("未授权访问"));
            }

            // A failure to delete is reported as 400 with the service's response.
            var result = await _mailService.DeleteMailAsync(currentUserId, mailId);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 获取收件箱列表
        /// </summary>
        /// <param name="queryDto">查询参数</param>
        /// <returns>收件箱列表（分页）</returns>
        [HttpGet("received")]
        public async Task<IActionResult> GetReceivedMails([FromQuery] MailListQueryDto queryDto)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<PagedResponse<ReceivedMailResponseDto>>.ErrorResult("未授权访问"));
            }

            var result = await _mailService.GetReceivedMailsAsync(currentUserId, queryDto);
            // The service result is returned with 200 whatever its Success flag, so clients must
            // inspect the body to detect a failure on this route.
            return Ok(result);
        }

        /// <summary>
        /// 获取收件箱邮件详情
        /// </summary>
        /// <param name="id">邮件ID</param>
        /// <returns>邮件详情</returns>
        [HttpGet("received/{id}")]
        public async Task<IActionResult> GetReceivedMail(int id)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<ReceivedMailResponseDto>.ErrorResult("未授权访问"));
            }

            // Inbox detail takes its route parameter as id rather than mailId, and any failure
            // becomes 404.
            var result = await _mailService.GetReceivedMailByIdAsync(currentUserId, id);
            if (!result.Success)
            {
                return NotFound(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 标记收件箱邮件为已读
        /// </summary>
        /// <param name="id">邮件ID</param>
        /// <returns>标记结果</returns>
        [HttpPost("received/{id}/mark-read")]
        public async Task<IActionResult> MarkReceivedMailAsRead(int id)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<bool>.ErrorResult("未授权访问"));
            }

            // Marking as read is a POST with no body; a failure is reported as 400.
            var result = await _mailService.MarkReceivedMailAsReadAsync(currentUserId, id);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 撤回已发送的邮件
        /// </summary>
        /// <param name="mailId">邮件ID</param>
        /// <returns>撤回结果</returns>
        [HttpPost("{mailId}/revoke")]
        public async Task<IActionResult> RevokeMail(int mailId)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<bool>.ErrorResult("未授权访问"));
            }

            // Revocation is left entirely to the service, and a refusal becomes 400.
            var result = await _mailService.RevokeMailAsync(currentUserId, mailId);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        // 胶囊邮件相关接口
        
        /// <summary>
        /// 保存为胶囊邮件（POST /api/v1/mails/capsule）
        /// </summary>
        /// <param name="dto">保存为胶囊邮件的数据</param>
        /// <returns>保存结果</returns>
        [HttpPost("capsule")]
        public async Task<IActionResult> SaveToCapsule([FromBody] SaveToCapsuleDto dto)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<SaveToCapsuleResponseDto>.ErrorResult("请求参数无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<SaveToCapsuleResponseDto>.ErrorResult("未授权访问"));
            }

            var result = await _mailService.SaveToCapsuleAsync(currentUserId, dto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            // The Location header points at GetCapsuleMail, whose route parameter is named id, so
            // the key here is id rather than mailId.
            return CreatedAtAction(nameof(GetCapsuleMail), new { id = result.Data.Id }, result);
        }

        /// <summary>
        /// 获取信匣列表（GET /api/v1/mails/capsule）
        /// </summary>
            /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="status">邮件状态</param>
        /// <param name="recipientType">接收人类型</param>
        /// <param name="keyword">关键词</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>信匣列表</returns>
        [HttpGet("capsule")]
        public async Task<IActionResult> GetCapsuleMails(
            [FromQuery] int pageIndex = 1,
            [FromQuery] int pageSize = 10,
            [FromQuery] int? status = null,
            [FromQuery] int? recipientType = null,
            [FromQuery] string keyword = null,
            [FromQuery] DateTime? startDate = null,
            [FromQuery] DateTime? endDate = null)
        {
            // The separate query parameters are folded into the same MailListQueryDto the other
            // lists use. Parameters that are not sent keep the defaults above: page 1, 10 per page
            // and no filters. Status and recipientType are forwarded as raw integers and are not
            // checked against any enum here.
            var queryDto = new MailListQueryDto
            {
                PageIndex = pageIndex,
                PageSize = pageSize,
                Status = status,
                RecipientType = recipientType,
                Keyword = keyword,
                StartDate = startDate,
                EndDate = endDate
            };
            
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<PagedResponse<CapsuleMailListResponseDto>>.ErrorResult("未授权访问"));
            }

            // A failed capsule list query gives 400, unlike the inbox list, which always answers
            // 200.
            var result = await _mailService.GetCapsuleMailsAsync(currentUserId, queryDto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 获取信匣邮件详情（GET /api/v1/mails/capsule/{id}）
        /// </summary>
        /// <param name="id">胶囊邮件ID</param>
        /// <returns>胶囊邮件详情</returns>
        [HttpGet("capsule/{id}")]
        public async Task<IActionResult> GetCapsuleMail(int id)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<CapsuleMailDetailResponseDto>.ErrorResult("未授权访问"));
            }

            var result = await _mailService.GetCapsuleMailByIdAsync(currentUserId, id);
            
            // A failure to load the capsule mail becomes 404, matching GetMail.
            if (!result.Success)
            {
                return NotFound(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 更新胶囊邮件（PUT /api/v1/mails/capsule/{id}）
        /// </summary>
        /// <param name="id">胶囊邮件ID</param>
        /// <param name="dto">更新胶囊邮件的数据</param>
        /// <returns>更新后的邮件信息</returns>
        [HttpPut("capsule/{id}")]
        public async Task<IActionResult> UpdateCapsuleMail(int id, [FromBody] UpdateCapsuleMailDto dto)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<CapsuleMailDetailResponseDto>.ErrorResult("请求参数无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<CapsuleMailDetailResponseDto>.ErrorResult("未授权访问"));
            }

            // The capsule id comes from the route and the changes come from the body; a failure
            // gives 400.
            var result = await _mailService.UpdateCapsuleMailAsync(currentUserId, id, dto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 撤回已发送的信匣邮件
        /// </summary>
        /// <param name="id">信匣邮件ID</param>
        /// <returns>撤回结果</returns>
        [HttpPost("capsule/{id}/revoke")]
        public async Task<IActionResult> RevokeCapsuleMail(int id)
        {
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<bool>.ErrorResult("未授权访问"));
            }

            // Revokes a capsule mail through its own service method, separate from
            // RevokeMailAsync.
            var result = await _mailService.RevokeCapsuleMailAsync(currentUserId, id);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        // 发送到未来接口
        
        /// <summary>
        /// 发送到未来（POST /api/v1/mails/send-to-future）
        /// </summary>
        /// <param name="sendToFutureDto">发送到未来的数据</param>
        /// <returns>发送结果</returns>
        [HttpPost("send-to-future")]
        public async Task<IActionResult> SendToFuture([FromBody] SendToFutureDto sendToFutureDto)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<SendToFutureResponseDto>.ErrorResult("请求参数无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<SendToFutureResponseDto>.ErrorResult("未授权访问"));
            }

            var result = await _mailService.SendToFutureAsync(currentUserId, sendToFutureDto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            // Success answers 200 rather than 201, and no Location header is produced for the
            // scheduled mail.
            return Ok(result);
        }
    }
}
