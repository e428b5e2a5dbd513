using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Mappings;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
	public class XConfigDocumentsCountersBO
	{
		#region Vars
		private XConfigDocumentsCountersBE _documentsCounter;
		#endregion

		#region Constructors
		private static XConfigDocumentsCountersBO _instance;
		public XConfigDocumentsCountersBO()
		{
		}
		public XConfigDocumentsCountersBO( XConfigDocumentsCountersBE documentsCounter )
		{
			_documentsCounter = documentsCounter;
		}
		#endregion

		public static XConfigDocumentsCountersBO GetInstance()
		{
			// The shared instance is built with no counter set.
			if( _instance == null )
			{
				_instance = new XConfigDocumentsCountersBO();
			}
			return _instance;
		}

		#region Properties
		public XConfigDocumentsCountersBE XConfigDocumentsCounters
		{
			get { return _documentsCounter; }
			set { _documentsCounter = value; }
		}
		#endregion

		#region Methods

		// execute insert database
		public Int32 DbInsert( XConfigDocumentsCountersBE documentsCounter )
		{
			Int32 b;
			b = Db.XConfigDocumentsCountersInsert( documentsCounter );
			return ( b );
		}

		// execute update database
		public Int32 DbUpdate( XConfigDocumentsCountersBE documentsCounter )
		{
			Int32 b;
			string strHash;

			// The checksum is rebuilt from the Counter value being written, so it must be set
			// after Counter is final.
			strHash = documentsCounter.DocumentId.ToString() + documentsCounter.Counter.ToString() + documentsCounter.SerieId.ToString() + SolroMex.ClientVat;
			documentsCounter.CheckSum = Hash.GetHash( strHash, Hash.HashType.SHA1, null );

			b = Db.XConfigDocumentsCountersUpdate( documentsCounter );
			return ( b );
		}

		// execute delete database
		public Int32 DbDelete( XConfigDocumentsCountersBE documentsCounter )
		{
			Int32 b;
			b = Db.XConfigDocumentsCountersDelete( documentsCounter );
			return ( b );
		}

		// execute select database
		public XConfigDocumentsCountersBE DbSelect( Int32 documentsCounterId )
		{
			return Db.XConfigDocumentsCountersSelect( documentsCounterId );
		}

		// execute select database by document type and serie id
		public XConfigDocumentsCountersBE DbSelect( Int32 documentTypeId, Int32 documentSerieId )
		{
			return Db.XConfigDocumentsCountersSelect( documentTypeId, documentSerieId );
		}

		/// <summary>
		/// load all xconfig document counter objects
		/// </summary>
		public List<XConfigDocumentsCountersBE> GetDocumentsCountersList()
		{
			return Db.CurrentDatabase.GetDocumentsCountersList();
		}
		#endregion

		/// <summary>
		/// Retrives a document counter from XConfigDocumentsCounters
		/// </summary>
		/// <param name="documentTypeId">document type id</param>
		/// <param name="documentSerieId">document serie id</param>
		/// <param name="xconf">the xconfig object</param>
		/// <param name="tableName">(blank not to verify)</param>
		/// <returns>a object with the information</returns>
		public XConfigDocumentsCountersBE GetDocumentCounter( Int32 documentTypeId, Int32 documentSerieId, XConfigBE xconf, string tableName )
		{
			// The lock is taken before the read, so the read and increment happen while this
			// terminal owns the counter. On success the lock stays held, and the caller must
			// release it with UnlockCounter.
			VerifyAndLockCounter( documentTypeId, documentSerieId );
			XConfigDocumentsCountersBE x = DbSelect( documentTypeId, documentSerieId );
			DateTime date = xconf.SessionDate;
			if( GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue )
			{
				date = GlobalVars.GlobalCurrentDocumentDate;
			}
			// Both dates drop the time of day, so documents on the same day as the last one pass.
			// Only an earlier day is refused.
			date = new DateTime( date.Year, date.Month, date.Day, 0, 0, 0 );

			if( x != null )
			{
				DateTime dt = new DateTime( x.LastIncrementDate.Year, x.LastIncrementDate.Month, x.LastIncrementDate.Day, 0, 0, 0 );
				if( dt > date )
				{
					XConfigDocumentsTypesBE doctype = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault( o => o.Id == documentTypeId );

					// An earlier date is refused only for types with DocumentType 0 or types
					// missing from the global list. Other types may go back in time.
					if( doctype == null || ( doctype != null && doctype.DocumentType == 0 ) )
					{
						// The lock is released before throwing, because the caller never receives
						// the counter and so cannot unlock it.
						UnlockCounter( documentTypeId, documentSerieId );
						throw new Exception( Language.Translate( 4119 ) + "\n" + Language.Translate( 4120 ) );
					}
				}

				// we are not updating any entity, because the last number is configured apart
				x.Counter += 1;
				x.LastIncrementDate = date;
				x.LastOsDate = DateTime.Now;
			}
			else
			{
				x = new XConfigDocumentsCountersBE();
				x.DocumentId = documentTypeId;
				x.SerieId = documentSerieId;
				x.Counter = 1;
				x.LastIncrementDate = date;
				x.LastOsDate = DateTime.Now;

				string strHash = x.DocumentId.ToString() + x.Counter.ToString() + x.SerieId.ToString() + SolroMex.ClientVat;
				x.CheckSum = Hash.GetHash( strHash, Hash.HashType.SHA1, null );

				DbInsert( x );

				// The first lock ran before the row existed, so it locked nothing. This call locks
				// the new row.
				VerifyAndLockCounter( documentTypeId, documentSerieId );

				// Reloading fetches the stored row, including its database Id. The returned
				// counter is 1 and is not incremented.
				x = DbSelect( documentTypeId, documentSerieId );
			}

			return x;
		}

		/// <summary>
		/// Retrives a document counter from XConfigDocumentsCounters
		/// </summary>
		/// <param name="doc">the document</param>
		/// <param name="xconf">the xconfig object</param>
		/// <param name="hasTaxIncludedPrices">whether prices include tax</param>
		/// <returns>a object with the information</returns>
		public XConfigDocumentsCountersBE GetDocumentCounter( Entities.Document doc, XConfigBE xconf, Boolean hasTaxIncludedPrices )
		{
			VerifyAndLockCounter( doc.Type, doc.Series );
			XConfigDocumentsCountersBE x = DbSelect( doc.Type, doc.Series );
			// The document's create date is used unless a global document date has been set.
			DateTime date = doc.CreateDate;
			if( GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue )
			{
				date = GlobalVars.GlobalCurrentDocumentDate;
			}
			date = new DateTime( date.Year, date.Month, date.Day, 0, 0, 0 );

			if( x != null )
			{
				DateTime dt = new DateTime( x.LastIncrementDate.Year, x.LastIncrementDate.Month, x.LastIncrementDate.Day, 0, 0, 0 );
				if( dt > date && doc.TypeEntity.DocumentType == 0 )
				{
					UnlockCounter( doc.Type, doc.Series );
					throw new Exception( Language.Translate( 4119 ) + "\n" + Language.Translate( 4120 ) );
				}

				// we are not updating any entity, because the last number is configured apart
				x.Counter += 1;
				x.LastIncrementDate = date;
				x.LastOsDate = DateTime.Now;
			}
			else
			{
				x = new XConfigDocumentsCountersBE();
				x.DocumentId = doc.Type;
				x.SerieId = doc.Series;
				x.Counter = 1;
				x.LastIncrementDate = date;
				x.LastOsDate = DateTime.Now;
				x.HasTaxIncludedPrices = hasTaxIncludedPrices;

				string strHash = x.DocumentId.ToString() + x.Counter.ToString() + x.SerieId.ToString() + SolroMex.ClientVat;
				x.CheckSum = Hash.GetHash( strHash, Hash.HashType.SHA1, null );

				DbInsert( x );

				VerifyAndLockCounter( doc.Type, doc.Series );

				x = DbSelect( doc.Type, doc.Series );
			}

			return x;
		}

		/// <summary>
		/// Gets the last number configured for a document type
		/// </summary>
		public Int32 GetLastNumber( Int32 documentTypeId, Int32 serieId )
		{
			try
			{
				DataRow r;

				// Returns 0 when the type and series have no counter row, and -1 when the query
				// fails.
				r = Db.CurrentDatabase.GetDataRow( "select Counter from XconfigDocumentsCounters " +
					"where DocumentId = " + documentTypeId.ToString() + " and SerieId = " + serieId.ToString() + ";" );

				if( r != null )
				{
					return Convert.ToInt32( r[ 0 ] );
				}
				else
				{
					return 0;
				}
			}
			catch( Exception exc )
			{
				Log.Write( exc );
				return -1;
			}
		}

		/// <summary>
		/// Updates the last increment date
		/// </summary>
		public void UpdateLastIncrementDate( Int32 documentTypeId, Int32 serieId, DateTime newdate )
		{
			string sql = "update XConfigDocumentsCounters set LastIncrementDate = '<<DATE>>' " +
				"where DocumentId = <<DOCUMENTID>> and SerieId = <<SERIEID>>;";

			// Only the day is stored here, and the time of day is dropped.
			sql = sql.Replace( "<<DATE>>", newdate.ToString( "yyyy-MM-dd" ) );
			sql = sql.Replace( "<<DOCUMENTID>>", documentTypeId.ToString() );
			sql = sql.Replace( "<<SERIEID>>", serieId.ToString() );

			Db.CurrentDatabase.ExecuteCommand( sql );
		}

		/// <summary>
		/// Verifies if a counter is locked. If not, locks it
		/// </summary>
		public void VerifyAndLockCounter( Int32 documentTypeId, Int32 serieId )
		{
			// The provider polls, locks and reads the lock back on the same current database.
			new DocumentCounterProvider().VerifyAndLockCounter( documentTypeId, serieId );
		}

		/// <summary>
		/// Unlocks a document counter
		/// </summary>
		public void UnlockCounter( Int32 documentTypeId, Int32 serieId )
		{
			string sqlUnLock;

			// This only clears a lock held by this terminal, and leaves other terminals' locks
			// untouched.
			sqlUnLock = "update XConfigDocumentsCounters set ExclusiveTerminal = 0 " +
						" where DocumentId = " + documentTypeId.ToString() +
						" and SerieId = " + serieId.ToString() +
						" and ExclusiveTerminal = " + IniFile.Terminal + ";";
			Db.CurrentDatabase.ExecuteCommand( sqlUnLock );
		}

		/// <summary>
		/// Unlocks all counters from the current terminal
		/// </summary>
		public void UnlockCounter()
		{
			string sqlUnLock;
			// This releases every counter this terminal holds.
			sqlUnLock = "update XConfigDocumentsCounters set ExclusiveTerminal = 0 " +
						" where ExclusiveTerminal = " + IniFile.Terminal + ";";
			Db.CurrentDatabase.ExecuteCommand( sqlUnLock );
		}

		/// <summary>
		/// Gets the last OS date
		/// </summary>
		public DateTime GetLastOsDate()
		{
			try
			{
				DataRow r;
				// Returns DateTime.MinValue when the table is empty, the maximum is null, or the
				// query fails.
				r = Db.CurrentDatabase.GetDataRow( "select MAX(lastosdate) as lastosdate from XconfigDocumentsCounters;" );
				if( r != null )
				{
					if( !r.IsNull( "lastosdate" ) )
					{
						return Convert.ToDateTime( r[ 0 ] );
					}
					else
					{
						return DateTime.MinValue;
					}
				}
				else
				{
					return DateTime.MinValue;
				}
			}
			catch( Exception exc )
			{
				Log.Write( exc );
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Checks that the internal information is consistent
		/// </summary>
		/// <returns>True if the information is consistent, false otherwise</returns>
		public Boolean CheckConsistency()
		{
			List<XConfigDocumentsCountersBE> counters = GetDocumentsCountersList();
			foreach( XConfigDocumentsCountersBE counter in counters )
			{
                // Rows with Id 0 are skipped. An empty list counts as consistent.
                if ( counter.Id == 0 )
					continue;

				// Checking stops at the first counter that fails.
				if ( !VerifyLockedIncrementedCounter( counter ) )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Verifies if a counter is locked incremented
		/// </summary>
		/// <param name="counter">Counter to verify</param>
		/// <returns>True if counter is ok, false otherwise</returns>
		public Boolean VerifyLockedIncrementedCounter( XConfigDocumentsCountersBE counter )
		{
			// Only licences with country code 351 are checked. Every other country passes,
			// whatever the checksum holds.
			if ( SolroMex.ClientCountryCode != 351 )
			{
				return true;
			}

			string strHash;

			// For counters above 1 the checksum is checked against the previous number, so Counter
			// 5 is checked against DocumentId + "4" + SerieId + ClientVat. A counter at 1 is
			// checked against its own value.
			if ( counter.Counter == 1 )
			{
				// counter
				strHash = counter.DocumentId.ToString() + counter.Counter.ToString() + counter.SerieId.ToString() + SolroMex.ClientVat;
			}
			else
			{
				// counters counter
				strHash = counter.DocumentId.ToString() + (counter.Counter - 1).ToString() + counter.SerieId.ToString() + SolroMex.ClientVat;
			}

			return Hash.CheckHash( strHash, counter.CheckSum, Hash.HashType.SHA1 );
		}
	}
}
