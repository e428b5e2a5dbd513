/*
 * Builds the default key (series, type and number) for a new document and declares the operations
 * each concrete document manager must supply. The type is chosen from the current user, the
 * terminal configuration or the configured document types, and can be narrowed by a nature id or a
 * stock flow. The string overload holds the main selection logic. The nature overload routes into
 * it, and the stock-flow overload uses the protected type overload. Every key takes its series
 * from GetDefaultSerie and its number from the subclass's GetNextNumber.
 */
using System;
using RalnoRa.Entities;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Framework;

namespace RalnoRa.Business
{
    public abstract class DocumentManager : BindableBase
    {

		/// <summary>
		/// Set only by the constructor. It picks which configured document types belong to this
		/// manager, and only a Sales manager may use the terminal's default type.
		/// </summary>
		private EDocumentType _docType = EDocumentType.Sales;

		public DocumentManager(EDocumentType docType)
            : base()
        {
			this._docType = docType;
        }
	
		public EDocumentType DocType
		{
			get { return _docType; }
		}

		public CommonStructures.DocumentPrimaryKey GetDefaultDocumentKey(string natureId)
		{
			CommonStructures.DocumentPrimaryKey docKey = new CommonStructures.DocumentPrimaryKey();

			var CurrentUser = SystemSettings.CurrentUser;
			// With no session user, one is loaded by the global employee number. A failure is
			// logged and CurrentUser stays null, so the type then comes from the terminal or the
			// configured list.
			if (CurrentUser == null)
			{
				try
				{
					var bus = new UserProvider();
					CurrentUser = bus.Get(GlobalVars.GlobalEmployeeNumber);
				}
				catch (Exception e)
				{
					Log.Write(e);
				}
			}
			docKey.Series = GetDefaultSerie();

			// Priority: the user's default type, then the terminal default for Sales managers
			// only, then the first configured type whose DocumentType equals this manager's.
			if (CurrentUser != null && CurrentUser.DefaultDocumentTypeId != 0)
			{
				docKey.Type = CurrentUser.DefaultDocumentTypeId;
			}
			else if (IniFile.TerminalConfiguration.DefaultDocumentTypeId != 0 && this._docType == EDocumentType.Sales)
			{
				docKey.Type = IniFile.TerminalConfiguration.DefaultDocumentTypeId;
			}
			else
			{
				var firstDocType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)this._docType);
				if (firstDocType != null)
				{
					docKey.Type = firstDocType.Id;
				}
			}

			// The chosen type is kept if it matches the nature; otherwise it is replaced. Example:
			// with types 3 (FT, inactive), 5 (FT) and 7 (FT), a type of 7 is kept, while a type of
			// 2 becomes 5, the first active match.
			if (!String.IsNullOrEmpty(natureId))
			{
				int _defaultSaleType = 0;
				bool found = false;
				foreach (var head in GlobalVars.GlobalListXConfigDocumentsTypes)
				{
					if (head.InvoiceType.Equals(natureId, StringComparison.InvariantCultureIgnoreCase))
					{
						if (_defaultSaleType == 0 && !head.Inactive)
						{
							_defaultSaleType = head.Id;
						}

						if (head.Id == docKey.Type)
						{
							found = true;
							break;
						}
					}
				}
				// If no configured type matches the nature, _defaultSaleType is still 0 and the
				// key's type becomes 0.
				if (!found)
				{
					docKey.Type = _defaultSaleType;
				}
			}

			// The creation date that GetNextNumber returns is not used by this overload.
			DateTime createDate;
			docKey.Number = GetNextNumber(docKey.Type, docKey.Series, out createDate);

            return docKey;
        }

		public CommonStructures.DocumentPrimaryKey GetDefaultDocumentKey(DocumentNature Nature = null)
		{
			// A null nature becomes an empty id, which skips the nature matching.
			if (Nature != null)
			{
				return GetDefaultDocumentKey(Nature.KeyId);
			}
			else
			{
				return GetDefaultDocumentKey("");
			}
        }

		public CommonStructures.DocumentPrimaryKey GetDefaultDocumentKey(StockFlow stockFlow)
		{
			XConfigDocumentsTypesBE documentType = null;

			// StockFlow.none accepts any stock document type; any other flow must match exactly.
			// If no stock type is found, the key comes from the general path with no nature.
			if (stockFlow != StockFlow.none)
			{
				documentType = 
					GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)EDocumentType.Stock && x.StockFlow == (int)stockFlow);
            }
			else
			{
				documentType =
					GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)EDocumentType.Stock);
            }
			
			if (documentType != null)
			{
			   DateTime createDate;
			   return GetDefaultDocumentKey(documentType.Id, out createDate);
			}

			return GetDefaultDocumentKey("");
        }

		/// <summary>
		/// Uses the given type unchanged and passes GetNextNumber's creation date out to the
		/// caller. A failed user lookup is logged and does not stop the key from being built.
		/// </summary>
		protected CommonStructures.DocumentPrimaryKey GetDefaultDocumentKey(int type, out DateTime createDate)
		{
			CommonStructures.DocumentPrimaryKey docKey = new CommonStructures.DocumentPrimaryKey();

			var CurrentUser = new UserBE();
			try
			{
				if (SystemSettings.CurrentUser != null)
				{
					CurrentUser = SystemSettings.CurrentUser.Clone();
				}
				else
				{
					var bus = new UserProvider();
					CurrentUser = bus.Get(GlobalVars.GlobalEmployeeNumber);
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
			docKey.Series = GetDefaultSerie();
			docKey.Type = type;
			docKey.Number = GetNextNumber(docKey.Type, docKey.Series, out createDate);

			return docKey;
		}

		/// <summary>
		/// Offline mode replaces the terminal series with the offline series, and 0 falls back to
		/// 1. Example: offline with OfflineSerieId 0 gives 1, not DefaultSerieId.
		/// </summary>
		public int GetDefaultSerie()
		{
			int _defaultSerieID = 1;

			_defaultSerieID = IniFile.TerminalConfiguration.DefaultSerieId;

			if (GlobalVars.IsOffline)
			{
				_defaultSerieID = IniFile.TerminalConfiguration.OfflineSerieId;
			}

			if (_defaultSerieID == 0)
			{
				_defaultSerieID = 1;
			}

			return _defaultSerieID;

		}

	    /// <summary>
	    /// Concrete managers implement these. GetNextNumber is required by every key builder above
	    /// and returns the number plus a creation date for the given type and series.
	    /// </summary>
	    public abstract bool SetType(int type);
		public abstract bool SetSeries(int series);
		public abstract bool SetNumber(int number);
		public abstract bool SetAccount(Account account);
		public abstract bool Init();
		public abstract void Calculate();
		public abstract bool Validate();
		public abstract bool Save();
		public abstract int GetNextNumber(int type, int series, out DateTime createDate);
    }

}
