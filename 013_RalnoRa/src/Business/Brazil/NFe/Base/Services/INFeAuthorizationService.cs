/*
 * Extends INFeService with ExecuteZip, which takes the message as a string instead of an XmlNode.
 */
using System.Xml;

namespace RalnoRa.Business.Brazil.NFe.Base.Services;

public interface INFeAuthorizationService : INFeService
{
    XmlNode ExecuteZip(string nfeDadosMsgZip);
}
