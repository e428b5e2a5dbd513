/*
 * XML-serializable pair of result code and message, with root element "infoResultOper" in the
 * type's namespace. Both response classes read CodResultOper in IsValidResponse and compare it
 * with fixed success codes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace RalnoRa.Entities
{
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://at.gov.pt/")]
[System.Xml.Serialization.XmlRootAttribute("infoResultOper")]
public class OperationResultInfo {
    
    private string _codResultOperField;
    
    private string _msgResultOperField;

    /// <summary>
    /// DataType="integer" maps the element to xs:integer while the CLR type stays string. The
    /// success checks are therefore plain string equality: a value such as "02001" would not match
    /// "2001".
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="codResultOper", DataType="integer", Order=0)]
    public string CodResultOper {
        get {
            return this._codResultOperField;
        }
        set {
            this._codResultOperField = value;
        }
    }

    /// <summary>
    /// Order=1 places msgResultOper after codResultOper. Once one element has an Order,
    /// XmlSerializer requires every element of the class to have one.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="msgResultOper", Order=1)]
    public string MsgResultOper {
        get {
            return this._msgResultOperField;
        }
        set {
            this._msgResultOperField = value;
        }
    }
}
}
