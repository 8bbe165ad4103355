using System;

namespace XmlRuleValidator
{
    /// <summary>
    /// Base of the validator's own errors; the loaders and the invoker let it pass unwrapped.
    /// </summary>
    public class ValidatorException : Exception
    {
        public ValidatorException(string message) : base(message) { }
        public ValidatorException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>A rule that fails its schema, or calls a function that cannot be invoked.</summary>
    public class InvalidRuleException : ValidatorException
    {
        public InvalidRuleException(string message) : base(message) { }
        public InvalidRuleException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>A rule file or configuration whose content lacks what the loader needs.</summary>
    public class InvalidContentException : ValidatorException
    {
        public InvalidContentException(string message) : base(message) { }
        public InvalidContentException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// An error raised inside an invoked function that is to reach the caller as it is, not
    /// wrapped by the loaders or the invoker.
    /// </summary>
    public class InnerException : Exception
    {
        public InnerException(string message) : base(message) { }
        public InnerException(string message, Exception inner) : base(message, inner) { }
    }
}
