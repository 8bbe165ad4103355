/*
 * Presents an event as an editable property so the property grid can show and change its handler
 * name. Reads go through the component site's event binding service via
 * B1EventConverter.GetListenerName. Writes bind nothing themselves; they raise
 * EventPropertyChanged with the event name, the component and the new handler name, and the
 * subscriber acts on it. A new B1EventConverter is built from the wrapped descriptor each time
 * Converter is read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    internal class B1EventPropertyDescriptor : PropertyDescriptor
    {
        private EventDescriptor _eventDescriptor;
        public event EventPropertyChangedEventHandler EventPropertyChanged;

        public B1EventPropertyDescriptor(EventDescriptor eventDescriptor) : base(eventDescriptor)
        {
            if (eventDescriptor == null)
            {
                throw new ArgumentNullException("eventDescriptor");
            }
            this._eventDescriptor = eventDescriptor;
        }

        public override bool CanResetValue(object component)
        {
            return true;
        }



        public override Type ComponentType
        {
            get
            {
                return this._eventDescriptor.ComponentType;
            }
        }

        public override TypeConverter Converter
        {
            get
            {
                return new B1EventConverter(this._eventDescriptor);
            }
        }

        public delegate void EventPropertyChangedEventHandler(object sender, B1EventChangedEventArgs e);

        public EventDescriptor InternalEventDescriptor
        {
            get
            {
                return this._eventDescriptor;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public override Type PropertyType
        {
            get
            {
                return this._eventDescriptor.EventType;
            }
        }

        /// <summary>
        /// Sends null through SetValue, so subscribers receive a null handler name.
        /// </summary>
        public override void ResetValue(object component)
        {
            this.SetValue(component, null);
        }

        public override object GetValue(object component)
        {
            // Unsited components and non-components read as null. A sited component whose site has
            // no binding service gets an empty string from GetListenerName.
            if ((component is IComponent) && (((IComponent)component).Site != null))
            {
                var service = ((IComponent)component).Site.GetService(typeof(IEventBindingService)) as IEventBindingService;
                return B1EventConverter.GetListenerName(service,component,this.Name);
            }
            return null;
        }

        public override void SetValue(object component, object value)
        {
            // Without a site or a subscriber, the assignment is dropped. A value that is not a
            // string arrives as a null handler name.
            if (((component is IComponent) && (((IComponent)component).Site != null)) && (this.EventPropertyChanged != null))
            {
                this.EventPropertyChanged(this, new B1EventChangedEventArgs(this.Name, component, value as string));
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            // An empty string from GetValue is not null, so it still reports true.
            if (this.GetValue(component) != null)
            {
                return true;
            }
            return false;
        }
    }
}
