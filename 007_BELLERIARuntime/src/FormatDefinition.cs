using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace BELLERIA.Runtime {
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:SAPBusinessOne:schemas:formatdefinition")]
    [Serializable()]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    public enum complexPropertyTypeEncoding {
        
        base64,
        
        utf8,
    }
    
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:SAPBusinessOne:schemas:formatdefinition")]
    [Serializable()]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    public enum complexPropertyTypeType {
        
        @string,
        
        xml,
    }
    
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:SAPBusinessOne:schemas:formatdefinition")]
    [Serializable()]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    public enum inputTypeType {
        
        crystal,
        
        XML,
        
        txt,
        
        csv,
        
        bnk,
    }

    [XmlTypeAttribute(AnonymousType = true, Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    [Serializable()]
    [GeneratedCode("xsd", "2.0.50727.42")]
    public enum ruleTypeType
    {

        xslt,

        regex,
    }

    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:SAPBusinessOne:schemas:formatdefinition")]
    [Serializable()]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    public enum outputTypeType {
        
        XML,
        
        txt,
        
        csv,
        
        XBRL,

        json,
    }
}

namespace BELLERIA.Runtime
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:SAPBusinessOne:schemas:formatdefinition")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    public enum FormatDefinitionCategory
    {

        LL,

        BSP,

        GENERAL,

        Payment,

        Predefined,

        SEC,
    }

}
