using System;

namespace BELLERIA.Runtime
{
    /// <summary>
    /// The runtime's own error. Codes such as "@1" (the format cannot be read) and "@11" (the
    /// format needs a newer runtime) are the message a caller translates.
    /// </summary>
    public class FlowRunTimeException : Exception
    {
        public FlowRunTimeException(string message) : base(message) { }
        public FlowRunTimeException(string message, Exception inner) : base(message, inner) { }
    }
}
