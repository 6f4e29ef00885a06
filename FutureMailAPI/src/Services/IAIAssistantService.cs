using FutureMailAPI.DTOs;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// AI助手服务接口
    /// </summary>
    public interface IAIAssistantService
    {
        /// <summary>
        /// 获取写作助手建议
        /// </summary>
        /// <param name="request">写作助手请求</param>
        /// <returns>写作助手响应</returns>
        Task<ApiResponse<WritingAssistantResponseDto>> GetWritingAssistanceAsync(WritingAssistantRequestDto request);

        /// <summary>
        /// 情感分析
        /// </summary>
        /// <param name="request">情感分析请求</param>
        /// <returns>情感分析响应</returns>
        Task<ApiResponse<SentimentAnalysisResponseDto>> AnalyzeSentimentAsync(SentimentAnalysisRequestDto request);

        /// <summary>
        /// 未来预测
        /// </summary>
        /// <param name="request">未来预测请求</param>
        /// <returns>未来预测响应</returns>
        Task<ApiResponse<FuturePredictionResponseDto>> PredictFutureAsync(FuturePredictionRequestDto request);
    }
}
