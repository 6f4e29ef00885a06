/*
 * Declares a single asynchronous initialization step with no inputs and no result beyond
 * completion.
 */
using Microsoft.EntityFrameworkCore;
using FutureMailAPI.Data;
using Microsoft.Extensions.Logging;

namespace FutureMailAPI.Services;

public interface IInitializationService
{
    Task InitializeAsync();
}
