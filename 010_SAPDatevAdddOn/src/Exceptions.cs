/*
 * Defines five exception types, each deriving directly from Exception and adding no members of its
 * own. Each has the same four constructors, which pass the message and any inner exception to the
 * base class. Because the types are distinct, a catch clause can pick out one case by type alone.
 */
namespace SAP_Datev_AdddOn
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    internal class DatevMainException : Exception
    {
        /// <summary>
        /// With no message given, Message falls back to the default text supplied by Exception.
        /// </summary>
        public DatevMainException()
        {
        }

        public DatevMainException(string message) : base(message)
        {
        }

        /// <summary>
        /// The inner argument becomes InnerException, so the cause is kept when one failure is
        /// wrapped in another.
        /// </summary>
        public DatevMainException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The serialization runtime calls this when it rebuilds an instance. Being protected, it
        /// is reachable only from that runtime and from subclasses.
        /// </summary>
        protected DatevMainException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    /// <summary>
    /// This has the same constructor set as the class above; only the type differs.
    /// </summary>
    [Serializable]
    internal class DatevRegularException : Exception
    {
        public DatevRegularException()
        {
        }

        public DatevRegularException(string message) : base(message)
        {
        }

        public DatevRegularException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DatevRegularException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    [Serializable]
    internal class DatevMultiAccountException : Exception
    {
        public DatevMultiAccountException()
        {
        }

        public DatevMultiAccountException(string message) : base(message)
        {
        }

        public DatevMultiAccountException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DatevMultiAccountException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    [Serializable]
    internal class DatevZeroAmountException : Exception
    {
        public DatevZeroAmountException()
        {
        }

        public DatevZeroAmountException(string message) : base(message)
        {
        }

        public DatevZeroAmountException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DatevZeroAmountException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    /// <summary>
    /// This follows the same pattern, so any change to one class's constructors should be mirrored
    /// in the other four.
    /// </summary>
    [Serializable]
    internal class DatevReceiptNumbersException : Exception
    {
        public DatevReceiptNumbersException()
        {
        }

        public DatevReceiptNumbersException(string message) : base(message)
        {
        }

        public DatevReceiptNumbersException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DatevReceiptNumbersException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
