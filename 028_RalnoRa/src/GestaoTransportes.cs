/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://servicos.portaldasfinancas.gov.pt/sgdtws/documentosTransporte/")]
public enum MovementStatus {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    T,
    
    /// <remarks/>
    A,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://servicos.portaldasfinancas.gov.pt/sgdtws/documentosTransporte/")]
public enum MovementType {
    
    /// <remarks/>
    GR,
    
    /// <remarks/>
    GT,
    
    /// <remarks/>
    GA,
    
    /// <remarks/>
    GC,
    
    /// <remarks/>
    GD,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://servicos.portaldasfinancas.gov.pt/sgdtws/documentosTransporte/", IncludeInSchema=false)]
public enum ItemChoiceType {
    
    /// <remarks/>
    CustomerTaxID,
    
    /// <remarks/>
    SupplierTaxID,
}

public delegate void envioDocumentoTransporteCompletedEventHandler(object sender, envioDocumentoTransporteCompletedEventArgs args);
