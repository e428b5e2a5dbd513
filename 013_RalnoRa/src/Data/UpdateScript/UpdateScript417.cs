/*
 * For entities with a positive LimitCredit but LimitCreditType 0, sets the type to the Amount
 * value of Entities.CreditLimitTypes. The update runs inside a transaction on either database and
 * is rolled back and rethrown on failure.
 */
using System;

namespace RalnoRa.Data.UpdateScript
{
	/// <summary>
	/// Corrige os limites de crédito das entidades
	/// </summary>
	class UpdateScript417 : IUpdateScript
	{
		public int Version => 417;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			Execute(mySqlDA);
		}



		public void ExecuteSQLite(SqliteDA sqliteDA)
		{
			Execute(sqliteDA);
		}

		public void Execute(ISqlDA context)
		{
			try
			{
				context.StartTransaction();


				string sql = $@"    UPDATE entities SET LimitCreditType = {(int)Entities.CreditLimitTypes.Amount}
    WHERE LimitCredit > 0 AND LimitCreditType = 0;";

				context.ExecuteCommand(sql);

				context.CommitTransaction();

			}
			catch
			{
				context.RollbackTransaction();

				throw;
			}
		}
	}
}
