/*
 * Adds a call to the NFC-e service contract that takes its message as a string.
 */
using System.Xml;

namespace RalnoRa.Entities.Brazil.NFCe.Services
{
    public interface INFCeAuthorizationService : INFCeService
    {
        XmlNode ExecuteZip(string nfeDadosMsgZip);
    }

}
