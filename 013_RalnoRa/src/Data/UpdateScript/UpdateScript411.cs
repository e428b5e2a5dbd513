/*
 * On MySQL, rebuilds tefhistory with a primary key on DocumentGuid and NSUTEF, copying rows
 * through a temporary backup table. On any error it restores the previous layout from the backup
 * and rethrows. SQLite is left unchanged.
 */
using System;

namespace RalnoRa.Data.UpdateScript
{
	class UpdateScript411 : IUpdateScript
	{
		public int Version => 411;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			Execute(mySqlDA);
		}

		public void ExecuteSQLite(SqliteDA sqliteDA)
		{

		}

		private void Execute(ISqlDA db)
		{
			try
			{
				// The old NSUCTF column is copied into the new NSUTEF column, and Cupom and
				// Cupom2Via are not carried over; the four columns are matched by position in the
				// SELECT.
				db.ExecuteCommand(@"
					CREATE TEMPORARY TABLE IF NOT EXISTS bckp_tefhistory AS
					SELECT * FROM tefhistory;

					DROP TABLE IF EXISTS tefhistory;

					CREATE TABLE IF NOT EXISTS tefhistory (
						DocumentGuid VARCHAR(50) NOT NULL,
						NSUTEF VARCHAR(6) NOT NULL,
						`Data` LONGTEXT NOT NULL,
						TransactionDate DATETIME NOT NULL,
						PRIMARY KEY(DocumentGuid, NSUTEF)
					);

					INSERT INTO tefhistory
					SELECT
						bt.DocumentGuid,
						bt.NSUCTF,
						bt.`Data`, 
						bt.TransactionDate
					FROM bckp_tefhistory bt;
				");
			}
			catch
			{
				// Recreates the previous column layout and copies the backup back by position. The
				// backup is still present here because the finally block runs only after this.
				db.ExecuteCommand(@"
					DROP TABLE IF EXISTS tefhistory;

					CREATE TABLE IF NOT EXISTS `tefhistory` (
						`DocumentGuid` varchar(50) NOT NULL,
						`NSUCTF` varchar(25) NOT NULL,
						`Data` longtext NOT NULL,
						`Cupom` text,
						`Cupom2Via` text,
						`TransactionDate` datetime NOT NULL,
						PRIMARY KEY (`DocumentGuid`,`NSUCTF`)
					) ENGINE=InnoDB DEFAULT CHARSET=utf8;

					INSERT INTO tefhistory
					SELECT * FROM bckp_tefhistory;
				");

				throw;
			}
			finally
			{
				// Drops the backup on success and on failure alike, so it does not remain in the
				// session.
				db.ExecuteCommand(@"
					DROP TABLE IF EXISTS bckp_tefhistory;
				");
			}
		}
	}
}
