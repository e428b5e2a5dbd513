/*
 * Two view models for item data. ItemDescriptionViewModel loads the display description and the
 * stored translations for one item or family key, saves them back, and lists languages with those
 * already in use first. ItemIssueViewModel edits the issue attached to one document detail. Its
 * constructor works out the stock flow, the maximum quantity, the negative-stock permission and
 * the origin body guid, builds an ItemIssueProvider from them, and then adopts an existing issue
 * or creates a new one. After that, the ItemIssueId setter and Get look issues up through the
 * provider, Validate and the IDataErrorInfo members check the edits, and Save attaches the issue
 * to the detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using RalnoRa.Framework;

using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
	/// <summary>
	/// Holds the description and translations for one key. Call Load before Save, because Save
	/// deletes and writes by the KeyId and Type that Load sets.
	/// </summary>
	public class ItemDescriptionViewModel : BindableBase
	{
		/// <summary>
		/// Static, so every instance shares one provider.
		/// </summary>
		private static readonly ItemDescriptionProvider ItemDescriptionProvider = new ItemDescriptionProvider();

		#region Properties

		/// <summary>
		/// Gets or Sets Translations.
		/// </summary>
		public List<ItemDescription> Translations { get; set; }
		/// <summary>
		/// Gets or Sets KeyId.
		/// </summary>
		public string KeyId { get; set; }
		/// <summary>
		/// Gets or Sets ItemDescription.
		/// </summary>
		public string ItemDescription { get; set; }
		/// <summary>
		/// Gets or Sets Type.
		/// </summary>
		public ExtraDescriptionType Type { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// For a family, the key is matched against each group Id converted to a string, and First
		/// throws when no group matches.
		/// </summary>
		public void Load(string keyId, ExtraDescriptionType type)
		{
			KeyId = keyId;
			Type = type;

			RaisePropertyChanged("KeyId");

			// An item's name comes from the global item dictionary, a family's from the group list.
			ItemDescription = Type == ExtraDescriptionType.Family ? GlobalVars.GlobalListItemGroups.First(x => x.Id.ToString() == KeyId).Description : GlobalVars.GlobalDictionaryItems[KeyId].Description;
			RaisePropertyChanged("ItemDescription");

			Translations = ItemDescriptionProvider.GetAllItemDescriptionsForKey(KeyId, Type);
			RaisePropertyChanged("Translations");
		}

		/// <summary>
		/// Replaces what is stored rather than merging. Every stored description for KeyId and Type
		/// is deleted first and then the current list is written, so a translation removed from
		/// Translations is gone from storage. Reversing these two calls would delete the rows just
		/// saved.
		/// </summary>
		public void Save()
		{
			ItemDescriptionProvider.DeleteItemDescriptionsForKeyId(this.KeyId, this.Type);
			ItemDescriptionProvider.SaveItemDescriptions(this.Translations);
		}

		/// <summary>
		/// Returns every language code pair, with the languages the provider already uses moved to
		/// the front in ascending order. The sorted list is walked backwards and each match is
		/// inserted at 0. Example: used ["pt","en"] sorts to ["en","pt"]. "pt" goes to the front,
		/// then "en" goes in front of it, giving ["en","pt", rest]. Codes match case-insensitively.
		/// </summary>
		public List<KeyValuePair<string, string>> GetAllLanguages()
		{
			List<KeyValuePair<string, string>> list = Localization.GetAllLanguageCodes();
			List<string> langauges = ItemDescriptionProvider.GetAllLanguages();

			langauges.Sort();

			for (int i = langauges.Count - 1; i >= 0; i--)
			{
				KeyValuePair<string, string> pair = list.FirstOrDefault(x => x.Key.Equals(langauges[i], System.StringComparison.InvariantCultureIgnoreCase));

				// FirstOrDefault on KeyValuePair yields a default pair with a null Key when
				// nothing matches, so this skips used languages that have no code pair.
				if (string.IsNullOrWhiteSpace(pair.Key) == false)
				{
					int posToRemove = list.IndexOf(pair);

					list.RemoveAt(posToRemove);

					list.Insert(0, pair);
				}
			}

			return list;
		}
		#endregion
	}

	/// <summary>
	/// Edits one issue of a document detail. It implements IDataErrorInfo so bound fields show
	/// per-field errors.
	/// </summary>
	public class ItemIssueViewModel : BindableBase, System.ComponentModel.IDataErrorInfo
	{
		private ItemIssueProvider _provider;
		private Guid _originBodyGuid = Guid.Empty;
		private bool _isSales;
		private bool _isNew;
		private bool _isLast;
		private bool _hasDuplicate;
		private decimal _maxQuantity;
		private bool _canMultiplesIssues;
		private List<ItemIssue> _listItemIssues = new List<ItemIssue>();
		private ItemIssue _itemIssue;
		private DocumentDetail _detail;
		private StockFlow _stockFlow;
		private ItemBE _item;
		private bool _allowNegativeStock;
		private bool _controlStock;
		private int _warehouse;

		/// <summary>
		/// Order matters. _canMultiplesIssues is read from the incoming flow before inventory is
		/// rewritten to ingoing. _maxQuantity and _warehouse must be set before NewEntity, which
		/// uses them. The two Fill methods must run before the provider is built, because their
		/// results are passed to it. A maxQuantity of zero means the detail's quantity.
		/// </summary>
		public ItemIssueViewModel(RequestItemIssueInfoEventArgs args, bool loadList = true, decimal maxQuantity = 0, DbUniversal context = null)
		{
			if (context == null)
			{
				context = Db.CurrentDatabase;
			}

			_isSales = args.IsSales;
			_detail = args.OriginalDetail;

			_stockFlow = args.StockFlow;
			_canMultiplesIssues = _stockFlow == StockFlow.inventory;
			if (maxQuantity == decimal.Zero)
			{
				_maxQuantity = _detail.Quantity;
			}
			else
			{
				_maxQuantity = maxQuantity;
			}

			if (_stockFlow == StockFlow.inventory)
			{
				_stockFlow = StockFlow.ingoing;
			}

			_item = _detail.Item;

			_warehouse = _detail.OriginWarehouse;
			_controlStock = _item.StockControl;
			FillAllowNegativeStock();
			FillOriginBodyGuid();

			// When args carries issues, only the first one is used.
			if (args.ItemIssues == null || args.ItemIssues.Count == 0)
			{
				NewEntity();
			}
			else
			{
				_itemIssue = args.ItemIssues[0];

				// Criar issue com preço de venda TI para ser utilizado se transformar documento em ATCUD
				if (_itemIssue.IsNew == true && _isSales == true)
				{
					_itemIssue.RetailPrice = _detail.Price.TaxIncludedPrice;
				}
			}

			_provider = new ItemIssueProvider(context, _stockFlow, _originBodyGuid, _controlStock, _allowNegativeStock);

			if (loadList)
			{
				// With loadList false, ListItemIssues stays an empty list.
				_listItemIssues = _provider.GetAll(_detail.ItemKeyId, _warehouse);
			}
		}

		/// <summary>
		/// For a sales detail, takes the first reference whose destination is this detail and whose
		/// relation is ReferenceOrigin or Conversion. Its origin body guid is used only when the
		/// origin document type changes stock and has a stock flow. In every other case the guid
		/// stays Guid.Empty.
		/// </summary>
		private void FillOriginBodyGuid()
		{
			var sddetail = _detail as SalesDocumentDetail;
			if (sddetail != null && sddetail.DetailReferences != null && sddetail.DetailReferences.Count > 0)
			{
				var refer = sddetail.DetailReferences.FirstOrDefault(x => x.DestinationBodyGuid == sddetail.Guid &&
				                                                          (x.RelationType == DocumentRelationType.ReferenceOrigin ||
				                                                           x.RelationType == DocumentRelationType.Conversion));
				if (refer != null && refer.OriginDocIdentifier.TypeEntity.StockBehaviour != (int) StockBehaviourTypesEnum.DoesntChangeStock &&
				    refer.OriginDocIdentifier.TypeEntity.StockFlow != (int)StockFlow.none)
				{
					this._originBodyGuid = refer.OriginBodyGuid;
				}
			}
		}

		/// <summary>
		/// The item's explicit AllowIssue or NotAllowIssue wins. Any other value defers to the
		/// origin warehouse's flag. If that warehouse is not found, the value stays false.
		/// </summary>
		private void FillAllowNegativeStock()
		{
			if (_item.NegativeStockPermission == (int) NegativeStockPermissionEnum.AllowIssue)
			{
				_allowNegativeStock = true;
			}
			else
			{
				if (_item.NegativeStockPermission == (int) NegativeStockPermissionEnum.NotAllowIssue)
				{
					_allowNegativeStock = false;
				}
				else
				{
					WarehouseBE warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == _detail.OriginWarehouse);

					if (warehouse != null && warehouse.AllowNegativeStock)
					{
						_allowNegativeStock = true;
					}
				}
			}
		}

		public List<ItemIssue> ListItemIssues
		{
			get { return _listItemIssues; }
		}

		public ItemIssue ItemIssue
		{
			get { return _itemIssue; }
			// Null is ignored. The JSON round trip builds a new ItemIssue instance, so later edits
			// do not touch the selected object. The quantity already entered is kept. The current
			// _itemIssue must be non-null here.
			set
			{
				if (value != null)
				{
					var oldQty = _itemIssue.Quantity;

					this._itemIssue = JsonConvert.DeserializeObject<ItemIssue>(JsonConvert.SerializeObject(value));
					this._itemIssue.Quantity = oldQty;

					_isNew = false;
					this.RaiseProperties();
				}
			}
		}

		public string ItemIssueId
		{
			get { return ItemIssue.IssueId; }
			// Empty or unchanged ids are ignored. A found issue is refused when the code is
			// online, stock is controlled, the flow is outgoing, negative stock is not allowed and
			// the issue's quantity is at most zero. Raising ItemIssueId makes the binding re-read
			// the previous id. An unknown id becomes a new issue only if CanAddNewItemIssue allows
			// it.
			set
			{
				if (string.IsNullOrEmpty(value) == false && value != ItemIssue.IssueId)
				{
					ItemIssue issue = _provider.Get(_detail.ItemKeyId, value, _warehouse);

					if (issue != null)
					{
						if (GlobalVars.IsOffline == false && this._controlStock == true && _stockFlow == StockFlow.outgoing && _allowNegativeStock == false && issue.Quantity <= 0)
						{
							MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(46609));
							RaisePropertyChanged("ItemIssueId");
							return;
						}

						this.ItemIssue = issue;
						this.RaiseProperties();
					}
					else
					{
						// Must be set before CanAddNewItemIssue is read, since its refusal rule
						// depends on _isNew.
						_isNew = true;

						if (CanAddNewItemIssue == false)
						{
							if (GlobalVars.IsOffline == true)
							{
								MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(46610));
							}
							else
							{
								MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(46611));
							}

							RaisePropertyChanged("ItemIssueId");
							// Restores _isNew from the issue still in place after the refusal.
							_isNew = ItemIssue.IsNew;
						}

						else
						{
							if (_isNew == true)
							{
								var qty = _itemIssue.Quantity;

								// NewEntity resets the quantity to _maxQuantity and clears _isNew,
								// so the typed id and the previous quantity are applied again
								// afterwards.
								NewEntity();
								_itemIssue.IssueId = value;
								_itemIssue.Quantity = qty;

								RaiseProperties();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Offline is always false, and no stock control is always true. With stock control, when
		/// negative stock is not allowed, a pending new issue is refused unless the flow is
		/// ingoing.
		/// </summary>
		public bool CanAddNewItemIssue
		{
			get
			{
				if (GlobalVars.IsOffline)
				{
					return false;
				}
				if (_controlStock == false)
				{
					//Não esta a controlar stock, deve permitir
					return true;
				}

				if (_controlStock == true && _allowNegativeStock == false && _isNew == true && _stockFlow != StockFlow.ingoing)
				{
					//Não permitir nova linha com stock a zero ou negativa - nao permitir mudar o issue num outgoing se ele nao existir
					return false;
				}

				return true;
			}
		}

		public bool CanEditItemIssue
		{
			get { return this.ItemIssue.IsNew; }
		}

		public string MaskCurrency
		{
			get
			{
				return GlobalVars.GlobalCurrency.MaskCurrency(true, true);
			}
		}

		public decimal Quantity
		{
			get { return this._itemIssue.Quantity; }
			set { this._itemIssue.Quantity = value; }
		}

		public bool HasDuplicate
		{
			get { return _hasDuplicate; }
		}

		public bool IsLast
		{
			get { return _isLast; }
			set
			{
				_isLast = value;
				RaisePropertyChanged("IsLast");
			}
		}

		public bool CanMultiplesIssues
		{
			get { return this._canMultiplesIssues; }
		}

		public FindItemIssueDelegate FindItemIssue { get; set; }
		public CheckIssueQuantityDelegate CheckQuantity { get; set; }

		public string MaskCulture
		{
			get
			{
				return System.Threading.Thread.CurrentThread.CurrentCulture.Name;
			}
		}

		/// <summary>
		/// Example: with 3 stock decimal places the mask ends in "##0.000".
		/// </summary>
		public string QuantityMask
		{
			get
			{
				return "###,###,###,###,###,##0." + new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces);
			}
		}

		#region Public Methods

		/// <summary>
		/// Appends the current issue, creating the list when it is null. Calling Save twice adds
		/// the same issue twice.
		/// </summary>
		public void Save()
		{
			if (_detail.ItemIssues != null)
			{
				_detail.ItemIssues.Add(_itemIssue);
			}
			else
			{
				_detail.ItemIssues = new List<ItemIssue>(1) { _itemIssue };
			}
		}

		/// <summary>
		/// sum includes this issue's own quantity, so adding it back gives what this issue may
		/// still take. Example: detail 10, sum 7, this issue 3 gives 10 - 7 + 3 = 6.
		/// </summary>
		public void UpdateMaxQuantity(decimal sum)
		{
			_maxQuantity = _detail.Quantity - sum + _itemIssue.Quantity;
		}

		/// <summary>
		/// Replaces the current issue with the provider's result. It sets _itemIssue to null and
		/// returns null under the same outgoing zero-stock rule as the ItemIssueId setter, or when
		/// CanAddNewItemIssue refuses. An unknown id yields a new issue with the given id and
		/// warehouse.
		/// </summary>
		public ItemIssue Get(string itemKeyId, string issueId, int warehouseId)
		{
			_itemIssue = _provider.Get(itemKeyId, issueId, warehouseId);
			if (_itemIssue != null)
			{
				if (GlobalVars.IsOffline == false && this._controlStock && _stockFlow == StockFlow.outgoing && _allowNegativeStock == false && _itemIssue.Quantity <= 0)
				{
					_itemIssue = null;
					return _itemIssue;
				}

				if (CanAddNewItemIssue == false)
				{
					_itemIssue = null;
					return _itemIssue;
				}
			}
			else
			{
				NewEntity();
				ItemIssue.IssueId = issueId;
				ItemIssue.WarehouseId = warehouseId;
			}


			return _itemIssue;
		}

		/// <summary>
		/// The default return week is the week of year, under the current culture's calendar rules,
		/// of the date seven days from now. The year is that date's year, so a date falling in
		/// January uses the new year. The quantity defaults to _maxQuantity.
		/// </summary>
		public void NewEntity()
		{
			var pp = System.Globalization.DateTimeFormatInfo.CurrentInfo;
			var weekDate = DateTime.Now.AddDays(7);

			_itemIssue = new ItemIssue
			{
				ItemKeyId = this._item.KeyId,
				ReturnWeek = pp.Calendar.GetWeekOfYear(weekDate, pp.CalendarWeekRule, pp.FirstDayOfWeek),
				ReturnYear = weekDate.Year,
				Quantity = _maxQuantity,
				WarehouseId = _warehouse
			};

			if (_isSales)
			{
				_itemIssue.RetailPrice = _detail.Price.TaxIncludedPrice;
			}

			this._isNew = false;

			RaiseProperties();
		}

		public void RaiseProperties()
		{
			RaisePropertyChanged("ItemIssueId");
			RaisePropertyChanged("ItemIssue");
			RaisePropertyChanged("CanEditItemIssue");
		}

		/// <summary>
		/// Collects every failing rule rather than stopping at the first. The return-week check
		/// applies only while _isNew is set. Example: in week 20, an issue with week 18 of the
		/// current year fails, while week 18 of next year passes.
		/// </summary>
		public FunctionResponse Validate()
		{
			FunctionResponse fr = new FunctionResponse(true);
			if (string.IsNullOrEmpty(_itemIssue.IssueId))
				fr.AppendError(Language.Translate(46612));

			if (string.IsNullOrEmpty(_itemIssue.IssueId) == false && (_itemIssue.IssueId.Length < 2 || _itemIssue.IssueId.Length > 6))
			{
				fr.AppendError(Language.Translate(46613));
			}

			var pp = System.Globalization.DateTimeFormatInfo.CurrentInfo;
			var currentWeek = pp.Calendar.GetWeekOfYear(DateTime.Now, pp.CalendarWeekRule, pp.FirstDayOfWeek);
			var yearNow = DateTime.Now.Year;

			if (_isNew && _itemIssue.ReturnWeek < currentWeek && _itemIssue.ReturnYear <= yearNow)
			{
				fr.AppendError(Language.Translate(46614));
			}

			if (_controlStock && !_isNew && _stockFlow == StockFlow.outgoing && !_allowNegativeStock && _itemIssue.Quantity < _detail.Quantity)
			{
				fr.AppendError(Language.Translate(46615));
			}

			return fr;
		}

		/// <summary>
		/// Quantity must be above 0 and at most _maxQuantity. The id is checked only when
		/// FindItemIssue is set and the id is non-empty. Reading this column also updates
		/// HasDuplicate.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				string result = string.Empty;
				switch (columnName)
				{
					case "Quantity":
						{
							if (_itemIssue.Quantity > _maxQuantity)
							{
								result = string.Format(Language.Translate(39636), _maxQuantity);
							}
							else if (_itemIssue.Quantity <= 0)
							{
								result = Language.Translate(39635);
							}

							break;
						}
					case "ItemIssueId":
						{
							if (FindItemIssue != null && !string.IsNullOrEmpty(_itemIssue.IssueId))
							{
								if (FindItemIssue(_itemIssue.IssueId))
								{
									result = Language.Translate(46662);
									_hasDuplicate = true;
									return result;
								}

								_hasDuplicate = false;

								if (_itemIssue.IssueId.Length < 2 || _itemIssue.IssueId.Length > 6)
								{
									result = Language.Translate(46613);
								}
							}

							break;
						}
				}

				return result;
			}
		}

		/// <summary>
		/// Returns the first failing check only. Here the id must have 5 or 6 characters.
		/// </summary>
		public string Error
		{
			get
			{
				if (_itemIssue.Quantity > _maxQuantity)
				{
					return string.Format(Language.Translate(39636), _maxQuantity);
				}

				if (_itemIssue.Quantity <= 0)
				{
					return Language.Translate(39635);
				}

				if (string.IsNullOrEmpty(_itemIssue.IssueId) == false && (_itemIssue.IssueId.Length < 5 || _itemIssue.IssueId.Length > 6))
				{
					return Language.Translate(46613);
				}

				return string.Empty;
			}
		}

		#endregion
	}
}
