/*
 * Builds a Rule object tree from a rule document. The root's version attribute goes to the Rule.
 * Each group element becomes a Pattern, each constraints element inside it becomes a Match with
 * its context and namespace declarations, and each constraint element becomes an Assert. Any
 * failure other than ValidatorException or InnerException is wrapped in a ValidatorException that
 * keeps the original as its inner exception.
 */
using System;
using System.Xml;

namespace XmlRuleValidator
{
	public class DOMRuleLoader_1_0: IRuleLoader
	{
        public Rule LoadRule(System.IO.Stream xmlRule)
        {
            try
            {
                XmlDocument doc = new XmlDocument();                  
                // With no resolver set, external resources such as DTDs are not fetched while
                // loading.
                doc.XmlResolver = null;
                doc.Load( xmlRule );
                XmlElement docRoot = doc.DocumentElement;
                XmlNamespaceManager ns = new XmlNamespaceManager( doc.NameTable );
                // The prefix s lets XPath select child elements in the root element's namespace.
                // An unprefixed name in XPath would match only elements in no namespace.
                ns.AddNamespace( "s", docRoot.NamespaceURI );

                Rule set = new Rule();

                //version
                set.Version = docRoot.Attributes["version"].Value;
                
                //patterns(XmlGroup)
                XmlNodeList xgs = docRoot.SelectNodes( "s:group", ns );
  
                foreach( XmlNode xg in xgs )
                {
                    Pattern p = new Pattern();
                    // Required attributes are read through the indexer, which yields null when the
                    // attribute is absent. A missing one raises NullReferenceException, which the
                    // last catch wraps in ValidatorException; the same holds for version, context,
                    // prefix and the constraint attributes.
                    p.Name = xg.Attributes["name"].Value;
                    
                    //rules(XmlConstraints)
                    XmlNodeList xcs = xg.SelectNodes( "s:constraints", ns );
                    
                    foreach( XmlNode xc in xcs )
                    {
                        Match r = new Match();      
                        r.Context = xc.Attributes["context"].Value;
                        
                        XmlNodeList xnsl = xc.SelectNodes( "s:namespace", ns );
                        foreach( XmlNode ns1 in xnsl )
                        {
                            Namespace n = new Namespace();
                            n.Prefix = ns1.Attributes["prefix"].Value;
                            n.Value = ns1.Attributes["value"].Value;
                            r.AddNamespace( n );
                        }

                        //asserts(XmlConstraint)
                        XmlNodeList xs = xc.SelectNodes( "s:constraint", ns );
                        
                        foreach( XmlNode x in xs )
                        {
                            Assert assert = new Assert();
                            assert.Test = x.Attributes["expression"].Value;
                            assert.Name = x.Attributes["name"].Value;
                            assert.Message = x.Attributes["message"].Value;
                            // The severity must parse as a long. Otherwise the FormatException or
                            // OverflowException is wrapped like any other failure.
                            assert.Severity = long.Parse( x.Attributes["severity"].Value );
                            // translationKey and uid are optional and stay null unless the element
                            // carries the attribute. The XmlElement casts hold because the query
                            // selects elements only.
                            assert.TranslationKey = null;
                            assert.Uid = null;
                            if (((XmlElement)x).HasAttribute("translationKey"))
                            {
                                assert.TranslationKey = x.Attributes["translationKey"].Value;
                            }
                            if (((XmlElement)x).HasAttribute("uid"))
                            {
                                assert.Uid = x.Attributes["uid"].Value;
                            }
                            r.AddAssert( assert );
                        }
                        p.AddMatch( r );                       
                    }
                    set.AddPattern( p );
                    
                }
                return set;              
             }
            catch (ValidatorException)
            {                
                throw;
            }
            catch (InnerException)
            {
                throw;
            }
            catch (Exception e1)
            {
                throw new ValidatorException("system exception occurred, see inner exception.", e1);
            }            
            
        }
	}
}
