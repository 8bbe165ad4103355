// Stand-in for the OData client library: a failed call.
using System;

namespace ODataClient
{
    public class ODataException : Exception
    {
        public ODataException(string message)
            : base(message)
        {
        }

        public ODataException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
