// Stand-in for the OData client library: one call of a service operation with its parameters.
using System;
using System.Globalization;
using System.Text;

namespace ODataClient
{
    public class ODataCall
    {
        private readonly ODataContext context;
        private readonly string operation;
        private readonly StringBuilder query = new StringBuilder();

        internal ODataCall(ODataContext context, string operation)
        {
            this.context = context;
            this.operation = operation;
        }

        public ODataCall WithParameter(string name, object value)
        {
            string literal = value is string ? "'" + ((string)value).Replace("'", "''") + "'" : Convert.ToString(value, CultureInfo.InvariantCulture);
            query.Append(query.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(literal));
            return this;
        }

        public ODataObject Execute()
        {
            return context.Get(operation, query.ToString());
        }
    }
}
