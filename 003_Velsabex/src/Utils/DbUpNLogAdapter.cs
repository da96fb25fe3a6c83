/*
 * Adapts DbUp's IUpgradeLog output to an NLog logger. The Write methods forward to the matching
 * Log methods. Each Log method passes the format and arguments to NLog only when that level is
 * enabled.
 */
using System;
using DbUp.Engine.Output;
using NLog;

namespace Velsabex.Utils;

public sealed class DbUpNLogAdapter : IUpgradeLog
{
    private readonly NLog.Logger _log;

    public DbUpNLogAdapter(NLog.Logger log)
    {
        // A null logger fails here at construction rather than on the first message.
        _log = log ?? throw new ArgumentNullException(nameof(log));
    }

    public void WriteInformation(string format, params object[] args) => LogInformation(format, args);
    public void WriteWarning(string format, params object[] args) => LogWarning(format, args);
    public void WriteError(string format, params object[] args) => LogError(format, args);
    public void LogTrace(string format, params object[] args)
    {
        if (!_log.IsTraceEnabled)
        {
            return;
        }

        _log.Trace(format, args);
    }

    public void LogDebug(string format, params object[] args)
    {
        if (!_log.IsDebugEnabled)
        {
            return;
        }

        _log.Debug(format, args);
    }

    public void LogInformation(string format, params object[] args)
    {
        if (!_log.IsInfoEnabled)
        {
            return;
        }

        _log.Info(format, args);
    }

    public void LogWarning(string format, params object[] args)
    {
        if (!_log.IsWarnEnabled)
        {
            return;
        }

        _log.Warn(format, args);
    }

    public void LogError(string format, params object[] args)
    {
        if (!_log.IsErrorEnabled)
        {
            return;
        }

        _log.Error(format, args);
    }

    /// <summary>
    /// Attaches the exception to the NLog error event alongside the formatted message.
    /// </summary>
    public void LogError(Exception ex, string format, params object[] args)
    {
        if (!_log.IsErrorEnabled)
        {
            return;
        }

        _log.Error(ex, format, args);
    }
}
