using System;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInitDEMO : DatabaseInitializerBase
    {
        /// <summary>
        /// The base receives Version201735 as the schema version from which this step applies.
        /// </summary>
        public MySqlInitDEMO(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201735)
        {
        }

        /// <summary>
        /// Carrega o dicionário com as colunas de exemplo a acrescentar na estrutura da base de dados.
        /// </summary>
        /// <returns>Dicionário com as alterações à estrutura da base de dados.</returns>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            // Novas colunas para acrescentar na estrutura da BD
            AddDatabaseColumn(new DbBool("items", "BOLEANO_EXEMPLO", false, ""));
            AddDatabaseColumn(new DbVarchar("items", "VARCHAR_EXEMPLO", 255, false, "'exemplo default'"));
            AddDatabaseColumn(new DbInt("items", "INT_EXEMPLO", true, "DEFAULT VALUE"));
            AddDatabaseColumn(new DbDecimal("items", "DEC_EXEMPLO", 18, 6, false, ""));
            
            // The columns added above are returned through the dictionary that AddDatabaseColumn
            // fills.
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// Intuito: Actualizar a base de dados de acordo as alterações efetuadas no RalnoRa 
        /// </summary>
        /// <returns>String com os comandos mysql para serem executados no momento</returns>

        public override string GetExecuteCommands()
        {
            // Each statement ends with a semicolon so that the two commands stay separate once
            // they are joined into one string.
            string result = string.Empty;

            // #1 - Atualizar a tabela com a classe genérica da estrutura da BD
            result += "create table aosdfkapodfkpos;";

            // Criar novas tabelas
            result += "create table fsdoijfosidjif;";

            return result;
        }

        /// <summary>
        /// Intuito: Actualizar a base de dados de acordo as alterações efetuadas no RalnoRa 
        /// </summary>
        /// <returns>String com os comandos mysql para serem executados no momento</returns>

        public override string GetPostExecuteCommands()
        {
            // An empty string means there is nothing to run after the upgrade commands.
            return string.Empty;
        }
    }
}
