/*
 * Declares the NFC-e service contract, which takes an XML node and returns one.
 */
using System.Xml;

namespace RalnoRa.Entities.Brazil.NFCe.Services
{
    public interface INFCeService
    {
        XmlNode Execute(XmlNode nfeDadosMsg);
    }
}
