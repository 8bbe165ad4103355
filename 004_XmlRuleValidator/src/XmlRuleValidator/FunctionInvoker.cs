/*
 * Calls a named public method of a configured class by reflection, adapting the argument array to
 * the method's parameters. The constructor only stores names. Each Invoke loads the assembly,
 * resolves the type, picks a method by name and argument count, converts the arguments with
 * ConvertParameters, creates a new instance and invokes the method on it. Failures other than
 * ValidatorException and InnerException are reported as InvalidRuleException with the original
 * exception inside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;

namespace XmlRuleValidator
{
    public class FunctionInvoker : IFunctionInvoker
    {
        private string functionStr;
        private string classStr;
        private string namespaceStr;
        private string assemblyStr;

        public FunctionInvoker(string functionName, string functionClass, string functionNamespace, string functionAssembly)
        {
            functionStr = functionName;
            classStr = functionClass;
            namespaceStr = functionNamespace;
            assemblyStr = functionAssembly;            
        }

        #region IFunctionInvoker Members

        #region IFunctionInvoker Members

        /// <summary>
        /// The setter lets one invoker be pointed at another method of the same class between
        /// calls.
        /// </summary>
        public string Function
        {
            get
            {
                return functionStr;
            }

            set
            {
                functionStr = value;
            }
        }

        #endregion


        public object Invoke(object[] args)
        {
            try
            {                
                Assembly ass = null;
                Type type = null;
                string path;  


                #region load assembly

                // try to load assembly file
                if (assemblyStr != string.Empty)
                {
                    // A non-empty assembly name is resolved against the process's current
                    // directory. An empty name means the type lives in this assembly.
                    path = Path.Combine(Environment.CurrentDirectory, assemblyStr);
                    ass = Assembly.LoadFrom(path);
                }
                else
                {
                    ass = Assembly.GetExecutingAssembly();
                }

                #endregion

                // When the type cannot be found, GetType returns null. The following reflection
                // call then throws NullReferenceException, which is reported as
                // InvalidRuleException.
                if (namespaceStr != string.Empty)
                {
                    type = ass.GetType(namespaceStr + "." + classStr);
                }
                else
                {
                    type = ass.GetType(classStr);
                }

                // Takes the first method that reflection lists with this name and a fitting
                // parameter count. When none fits, the message lists the parameter counts of the
                // same-named overloads, ending for example "try 1 or 2 parameters.", or says the
                // function does not exist.
                MethodInfo mi = GetMethod(type, functionStr, args.Length);
                if (mi == null)
                {
                    MethodInfo[] methods = GetMethodsByName(type, functionStr);
                    string message = "";
                    if (methods.Length > 0)
                    {
                        message = string.Format("Function '{0}' with {1} parameter(s) does not exist, ", functionStr, args.Length);
                        string parameterCount = string.Join(" or ", Array.ConvertAll(methods, x => x.GetParameters().Length.ToString()));
                        message = string.Format("{0}, try {1} parameters.", message, parameterCount);
                    }
                    else
                    {
                        message = string.Format("Function {0} does not exist.", functionStr);
                    }
                    throw new InvalidRuleException(message);
                }
                object[] newArgs = ConvertParameters(mi, args);
                // A new instance is created on every call. The type therefore needs a public
                // parameterless constructor even when the method is static, and instance state
                // does not carry over between calls.
                object classInstance = Activator.CreateInstance(type);
                // An exception thrown by the target method arrives wrapped in
                // TargetInvocationException. The last catch then wraps it again in
                // InvalidRuleException.
                object returnValue = mi.Invoke(classInstance, newArgs);

                return returnValue;
            }
            catch (ValidatorException)
            {                
                throw;
            }
            catch (InnerException)
            {
                throw;
            }
            catch( Exception e )
            {
                throw new InvalidRuleException( "Invoke function failed. Function name: " + functionStr + "; Class name: " + classStr, e );
            }
        }

        private MethodInfo[] GetMethodsByName(Type type, string functionName)
        {
            // GetMethods returns public methods only, static and instance, inherited ones
            // included. Non-public methods are therefore never found.
            MethodInfo[] methods = type.GetMethods();
            MethodInfo[] matchedMethods = Array.FindAll(methods, x => x.Name == functionName);
            return matchedMethods;
        }

        private MethodInfo GetMethod(Type type, string functionName, int paramCount)
        {
            MethodInfo[] methods = type.GetMethods();
            foreach (MethodInfo method in methods)
            {
                if (method.Name == functionName && IsParameterCountMatched(method, paramCount))
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// A count fits when it equals the declared count, or exceeds it and the last parameter is
        /// params; fewer arguments never fit. For f(double a, params double[] rest), 2 arguments
        /// fit exactly, 4 fit through params, and 1 does not fit.
        /// </summary>
        private static bool IsParameterCountMatched(MethodInfo mi, int paramCount)
        {
            ParameterInfo[] pis = mi.GetParameters();
            if (paramCount == pis.Length)
            {
                return true;
            }
            if (paramCount > pis.Length && HasVariantParameterCount(mi))
            {
                return true;
            }
            return false;
        }

        private static bool HasVariantParameterCount(MethodInfo mi)
        {
            ParameterInfo[] pis = mi.GetParameters();
            // The params keyword appears in metadata as a ParamArrayAttribute on the last
            // parameter.
            if ((pis.Length > 0) && (pis[pis.Length - 1].GetCustomAttributes(typeof(ParamArrayAttribute), true).FirstOrDefault() is ParamArrayAttribute))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the argument array one declared parameter at a time. A value already of the
        /// parameter's type passes through, and the last params parameter collects the remaining
        /// arguments into a new array. Anything else is converted by the convertor registered in
        /// ConvertorsDictionary for that argument and target type. A null argument makes GetType
        /// throw, which Invoke reports as InvalidRuleException.
        /// </summary>
        private object[] ConvertParameters(MethodInfo mi, object[] args)
        {
            ParameterInfo[] pis = mi.GetParameters();
            if(!IsParameterCountMatched(mi,args.Length))
            {
                throw new InvalidRuleException("Parameter count is not match for function " + mi.Name);
            }
            ArrayList list = new ArrayList();
            for (int i = 0; i < pis.Length; i++)
            {
                if(pis[i].ParameterType == args[i].GetType() || pis[i].ParameterType.IsInstanceOfType(args[i]))
                {
                    list.Add(args[i]);
                }
                else if (i == pis.Length - 1 && HasVariantParameterCount(mi))
                {
                    // Packs args[i] onward into a new array of the element type. For f(string s,
                    // params double[] rest) with arguments ("a", 1.0, 2.0, 3.0), s takes "a" and
                    // rest becomes an array of length 4 − 1 = 3. When the argument count equals
                    // the parameter count, the last argument alone becomes a one-element array,
                    // unless it already had the array type and passed through above.
                    int cnt = i;
                    Type elmType = pis[i].ParameterType.GetElementType();
                    int arrayIndex = 0;
                    // Array types expose a constructor that takes the length. It is used here to
                    // create an array of the element type.
                    ConstructorInfo ci = pis[i].ParameterType.GetConstructor(new Type[] { typeof(System.Int32) });
                    Array arr = ci.Invoke(new object[] { args.Length - i }) as Array;
                    if (arr == null)
                    {
                        throw new InvalidRuleException("Can not convert parameter from type " + args[cnt].GetType() 
                            + " to  type " + pis[cnt].ParameterType);
                    }
                    list.Add(arr);
                    for (; cnt + arrayIndex < args.Length; arrayIndex++)
                    {
                        object arg = args[cnt + arrayIndex];
                        if (elmType == arg.GetType() || elmType.IsInstanceOfType(arg))
                        {
                            arr.SetValue(arg, arrayIndex);
                        }
                        else
                        {
                            // Each element not already of the element type needs a convertor
                            // registered under the key TypeConvertorCreator builds from the value
                            // and the target type. A new convertor instance is created for each
                            // value converted.
                            TypeConvertor tc = TypeConvertorCreator.Create(arg, elmType);
                            if (!ConvertorsDictionary.Instance.Dictionary.ContainsKey(tc))
                            {
                                throw new InvalidRuleException("Can not convert parameter from type " + arg.GetType()
                                    + " to  type " + elmType);
                            }
                            IConvertor convertor = Activator.CreateInstance(
                                 ConvertorsDictionary.Instance.Dictionary[tc]) as IConvertor;
                            arr.SetValue(convertor.Convert(arg), arrayIndex);
                        }
                    }                    
                }
                else
                {
                    TypeConvertor tc = TypeConvertorCreator.Create(args[i], pis[i].ParameterType);
                    if (!ConvertorsDictionary.Instance.Dictionary.ContainsKey(tc))
                    {
                        throw new InvalidRuleException("Can not convert parameter from type " + args[i].GetType()
                            + " to  type " + pis[i].ParameterType);
                    }
                    IConvertor convertor = Activator.CreateInstance(
                         ConvertorsDictionary.Instance.Dictionary[tc]) as IConvertor;
                    list.Add(convertor.Convert(args[i]));
                }                
            }

            return list.ToArray();
        }

        #endregion
    }
}
