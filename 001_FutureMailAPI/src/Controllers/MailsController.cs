/*
 * Serves the mail endpoints under api/v1/mails: sent mail, inbox ("received"), time capsule and
 * send-to-future actions. Each action gets its route, query or body values through ASP.NET Core
 * model binding. Each one replies through the inherited CreateSuccessResponse with a fixed
 * anonymous object holding only a message string, so no request value changes the reply. The
 * constructor receives a mail service and a logger but keeps neither, so the actions share no
 * state and can be called in any order.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Exceptions;
using FutureMailAPI.Models;
using FutureMailAPI.Services;
using FutureMailAPI.Constants;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using System.Text.Json;

namespace FutureMailAPI.Controllers
{
    /// <summary>
    /// With ApiController, a request whose route, query or body values fail binding or validation
    /// gets an automatic 400 response before the action body runs; complex parameters such as the
    /// DTOs are read from the JSON body unless marked otherwise.
    /// </summary>
    [ApiController]
    [Route("api/v1/mails")]
    public class MailsController : BaseController
    {
        /// <summary>
        /// The dependency injection container resolves both arguments, but the constructor only
        /// chains to the parameterless base constructor, so no field holds them.
        /// </summary>
        public MailsController(IMailService mailService, ILogger<MailsController> logger) : base()
        {
        }

        /// <summary>
        /// 创建新邮件
        /// </summary>
        /// <param name="createDto">创建邮件请求</param>
        /// <returns>创建成功的邮件信息</returns>
        [HttpPost]
        public async Task<IActionResult> CreateMail([FromBody] SentMailCreateDto createDto)
        {
            // POST api/v1/mails; whatever body binds to SentMailCreateDto, the reply is the same
            // message naming CreateMailCompat.
            return CreateSuccessResponse(new { message = "Use CreateMailCompat endpoint" });
        }

        /// <summary>
        /// 创建新邮件（兼容App请求）
        /// </summary>
        /// <param name="createDto">创建邮件请求</param>
        /// <returns>创建成功的邮件信息</returns>
        [HttpPost("create")]
        public async Task<IActionResult> CreateMailCompat([FromBody] SentMailCreateCompatDto createDto)
        {
            // POST api/v1/mails/create binds the JSON body to SentMailCreateCompatDto; an
            // unparsable body is rejected with 400 by ApiController before this line runs.
            return CreateSuccessResponse(new { message = "Mail creation endpoint" });
        }

        /// <summary>
        /// 原始请求测试端点
        /// </summary>
        [HttpPost("create-raw")]
        public async Task<IActionResult> CreateMailRaw()
        {
            // No parameter is bound here, so model binding does not read the request body and no
            // body shape can cause a 400.
            return CreateSuccessResponse(new { message = "Raw request endpoint" });
        }

        /// <summary>
        /// 获取邮件详情
        /// </summary>
        /// <param name="mailId">邮件ID</param>
        /// <returns>邮件详情信息</returns>
        [HttpGet("{mailId}")]
        public async Task<IActionResult> GetMail(int mailId)
        {
            // Literal segments take precedence over the {mailId} template, so GET
            // api/v1/mails/received reaches GetReceivedMails and GET api/v1/mails/capsule reaches
            // GetCapsuleMails. A non-integer segment such as "abc" still matches this route but
            // fails int binding, which yields a 400.
            return CreateSuccessResponse(new { message = "Mail details endpoint" });
        }

        /// <summary>
        /// 分页查询发件箱邮件
        /// </summary>
        /// <param name="queryDto">查询请求参数</param>
        /// <returns>分页邮件列表</returns>
        [HttpGet]
        public async Task<IActionResult> GetMails([FromQuery] MailListQueryDto queryDto)
        {
            // Query string keys map onto MailListQueryDto properties by name, case-insensitively;
            // keys with no matching property are ignored.
            return CreateSuccessResponse(new { message = "Sent mails list endpoint" });
        }

        /// <summary>
        /// 更新邮件
        /// </summary>
        /// <param name="mailId">邮件ID</param>
        /// <param name="updateDto">更新邮件请求</param>
        /// <returns>更新成功的邮件信息</returns>
        [HttpPut("{mailId}")]
        public async Task<IActionResult> UpdateMail(int mailId, [FromBody] SentMailUpdateDto updateDto)
        {
            // mailId comes from the route segment and updateDto from the JSON body; both must bind
            // before this reply is produced.
            return CreateSuccessResponse(new { message = "Mail update endpoint" });
        }

        /// <summary>
        /// 删除邮件
        /// </summary>
        /// <param name="mailId">邮件ID</param>
        /// <returns>删除操作结果</returns>
        [HttpDelete("{mailId}")]
        public async Task<IActionResult> DeleteMail(int mailId)
        {
            return CreateSuccessResponse(new { message = "Mail deletion endpoint" });
        }

        /// <summary>
        /// 分页查询收件箱邮件
        /// </summary>
        /// <param name="queryDto">查询请求参数</param>
        /// <returns>分页邮件列表</returns>
        [HttpGet("received")]
        public async Task<IActionResult> GetReceivedMails([FromQuery] MailListQueryDto queryDto)
        {
            // Shares MailListQueryDto with GetMails, so the same query keys are accepted on both
            // list routes.
            return CreateSuccessResponse(new { message = "Received mails list endpoint" });
        }

        /// <summary>
        /// 获取收件箱邮件详情
        /// </summary>
        /// <param name="id">邮件ID</param>
        /// <returns>邮件详情信息</returns>
        [HttpGet("received/{id}")]
        public async Task<IActionResult> GetReceivedMail(int id)
        {
            // The parameter name id must match the {id} token for the route value to bind.
            return CreateSuccessResponse(new { message = "Received mail details endpoint" });
        }

        /// <summary>
        /// 标记收件箱邮件为已读
        /// </summary>
        /// <param name="id">邮件ID</param>
        /// <returns>操作结果</returns>
        [HttpPost("received/{id}/mark-read")]
        public async Task<IActionResult> MarkReceivedMailAsRead(int id)
        {
            return CreateSuccessResponse(new { message = "Mail marked as read" });
        }

        /// <summary>
        /// 撤回邮件
        /// </summary>
        /// <param name="mailId">邮件ID</param>
        /// <returns>操作结果</returns>
        [HttpPost("{mailId}/revoke")]
        public async Task<IActionResult> RevokeMail(int mailId)
        {
            // For api/v1/mails/capsule/5/revoke, the literal "capsule" segment makes
            // RevokeCapsuleMail win over this {mailId}/revoke template.
            return CreateSuccessResponse(new { message = "Mail revoked" });
        }

        /// <summary>
        /// 保存到时光匣
        /// </summary>
        /// <param name="dto">保存请求</param>
        /// <returns>操作结果</returns>
        [HttpPost("capsule")]
        public async Task<IActionResult> SaveToCapsule([FromBody] SaveToCapsuleDto dto)
        {
            return CreateSuccessResponse(new { message = "Saved to capsule successfully" });
        }

        /// <summary>
        /// 获取时光匣邮件
        /// </summary>
        /// <param name="pageIndex">当前页（从1开始）</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="status">状态筛选</param>
        /// <param name="recipientType">类型筛选</param>
        /// <param name="keyword">标题/内容搜索</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>分页时光邮件列表</returns>
        [HttpGet("capsule")]
        public async Task<IActionResult> GetCapsuleMails(
            [FromQuery] int pageIndex = 1,
            [FromQuery] int pageSize = 10,
            [FromQuery] int? status = null,
            [FromQuery] int? recipientType = null,
            [FromQuery] string? keyword = null,
            [FromQuery] DateTime? startDate = null,
            [FromQuery] DateTime? endDate = null)
        {
            // Omitted keys take the defaults: ?pageSize=20&status=2 binds pageIndex 1, pageSize
            // 20, status 2, and null for recipientType, keyword, startDate and endDate. A date
            // value that cannot parse as DateTime fails binding and returns 400.
            return CreateSuccessResponse(new { message = "Capsule mails list endpoint" });
        }

        /// <summary>
        /// 获取时光匣邮件详情
        /// </summary>
        /// <param name="id">邮件ID</param>
        /// <returns>邮件详情信息</returns>
        [HttpGet("capsule/{id}")]
        public async Task<IActionResult> GetCapsuleMail(int id)
        {
            return CreateSuccessResponse(new { message = "Capsule mail details endpoint" });
        }

        /// <summary>
        /// 更新时光匣邮件
        /// </summary>
        /// <param name="id">邮件ID</param>
        /// <param name="dto">更新请求</param>
        /// <returns>更新后的邮件信息</returns>
        [HttpPut("capsule/{id}")]
        public async Task<IActionResult> UpdateCapsuleMail(int id, [FromBody] UpdateCapsuleMailDto dto)
        {
            // id comes from the route and dto from the JSON body; the reply is the same success
            // message for any values.
            return CreateSuccessResponse(new { message = "Capsule mail updated successfully" });
        }

        /// <summary>
        /// 撤回时光匣邮件
        /// </summary>
        /// <param name="id">邮件ID</param>
        /// <returns>操作结果</returns>
        [HttpPost("capsule/{id}/revoke")]
        public async Task<IActionResult> RevokeCapsuleMail(int id)
        {
            return CreateSuccessResponse(new { message = "Capsule mail revoked successfully" });
        }

        /// <summary>
        /// 立即送达
        /// </summary>
        /// <param name="sendToFutureDto">请求参数</param>
        /// <returns>操作结果</returns>
        [HttpPost("send-to-future")]
        public async Task<IActionResult> SendToFuture([FromBody] SendToFutureDto sendToFutureDto)
        {
            // POST api/v1/mails/send-to-future binds SendToFutureDto from the body and returns a
            // fixed success message.
            return CreateSuccessResponse(new { message = "Mail sent to future successfully" });
        }
    }
}
