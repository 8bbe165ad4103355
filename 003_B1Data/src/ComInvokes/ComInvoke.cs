/*
 * Wraps late-bound access to any object through reflection: setting a property or field, reading
 * one, and invoking a method by name. Each call resolves the member on the runtime type at the
 * moment of use, so a misspelled name only fails when it runs, as a reflection exception. A null
 * target is treated as a no-op, so Put does nothing and Get and Call return null.
 */
using System;
using System.Reflection;

namespace B1.Data.ComInvokes
{
   public static class ComInvoke
    {
       /// <summary>
       /// The value goes in the array. For an indexed property, index arguments come first and the
       /// value comes last.
       /// </summary>
       public static void Put(object obj, string propertyName, object[] propertyValue)
       {
           if (obj == null)
           {
               return;
           }
           obj.GetType().InvokeMember(propertyName,
                                      BindingFlags.SetProperty | BindingFlags.SetField,
                                      null,
                                      obj,
                                      propertyValue);
       }

       /// <summary>
       /// A null result can mean either a null target or a member that holds null.
       /// </summary>
       public static object Get(object obj, string propertyName)
       {
           if (obj == null)
           {
               return null;
           }
           return obj.GetType().InvokeMember(propertyName,
                                      BindingFlags.GetProperty | BindingFlags.GetField,
                                      null,
                                      obj,
                                      null);
       }

       /// <summary>
       /// The method's return value is passed back unchanged. Arguments are matched to an overload
       /// by their runtime types.
       /// </summary>
       public static object Call(object obj, string methodName, object[] methodValue)
       {
           if (obj == null)
           {
               return null;
           }
           var result = obj.GetType().InvokeMember(methodName,
                                                   BindingFlags.InvokeMethod,
                                                   null,
                                                   obj,
                                                   methodValue);

           // The conversion result is discarded. Values that cannot be cast or parsed, or that lie
           // outside the Int32 range, are still returned. Other failures are rethrown.
           try
           {
               Convert.ToInt32(result);
           }
           catch (Exception ex)
           {
               if (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
               {
                   return result;
               }
               throw;
           }
           return result;
       }


   }
}
