using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using B1Studio.Designer.Core.Interface;

namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    /// <summary>
    /// Binds the events of a form's models to handler methods of the form's code-behind class,
    /// given as code DOM. The event properties it hands out bind the handler they are set to.
    /// </summary>
    public class B1FormCodeDomEventBindingService : IEventBindingService
    {
        private readonly CodeTypeDeclaration m_formClass;
        private readonly Dictionary<string, string> m_listeners = new Dictionary<string, string>();

        public B1FormCodeDomEventBindingService(CodeTypeDeclaration formClass)
        {
            m_formClass = formClass;
        }

        /// <summary>
        /// The handler bound to a model's event, or null.
        /// </summary>
        public string GetListenerName(IBaseModel model, string eventName)
        {
            string name;
            return model != null && m_listeners.TryGetValue(model.ID + "." + eventName, out name) ? name : null;
        }

        private void OnEventPropertyChanged(object sender, B1EventChangedEventArgs e)
        {
            var model = e.Component as IBaseModel;
            if (model == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(e.HandlerName))
            {
                m_listeners.Remove(model.ID + "." + e.EventName);
            }
            else
            {
                m_listeners[model.ID + "." + e.EventName] = e.HandlerName;
            }
        }

        /// <summary>
        /// The methods of the form class whose parameter types are those of the event's delegate.
        /// </summary>
        public ICollection GetCompatibleMethods(EventDescriptor e)
        {
            var parameters = e.EventType.GetMethod("Invoke").GetParameters().Select(p => p.ParameterType.FullName).ToList();
            return new ArrayList(m_formClass.Members.OfType<CodeMemberMethod>()
                .Where(m => m.Parameters.Cast<CodeParameterDeclarationExpression>().Select(p => p.Type.BaseType).SequenceEqual(parameters))
                .Select(m => m.Name).ToList());
        }

        public string CreateUniqueMethodName(IComponent component, EventDescriptor e)
        {
            return component.Site.Name + "_" + e.Name;
        }

        public EventDescriptor GetEvent(PropertyDescriptor property)
        {
            return (property as B1EventPropertyDescriptor)?.InternalEventDescriptor;
        }

        public PropertyDescriptorCollection GetEventProperties(EventDescriptorCollection events)
        {
            return new PropertyDescriptorCollection(events.Cast<EventDescriptor>().Select(GetEventProperty).ToArray());
        }

        public PropertyDescriptor GetEventProperty(EventDescriptor e)
        {
            var property = new B1EventPropertyDescriptor(e);
            property.EventPropertyChanged += OnEventPropertyChanged;
            return property;
        }

        public bool ShowCode() { return false; }
        public bool ShowCode(int lineNumber) { return false; }
        public bool ShowCode(IComponent component, EventDescriptor e) { return false; }
    }
}
