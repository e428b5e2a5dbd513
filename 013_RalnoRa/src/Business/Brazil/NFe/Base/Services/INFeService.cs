/*
 * Runs one service call on an XML message node and returns the resulting XML node.
 */
using System.Xml;

namespace RalnoRa.Business.Brazil.NFe.Base.Services;

public interface INFeService
{
    XmlNode Execute(XmlNode nfeDadosMsg);
}
