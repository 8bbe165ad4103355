// Stand-in plumbing for Visual Studio's COM objects: exposes a plain object as a shell interface.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudioShell
{
    /// <summary>
    /// Each call on the interface goes to the member of the same name of the plain object
    /// (get_X/set_X to its property X, or to its method X when X takes arguments).
    /// </summary>
    public class ComObject : RealProxy, IRemotingTypeInfo
    {
        private readonly Type m_type;
        private readonly object m_impl;

        private ComObject(Type type, object impl) : base(type)
        {
            m_type = type;
            m_impl = impl;
        }

        public static T Wrap<T>(object impl)
        {
            return (T)new ComObject(typeof(T), impl).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsAssignableFrom(m_type) || fromType.IsInstanceOfType(m_impl);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            string name = call.MethodName;
            string member = name.StartsWith("get_") || name.StartsWith("set_") ? name.Substring(4) : name;
            Type t = m_impl.GetType();
            try
            {
                object result;
                PropertyInfo property = t.GetProperty(member);
                // A method is chosen only by its name and its number of arguments, so among
                // overloads with the same count the first one that GetMethods returns is called,
                // whereas a real COM interface call binds to one exact member.
                MethodInfo method = t.GetMethods().FirstOrDefault(m => (m.Name == member || m.Name == name) && m.GetParameters().Length == args.Length);
                if (property != null && name.StartsWith("get_") && args.Length == 0)
                {
                    result = property.GetValue(m_impl);
                }
                else if (property != null && name.StartsWith("set_") && args.Length == 1)
                {
                    property.SetValue(m_impl, args[0]);
                    result = null;
                }
                else if (method != null)
                {
                    result = method.Invoke(m_impl, args);
                }
                else
                {
                    // A member that the plain object lacks fails only when it is called, with
                    // NotImplementedException.
                    throw new NotImplementedException(m_type.Name + "." + name);
                }
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }
    }
}
