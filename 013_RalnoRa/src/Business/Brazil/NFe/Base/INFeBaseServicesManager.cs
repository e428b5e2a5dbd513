using RalnoRa.Entities;

namespace RalnoRa.Business.Brazil.NFe.Base;

/// <summary>
/// Interface para gerenciadores de serviços NFe que podem emitir documentos
/// </summary>
public interface INFeBaseServicesManager : IBRFiscalDocumentGenerator
{
    /// <summary>
    /// Skips an inclusive number range within a series, with a stated reason.
    /// </summary>
    FunctionResponse IgnoreNumeration(int startNumber, int endNumber, string serie, string reason);
    /// <summary>
    /// Checks the tax authority service status before issuing.
    /// </summary>
    FunctionResponse CheckServiceStatus();
    bool ReGenerate(RalnoRa.Entities.Brazil.SalesNFCeBE sentSalesNFCe);
}
