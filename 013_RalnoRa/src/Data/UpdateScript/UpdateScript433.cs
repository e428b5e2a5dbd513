/*
 * Adds the IBS/CBS codes listed in CstCodes to FiscalTaxesBrazil. Execute opens a transaction and
 * loads the existing rows of that type into _fiscalTaxesBrazilBEs. ProcessTaxType then inserts
 * only the codes that are not yet present, so running the script again adds nothing. Errors roll
 * back the open transaction, are logged and are rethrown unchanged.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
    internal class UpdateScript433 : IUpdateScript
    {
        /// <summary>
        /// Execute fills this list before it calls ProcessTaxType, which reads it, so that order
        /// must be kept.
        /// </summary>
        private List<FiscalTaxesBrazilBE> _fiscalTaxesBrazilBEs;

        public int Version => 433;
        
        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            Execute(mySqlDA);
        }

        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            Execute(sqliteDA);
        }

        private void Execute(ISqlDA context)
        {
            try
            {
                context.StartTransaction();

                // Keeps rows whose Type equals the uppercase form of FiscalTaxType.IbsCbs. Null
                // entries are dropped, so the lookup in ProcessTaxType never meets a null.
                _fiscalTaxesBrazilBEs = new FiscalTaxesBrazilProvider()
                    .GetAll()
                    .Where(f => f != null && f.Type == FiscalTaxType.IbsCbs.ToString().ToUpper())
                    .ToList();

                ProcessTaxType(context, FiscalTaxType.IbsCbs);
                
                context.CommitTransaction();
            }
            catch (Exception exception)
            {
                if (context.HasActiveTransactions())
                {
                    context.RollbackTransaction();
                }

                Log.Write(exception);
                throw;
            }
        }

        private void ProcessTaxType(ISqlDA context, string taxType)
        {
            foreach (var (code, shortDescription) in CstCodes)
            {
                // A code is inserted only when no loaded row has both the same number and the
                // uppercase type. The check uses the list loaded before the loop and does not see
                // rows inserted during it.
                if (!_fiscalTaxesBrazilBEs.Any(f => f.Code == code && f.Type == taxType.ToString().ToUpper()))
                {
                    // The 000 format pads the code to three digits: code 10 gives "010 -
                    // Tributação com alíquotas uniformes", and code 0 gives "000 - Tributação
                    // integral".
                    string fullDescription = $"{code:000} - {shortDescription}";
                    InsertTaxCode(context, code, taxType.ToString().ToUpper(), shortDescription, fullDescription);
                }
            }
        }

        private void InsertTaxCode(ISqlDA context, int code, string type, string shortDesc, string fullDesc)
        {
            var parameters = new IDbDataParameter[]
            {
                context.CreateParameter("@code", code),
                context.CreateParameter("@type", type),
                context.CreateParameter("@shortDesc", shortDesc),
                context.CreateParameter("@fullDesc", fullDesc)
            };

            // InOrOut is set to 'A' for every code inserted here, and the type is stored in
            // uppercase.
            const string insertQuery = "INSERT INTO FiscalTaxesBrazil (Code,Type,ShortDescription,InOrOut,FullDescription) VALUES (@code,@type,@shortDesc,'A',@fullDesc)";
            context.ExecuteCommand(insertQuery, parameters);
        }

        /// <summary>
        /// Each entry pairs a code with its short description, which is stored as ShortDescription
        /// and also becomes the text after the dash in FullDescription.
        /// </summary>
        private readonly (int Code, string Description)[] CstCodes = new[]
        {
            (0, "Tributação integral"),
            (10, "Tributação com alíquotas uniformes"),
            (11, "Tributação com alíquotas uniformes reduzidas"),
            (200, "Alíquota reduzida"),
            (220, "Alíquota fixa"),
            (221, "Alíquota fixa proporcional"),
            (222, "Redução de base de cálculo"),
            (400, "Isenção"),
            (410, "Imunidade e não incidência"),
            (510, "Diferimento"),
            (515, "Diferimento com redução de alíquota"),
            (550, "Suspensão"),
            (620, "Tributação monofásica"),
            (800, "Transferência de crédito"),
            (810, "Ajuste de IBS na ZFM"),
            (811, "Ajustes"),
            (820, "Tributação em documento específico"),
            (830, "Exclusão de base de cálculo")
        };
    }
}
