/*
 * Logging contract with one method per severity, each taking a plain message.
 */
namespace Evbetix.Logger
{
    public interface ILog
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }
}
