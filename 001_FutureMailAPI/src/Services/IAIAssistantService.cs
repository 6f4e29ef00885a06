/*
 * Declares three AI helper operations: writing assistance, sentiment analysis and future
 * prediction. Each takes a request DTO and returns its result wrapped in ApiResponse.
 */
using Microsoft.Extensions.Logging;
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace FutureMailAPI.Services;

public interface IAIAssistantService
{
    Task<ApiResponse<WritingAssistantResponseDto>> GetWritingAssistanceAsync(WritingAssistantRequestDto request);
    Task<ApiResponse<SentimentAnalysisResponseDto>> AnalyzeSentimentAsync(SentimentAnalysisRequestDto request);
    Task<ApiResponse<FuturePredictionResponseDto>> PredictFutureAsync(FuturePredictionRequestDto request);
}
