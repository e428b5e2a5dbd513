using System.Collections.Generic;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    /// <summary>
    /// Builds the CF-e sale batch of one layout version.
    /// </summary>
    public interface ISatXmlGenerator
    {
        envCFe GenerateSalesXml(DocumentHeaderBE docHeader, List<DocumentBodyBE> listDocBodys);
    }
}
