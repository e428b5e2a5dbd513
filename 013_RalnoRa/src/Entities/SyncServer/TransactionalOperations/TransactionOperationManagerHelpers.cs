/*
 * Maps command types and result types to the enum values carried in transactional messages, and
 * finds a listed server by its terminal id.
 */
using System;
using RalnoRa.Entities.SyncServer.TransactionalOperations.Commands;
using RalnoRa.Interfaces;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    public static class TransactionOperationManagerHelpers
    {

        /// <summary>
        /// Matches exact types only: a subclass of Commit or StartTransaction, like any other
        /// command, is BaseOperation.
        /// </summary>
        public static TransactionalOperationType GetOperationTypes(Type type)
        {

            if (typeof(Commit) == type)
            {
                return TransactionalOperationType.Commit;
            }
            if (typeof(StartTransaction) == type)
            {
                return TransactionalOperationType.StartTransaction;
            }
            return TransactionalOperationType.BaseOperation;
        }

        /// <summary>
        /// Returns the first listed server with that terminal id, or null when none matches.
        /// </summary>
        public static ServerIdentifier GetServerIdentifierByTerminalId(int terminalId)
        {
            foreach (ServerIdentifier serverIdentifier in NetworkSyncUtils.Connection.AvailableServers)
            {
                if (serverIdentifier.TerminalId == terminalId)
                {
                    return serverIdentifier;
                }
            }

            return null;
        }



        /// <summary>
        /// Works by TypeCode, so long maps to IntReturnType. Anything outside the listed codes,
        /// such as double, decimal or a class, falls back to VoidReturnType, for which callers
        /// neither wait for nor send a result.
        /// </summary>
        public static TransactionalOperationReturnType GetTransactionalOperationReturnType(Type type)
        {
            var result = TransactionalOperationReturnType.VoidReturnType;

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    result =  TransactionalOperationReturnType.IntReturnType;
                    break;
                case TypeCode.Boolean:
                    result =  TransactionalOperationReturnType.BoolReturnType;
                    break;
                case TypeCode.String:
                    result =  TransactionalOperationReturnType.StringReturnType;
                    break;
            }
            return result;
        }
    }
}
