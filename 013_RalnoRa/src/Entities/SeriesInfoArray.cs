/*
 * XML root "consultarSeriesResp" that wraps any number of SeriesInfo records, so a consultation
 * reply can be deserialized directly.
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
[System.Xml.Serialization.XmlRootAttribute("consultarSeriesResp")]
public class SeriesInfoArray {
    
    private SeriesInfo[] _infoSerieField;

    /// <summary>
    /// XmlElement on an array, with no XmlArray attribute, makes each item a repeated sibling
    /// "infoSerie" element directly under the root, with no wrapping element.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="infoSerie")]
    public SeriesInfo[] InfoSerie {
        get {
            return this._infoSerieField;
        }
        set {
            this._infoSerieField = value;
        }
    }
}
}
