/*
 * Exposes three POST endpoints under api/v1/ai. Each one binds a JSON request body, hands it
 * unchanged to the AI assistant service and passes whatever the service returns to Success. No
 * caller identity is read, and nothing is validated or mapped to an error status here.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    [Route("api/v1/ai")]
    public class AIController : BaseController
    {
        private readonly IAIAssistantService _aiAssistantService;

        public AIController(IAIAssistantService aiAssistantService, ILogger<AIController> logger) 
            : base()
        {
            _aiAssistantService = aiAssistantService;
        }

        /// <summary>
        /// AI 写作助手
        /// </summary>
        [HttpPost("writing-assistant")]
        public async Task<IActionResult> WritingAssistant([FromBody] WritingAssistantRequestDto request)
        {
            // Exceptions thrown by the service are not caught here, so they leave the action
            // unhandled.
            var result = await _aiAssistantService.GetWritingAssistanceAsync(request);
            return Success(result);
        }

        /// <summary>
        /// 情感分析
        /// </summary>
        [HttpPost("sentiment-analysis")]
        public async Task<IActionResult> SentimentAnalysis([FromBody] SentimentAnalysisRequestDto request)
        {
            var result = await _aiAssistantService.AnalyzeSentimentAsync(request);
            return Success(result);
        }

        /// <summary>
        /// 智能未来预测
        /// </summary>
        [HttpPost("future-prediction")]
        public async Task<IActionResult> FuturePrediction([FromBody] FuturePredictionRequestDto request)
        {
            var result = await _aiAssistantService.PredictFutureAsync(request);
            return Success(result);
        }
    }
}
