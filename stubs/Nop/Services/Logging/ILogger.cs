// Stand-in for nopCommerce's Nop.Services: the platform log interface.
using Nop.Core.Domain.Logging;

namespace Nop.Services.Logging;

public interface ILogger
{
    /// <summary>
    /// Gets whether entries of the level are logged.
    /// </summary>
    bool IsEnabled(LogLevel level);

    Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "");

    Task InformationAsync(string message, Exception exception = null);

    Task ErrorAsync(string message, Exception exception = null);
}
