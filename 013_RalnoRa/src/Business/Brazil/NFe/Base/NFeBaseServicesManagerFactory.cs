/*
 * Maps a Brazilian document type to its services manager: NFe yields an NFeManager and NFCe an
 * NFCeManager, each built on its own clone of the current database. Any other type throws an
 * ArgumentException naming the parameter.
 */
using RalnoRa.Data;
using RalnoRa.Entities.Brazil;
using System;

namespace RalnoRa.Business.Brazil.NFe.Base
{
    public class NFeBaseServicesManagerFactory
    {
        public INFeBaseServicesManager Create(BRDocumentType documentType)
        {
            switch (documentType)
            {
                case BRDocumentType.NFe: return new NFeManager(Db.CurrentDatabase.Clone());
                case BRDocumentType.NFCe: return new NFCeManager(Db.CurrentDatabase.Clone());
                default: throw new ArgumentException("Tipo de documento inválido", nameof(documentType));
            }
        }
    }
}
