/*
 * Declares identifier generation from a series id, number and suspended flag, keyed by a document
 * key string or an XConfigDocumentsTypesBE.
 */
using System.Text.Json;
using MessagePack;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public interface IDocumentIdentifierGenerator
    {
        string GenerateIdentifier(string documentKeyId, int serieId, int number, bool isSuspended);

        string GenerateIdentifier(XConfigDocumentsTypesBE documentType, int serieId, int number, bool isSuspended);
    }
}
