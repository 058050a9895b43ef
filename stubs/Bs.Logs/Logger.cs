// Stand-in for the maker's Bs.Logs library: the logging interface its legacy code writes to, and
// the place the program hands its logger to.
namespace Bs.Logs
{
    public interface ILogger
    {
        void OutMessage(Logger.MessageType messageType, string message);
    }

    public class Logger
    {
        public enum MessageType
        {
            Error,
            Info,
            Warning,
            Success
        }

        /// <summary>
        /// The logger that legacy code writes to; null until the program sets it.
        /// </summary>
        public static ILogger Current { get; set; }

        public static void Out(MessageType messageType, string message) => Current?.OutMessage(messageType, message);
    }
}
