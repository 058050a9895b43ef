/*
 * Passes messages from the Bs.Logs logger interface on to an NLog logger, mapping each Bs.Logs
 * message type to an NLog level.
 */
using NLog;

namespace SimplePacking.Model.Common.Services.Logging;

/// <summary>
/// Адаптер логгера Bs.Logs для NLog.
/// </summary>
internal class BsLogToNLogAdapter : Bs.Logs.ILogger
{
    readonly Logger _nlog;

    public BsLogToNLogAdapter(Logger nlog)
    {
        _nlog = nlog;
    }

    public void OutMessage(Bs.Logs.Logger.MessageType messageType, string message)
    {
        switch (messageType)
        {
            case Bs.Logs.Logger.MessageType.Error:
                _nlog.Error(message);
                break;

            case Bs.Logs.Logger.MessageType.Info:
                _nlog.Info(message);
                break;

            case Bs.Logs.Logger.MessageType.Warning:
                _nlog.Warn(message);
                break;

            // NLog has no Success level, so these messages are written at Trace and appear only
            // when Trace is enabled. A message type outside these four cases is not written.
            case Bs.Logs.Logger.MessageType.Success:
                _nlog.Trace(message);
                break;
        }
    }
}
