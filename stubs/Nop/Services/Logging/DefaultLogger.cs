// Stand-in for nopCommerce's Nop.Services: the platform logger, writing to the Log table.
using Nop.Core.Domain.Logging;
using Nop.Data;

namespace Nop.Services.Logging;

public class DefaultLogger : ILogger
{
    private readonly IRepository<Log> _logRepository;

    public DefaultLogger(IRepository<Log> logRepository)
    {
        _logRepository = logRepository;
    }

    /// <summary>
    /// Every level is enabled here, unlike nopCommerce, which reports Debug as disabled.
    /// </summary>
    public bool IsEnabled(LogLevel level) => true;

    public Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "")
    {
        return _logRepository.InsertAsync(new Log
        {
            LogLevelId = (int)logLevel,
            ShortMessage = shortMessage,
            FullMessage = fullMessage,
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    public Task InformationAsync(string message, Exception exception = null)
    {
        return InsertLogAsync(LogLevel.Information, message, exception?.ToString() ?? string.Empty);
    }

    public Task ErrorAsync(string message, Exception exception = null)
    {
        return InsertLogAsync(LogLevel.Error, message, exception?.ToString() ?? string.Empty);
    }
}
