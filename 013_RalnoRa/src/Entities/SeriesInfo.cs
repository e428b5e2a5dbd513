/*
 * XML-serializable record of one series, with root element "infoSerie" in the type's namespace. It
 * has seventeen unqualified child elements written and read in a fixed order from 0 to 16. It
 * appears as a single InfoSerie in SeriesCommunicationResp and as an array in
 * ConsultSeriesCommunicationResp and SeriesInfoArray. Several numeric values are kept as strings,
 * and the three DateTime values differ in how much of the time they serialize.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace RalnoRa.Entities
{
/// <summary>
/// Serializable allows runtime serialization, DebuggerStepThrough makes the debugger skip the
/// trivial accessors, and XmlType puts the type in the given namespace.
/// </summary>
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://at.gov.pt/")]
[System.Xml.Serialization.XmlRootAttribute("infoSerie")]
public class SeriesInfo {
    
    /// <summary>
    /// Backing fields; the strings start null, and null string elements are left out by
    /// XmlSerializer.
    /// </summary>
    private string _serieField;
    
    private string _tipoSerieField;
    
    private string _classeDocField;
    
    private string _tipoDocField;
    
    private string _numInicialSeqField;
    
    private string _numFinalSeqField;
    
    /// <summary>
    /// The DateTime fields are non-nullable, so they are always serialized; an unset value is
    /// written as DateTime.MinValue.
    /// </summary>
    private System.DateTime _dataInicioPrevUtilizField;
    
    private string _seqUltimoDocEmitidoField;
    
    private string _meioProcessamentoField;
    
    private string _numCertSWFaturField;
    
    private string _codValidacaoSerieField;
    
    private System.DateTime _dataRegistoField;
    
    private string _estadoField;
    
    private string _motivoEstadoField;
    
    private string _justificacaoField;
    
    private System.DateTime _dataEstadoField;
    
    private string _nifComunicouField;

    /// <summary>
    /// Form=Unqualified writes child elements without a namespace even though the type has one.
    /// Order fixes the sequence, so renumbering it changes the XML layout that is produced and
    /// expected.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="serie", Order=0)]
    public string Serie {
        get {
            return this._serieField;
        }
        set {
            this._serieField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="tipoSerie", Order=1)]
    public string TipoSerie {
        get {
            return this._tipoSerieField;
        }
        set {
            this._tipoSerieField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="classeDoc", Order=2)]
    public string ClasseDoc {
        get {
            return this._classeDocField;
        }
        set {
            this._classeDocField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="tipoDoc", Order=3)]
    public string TipoDoc {
        get {
            return this._tipoDocField;
        }
        set {
            this._tipoDocField = value;
        }
    }

    /// <summary>
    /// DataType="integer" on a string allows digit strings of any length, which xs:integer permits
    /// but int or long would cap.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="numInicialSeq", DataType="integer", Order=4)]
    public string NumInicialSeq {
        get {
            return this._numInicialSeqField;
        }
        set {
            this._numInicialSeqField = value;
        }
    }

    /// <summary>
    /// Because these are strings, comparing them directly does not order them as numbers: "9" sorts
    /// after "10". Parse them before any range check against NumInicialSeq.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="numFinalSeq", DataType="integer", Order=5)]
    public string NumFinalSeq {
        get {
            return this._numFinalSeqField;
        }
        set {
            this._numFinalSeqField = value;
        }
    }

    /// <summary>
    /// DataType="date" writes only the calendar date; any time of day is dropped and reads back as
    /// midnight.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="dataInicioPrevUtiliz", DataType="date", Order=6)]
    public System.DateTime DataInicioPrevUtiliz {
        get {
            return this._dataInicioPrevUtilizField;
        }
        set {
            this._dataInicioPrevUtilizField = value;
        }
    }

    /// <summary>
    /// Another xs:integer held as a string; compare it numerically against the start and end
    /// sequence values only after parsing.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="seqUltimoDocEmitido", DataType="integer", Order=7)]
    public string SeqUltimoDocEmitido {
        get {
            return this._seqUltimoDocEmitidoField;
        }
        set {
            this._seqUltimoDocEmitidoField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="meioProcessamento", Order=8)]
    public string MeioProcessamento {
        get {
            return this._meioProcessamentoField;
        }
        set {
            this._meioProcessamentoField = value;
        }
    }

    /// <summary>
    /// Also an xs:integer in a string, so non-digit text does not match the declared schema type.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="numCertSWFatur", DataType="integer", Order=9)]
    public string NumCertSWFatur {
        get {
            return this._numCertSWFaturField;
        }
        set {
            this._numCertSWFaturField = value;
        }
    }

    /// <summary>
    /// A plain string with no DataType, so its text is serialized as given.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="codValidacaoSerie", Order=10)]
    public string CodValidacaoSerie {
        get {
            return this._codValidacaoSerieField;
        }
        set {
            this._codValidacaoSerieField = value;
        }
    }

    /// <summary>
    /// Date-only like DataInicioPrevUtiliz, so the time component does not survive a round trip.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="dataRegisto", DataType="date", Order=11)]
    public System.DateTime DataRegisto {
        get {
            return this._dataRegistoField;
        }
        set {
            this._dataRegistoField = value;
        }
    }

    /// <summary>
    /// Estado, MotivoEstado and Justificacao are free strings with no DataType, so their content is
    /// not constrained at this level.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="estado", Order=12)]
    public string Estado {
        get {
            return this._estadoField;
        }
        set {
            this._estadoField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="motivoEstado", Order=13)]
    public string MotivoEstado {
        get {
            return this._motivoEstadoField;
        }
        set {
            this._motivoEstadoField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="justificacao", Order=14)]
    public string Justificacao {
        get {
            return this._justificacaoField;
        }
        set {
            this._justificacaoField = value;
        }
    }

    /// <summary>
    /// No DataType here, so DataEstado serializes as a full xs:dateTime including the time, unlike
    /// the two date-only values.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="dataEstado", Order=15)]
    public System.DateTime DataEstado {
        get {
            return this._dataEstadoField;
        }
        set {
            this._dataEstadoField = value;
        }
    }

    /// <summary>
    /// The CLR property name differs in case from the element; the XML uses ElementName
    /// "nifComunicou".
    /// </summary>
    [System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, ElementName="nifComunicou", Order=16)]
    public string NIFComunicou {
        get {
            return this._nifComunicouField;
        }
        set {
            this._nifComunicouField = value;
        }
    }
}
}
