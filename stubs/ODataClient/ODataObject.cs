// Stand-in for the OData client library: a value that a service operation returned.
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace ODataClient
{
    /// <summary>
    /// Wraps a JSON value: a list (an array, or an object holding "results"), an entity, or a plain value.
    /// </summary>
    public class ODataObject
    {
        private readonly JToken value;

        internal ODataObject(JToken value)
        {
            this.value = value;
        }

        private JArray Items
        {
            get
            {
                JToken items = value is JObject ? value["results"] : value;
                return items as JArray;
            }
        }

        public int Count()
        {
            JArray items = Items;
            if (items != null)
            {
                return items.Count;
            }
            return value == null || value.Type == JTokenType.Null ? 0 : 1;
        }

        public ODataObject Get(int index)
        {
            JArray items = Items;
            if (items == null)
            {
                throw new ODataException("The value is not a list.");
            }
            return new ODataObject(items[index]);
        }

        public ODataObject GetProperty(string name)
        {
            JObject entity = value as JObject;
            if (entity == null || entity[name] == null)
            {
                throw new ODataException("The value has no property " + name + ".");
            }
            return new ODataObject(entity[name]);
        }

        public int ToInt()
        {
            return Convert.ToInt32(((JValue)value).Value, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            JValue plain = value as JValue;
            if (plain != null)
            {
                return Convert.ToString(plain.Value, CultureInfo.InvariantCulture);
            }
            return value == null ? string.Empty : value.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
