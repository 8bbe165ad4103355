/*
 * Maps a function prefix to the class that implements its functions, using the prefixes section of
 * the embedded AssemblyConfig.XML. It returns a FunctionInvoker bound to that class.
 */
using System.Xml;
using System.IO;
using System.Reflection;

namespace XmlRuleValidator
{
	public class FunctionCreator
	{
		public static IFunctionInvoker Create(string functionName, string functionPrefix)
        {
            Assembly ass = Assembly.GetExecutingAssembly();
            XmlDocument doc = new XmlDocument();

            // The configuration is read from the embedded resource again on every call; nothing is
            // cached.
            using (Stream ss = ass.GetManifestResourceStream("XmlRuleValidator.Configuration.AssemblyConfig.XML"))
            {
                doc.Load(ss);
            }            
 
            XmlNodeList xns = doc.SelectNodes("/configuration/prefixes/prefix");

            string functionClass = string.Empty;
            string functionNamespace = string.Empty;
            string functionAssembly = string.Empty;
            
            foreach(XmlNode xn in xns)
            {
                if(functionPrefix == xn.Attributes["name"].Value)
                {                    
                    functionClass = xn.Attributes["class"].Value; 
                    functionNamespace = xn.Attributes["namespace"].Value;
                    functionAssembly = xn.Attributes["assembly"].Value;
                    break;
                }               
            }

            // This is reached when no entry matched or the matched entry's class attribute is
            // empty. The namespace and assembly values may be empty; FunctionInvoker handles those
            // cases.
            if (functionClass == string.Empty)
            {
                throw new InvalidContentException("No configured class for prefix '" + functionPrefix + "'");
            }

            return new FunctionInvoker(functionName, functionClass, functionNamespace, functionAssembly);
		}
	}
}
