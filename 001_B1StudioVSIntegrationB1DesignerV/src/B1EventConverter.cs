/*
 * Converts event-handler names for the property grid and supplies the handler methods it offers
 * for one event. GetStandardValues asks the designer's IEventBindingService for methods compatible
 * with the stored event descriptor. If the listener currently bound to the component is among
 * them, only that name is offered. Strings pass through unchanged, except that an empty string
 * becomes null on the way in and null becomes an empty string on the way out.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using B1Studio.Designer.Core.Interface;


namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    internal class B1EventConverter : TypeConverter
    {
        private readonly EventDescriptor _evt;

        internal B1EventConverter(EventDescriptor evt)
        {
            _evt = evt;
        }

        /// <summary>
        /// Only a B1FormCodeDomEventBindingService can report a bound listener. It receives model
        /// as IBaseModel, which is null for other model types. A null model or any other service
        /// type gives an empty string instead of null.
        /// </summary>
        public static string GetListenerName(IEventBindingService service, object model, string eventName)
        {
            if (model != null && service is B1FormCodeDomEventBindingService)
            {
                var srvice = service as B1FormCodeDomEventBindingService;
                string name = null;
                if (srvice != null)
                {
                    name = srvice.GetListenerName(model as IBaseModel,eventName);
                }
                return name;
            }
            return string.Empty;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            string[] strArray = null;
            if (context != null)
            {
                var service = (IEventBindingService)context.GetService(typeof(IEventBindingService));
                if (service != null)
                {
                    string listenerName = GetListenerName(service, context.Instance, context.PropertyDescriptor.Name);
                    // The compatible methods are copied from the returned ArrayList into a string
                    // array, and the loop looks for the bound listener name in it.
                    strArray = ((ArrayList)service.GetCompatibleMethods(_evt)).ToArray(typeof(string)) as string[];
                    foreach (string str2 in strArray)
                    {
                        if (str2 == listenerName)
                        {
                            // With methods OnClick and OnLoad and OnClick bound, the list shrinks
                            // to just OnClick.
                            var strings=new[]{listenerName};
                            return new StandardValuesCollection(strings);
                        }
                    }
                }
            }
            // strArray is still null here when there is no context or no binding service;
            // otherwise it is the full compatible list because no entry matched the listener name.
            return new StandardValuesCollection(strArray);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
        {
            return (sourceType == typeof(string)) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
        {
            return (destinationType == typeof(string)) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value != null)
            {
                string strA = value as string;
                if (strA == null)
                {
                    return base.ConvertFrom(context, culture, value);
                }
                // An empty entry clears the handler: null is what SetValue then passes on as the
                // handler name.
                if (strA.Length == 0)
                {
                    return null;
                }
            }
            return value;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
        {
            if (destinationType != typeof(string))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
            if (value == null)
            {
                return string.Empty;
            }
            return value;
        }

        /// <summary>
        /// Non-exclusive, so the grid also accepts a typed name that is not in the list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }



}
