/*
 * Declares what presenters may ask of a view: show it, close it, mark it busy or disabled, and
 * report messages or errors. It also declares the message and error records passed along. Both the
 * Await handle and the DisableView handle undo their state on Dispose, and the Await token ends
 * when the view closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SimplePacking.View.Base.ErrorHandling;

namespace SimplePacking.View.Base
{
    /// <summary>
    /// What presenters ask of a view.
    /// </summary>
    public interface IViewAsync
    {
        Task ShowAsync();
        void Close();

        /// <summary>
        /// Shows a busy indicator until disposed; its token is cancelled when the view closes.
        /// </summary>
        IAwait Await();

        /// <summary>
        /// Disables input until disposed.
        /// </summary>
        IDisposable DisableView();

        void ShowMessage(MessageInfo messageInfo);
        void ShowError(ErrorInfo errorInfo);
    }

    public interface IAwait : IDisposable
    {
        CancellationToken CancellationToken { get; }
    }

    /// <summary>
    /// The default value is Information, the first member.
    /// </summary>
    public enum MessageType
    {
        Information,
        Warning,
        Error
    }

    public class MessageInfo
    {
        public MessageInfo(string message, string title, MessageType messageType)
        {
            Message = message;
            Title = title;
            MessageType = messageType;
        }

        public string Message { get; }
        public string Title { get; }
        public MessageType MessageType { get; }
    }
}

namespace SimplePacking.View.Base.ErrorHandling
{
    /// <summary>
    /// Unlike MessageType, this has no information level, and its default value is Error.
    /// </summary>
    public enum ErrorSeverity
    {
        Error,
        Warning
    }

    public class ErrorInfo
    {
        public ErrorInfo(string message, string title, ErrorSeverity severity)
        {
            Message = message;
            Title = title;
            Severity = severity;
        }

        public string Message { get; }
        public string Title { get; }
        public ErrorSeverity Severity { get; }
    }
}
