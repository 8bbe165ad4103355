/*
 * Carries the event name, the component and the handler name that
 * B1EventPropertyDescriptor.SetValue raises to EventPropertyChanged subscribers.
 */
using System;

namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    internal class B1EventChangedEventArgs : EventArgs
    {
        public B1EventChangedEventArgs(string eventName, object component, string handlerName)
        {
            EventName = eventName;
            Component = component;
            HandlerName = handlerName;
        }

        public object Component { get; private set; }
        public string EventName { get; private set; }
        public string HandlerName { get; private set; }
    }
}
