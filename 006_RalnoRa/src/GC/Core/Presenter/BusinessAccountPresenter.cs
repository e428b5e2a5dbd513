/*
 * Keeps GlobalVars.GlobalListBusinessAccount in step with BusinessAccountProvider. Saves and
 * deletes go to the provider first, and only on success is the cached list changed,
 * DataOperationsManager informed and attached subscribers notified. Reads mostly come from that
 * cached list, optionally filtered by the account type given to the constructor, where 0 means all
 * types. Each instance registers with SubscriberManager when built and detaches in its finalizer.
 * It also serves as an entity lookup for search fields and builds account choice lists with a
 * leading empty option.
 */
namespace RalnoRa.GC.Core.Presenter
{
	using System.Collections;
	using System.Collections.Generic;
	using System;
	using System.Linq;

	using RalnoRa.Entities;
	using RalnoRa.Framework;
	using RalnoRa.Data;
	using RalnoRa.Utils;
	using static RalnoRa.Utils.Localization;
	using RalnoRa.GC.Core.ViewModel;


	using Crh = RalnoRa.GC.Core.Utils;

	public class BusinessAccountPresenter : PresenterBase<BusinessAccount>, IProvider, RalnoRa.GC.Reports.Utils.IEntityLookup<BusinessAccount, int>
	{

		/// <summary>
		/// One provider instance is shared by the presenter's methods; GetDescription creates its
		/// own.
		/// </summary>
		private BusinessAccountProvider bAccountProvider = new BusinessAccountProvider();
		/// <summary>
		/// Zero, the default from the parameterless constructor, disables the type filter in
		/// GetEntityList and GetEntity.
		/// </summary>
		private int _accountType;

		public BusinessAccountPresenter() : base()
		{
			SubscriberManager.Attach(this);
		}

		public BusinessAccountPresenter(int accountType) : base()
		{
			this._accountType = accountType;
			SubscriberManager.Attach(this);
		}

		/// <summary>
		/// Detach runs only when the instance is finalized, not when a caller stops using it.
		/// </summary>
		~BusinessAccountPresenter()
		{
			SubscriberManager.Detach(this);
		}

		#region Data Provider Methods

		public override bool Save(BusinessAccount account, bool isNew)
		{
			try
			{
				if (isNew)
				{
					// The cache is appended and subscribers notified only after the provider
					// reports success.
					if (bAccountProvider.Save(account, true))
					{
						DataOperationsManager.OnCreate(account);
						GlobalVars.GlobalListBusinessAccount.Add(account);
						Notify(typeof(BusinessAccount), account, NotifyingAction.Create);
						return true;
					}

					return false;
				}
				else
				{
					if (bAccountProvider.Save(account, false))
					{
						DataOperationsManager.OnUpdate(account);
						int index = GlobalVars.GlobalListBusinessAccount.FindIndex(x => x.Id == account.Id);
						// Read back after saving, so the cached entry and the notified entity are
						// the stored version rather than the object passed in.
						account = bAccountProvider.Get(account.Id);
						GlobalVars.GlobalListBusinessAccount[index] = account;
						Notify(typeof(BusinessAccount), account, NotifyingAction.Update);
						return true;
					}

					return false;
				}
			}
			catch
			{
				return false;
			}
		}

		public override bool Delete(BusinessAccount account)
		{
			// The delete permission name is BusinessAccountViewModel plus ".delete". Without it
			// the user is told, and nothing is deleted.
			if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(BusinessAccountViewModel).Name + ".delete"))
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Information,
					Language.Translate(36175),
					Language.Translate(36176)
					);

				return false;
			}

			MessageResult result = MessageResult.OK;

			if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
			{
				result = MessageDispatcher.Show(Language.Translate(36177), Language.Translate(36178), MessageButton.YesNo, MessageImage.Question);
			}

			if (result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
			{
				// A null account skips the provider and shows the failure message.
				if (account != null && bAccountProvider.Delete(account))
				{
					// Cashier accounts also lose their BlindCloseConfig, keyed by the account id
					// as SecondaryId. It is deleted only if Get finds one.
					if (account.Type == (int)BusinessAccountType.Cashier)
					{
						BlindCloseConfig blindCloseConfig = new BlindCloseConfig() { SecondaryId = account.Id.ToString() };
						ConfigProvider configProvider = new ConfigProvider();
						if (configProvider.Get(blindCloseConfig))
						{
							configProvider.Delete(blindCloseConfig);
						}
					}
					DataOperationsManager.OnDelete(account);
					int index = GlobalVars.GlobalListBusinessAccount.FindIndex(x => x.Id == account.Id);
					GlobalVars.GlobalListBusinessAccount.RemoveAt(index);
					MessageDispatcher.ViewMessage(Language.Translate(36179), Language.Translate(36180, account.Name));
					Notify(typeof(BusinessAccount), account, NotifyingAction.Delete);

					return true;
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Information,
						Language.Translate(36179),
						Language.Translate(36181)
						);
					return false;
				}
			}

			return false;
		}

		public override bool Save(object value, bool isNew)
		{
			return this.Save((BusinessAccount)value, isNew);
		}

		public override bool Delete(object value)
		{
			return this.Delete((BusinessAccount)value);
		}

        /// <summary>
        /// Checks documents, bank receipts and configuration in that order. The first hit shows its
        /// message and returns false. Exceptions from the provider are not caught here, unlike in
        /// HasBankReceipts below.
        /// </summary>
        public override bool CanDelete(object value)
        {
            BusinessAccount businessAccount = (BusinessAccount)value;
            if (bAccountProvider.HasDocumentsAssociated(businessAccount.Id))
            {
				MessageDispatcher.ViewMessage(ViewMessageImage.Information,
					Language.Translate(36182),
					Language.Translate(36183)
					);

				return false;
			}

            if (bAccountProvider.HasBankReceipts(businessAccount.Id))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information,
                    Language.Translate(41638),
                    Language.Translate(41639)
                    );

                return false;
            }

            if (bAccountProvider.HasConfigAssociated(businessAccount.Id))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information,
                    Language.Translate(36182),
                    Language.Translate(37264)
                    );

                return false;
            }

            return true;
        }

        public bool HasDocumentsAssociated(int accountID)
		{
			return bAccountProvider.HasDocumentsAssociated(accountID);
		}

		public override System.Collections.IList GetAll(bool LoadFullData = false)
		{
			return GetEntityList(LoadFullData);
		}

		public override List<BusinessAccount> GetEntityList(bool LoadFullData = false)
		{
			// With no type filter, the shared cached list itself is returned, so changes made by
			// callers change the cache. With a filter, a new list is built.
			if (_accountType == 0)
			{
				return GlobalVars.GlobalListBusinessAccount;
			}
			else
			{
				return new List<BusinessAccount>(GlobalVars.GlobalListBusinessAccount.Where(x => x.Type == _accountType));
			}
		}

		/// <summary>
		/// Unlike GetEntityList, this reads from the provider, passing the type filter when one is
		/// set.
		/// </summary>
		public override BusinessAccount GetEntity<K>(K id)
		{
			if (_accountType == 0)
			{
				return bAccountProvider.Get((int)Convert.ChangeType(id, typeof(int)));
			}
			else
			{
				return bAccountProvider.Get((int)Convert.ChangeType(id, typeof(int)), _accountType);
			}
		}

		/// <summary>
		/// Used to populate UI controls. For querying data from the presentation layer
		/// use GlobalVars.GlobalListBusinessAccount instead.
		/// </summary>
		public BusinessAccount GetBusinessAccountFromGlobalVars(int index)
		{
			// Out-of-range indexes, including -1, give null instead of throwing.
			if (index >= 0 && index < GlobalVars.GlobalListBusinessAccount.Count)
			{
				return GlobalVars.GlobalListBusinessAccount[index];
			}

			return null;
		}

		public int GetNextFreeAccountId()
		{
			return bAccountProvider.GetNextFreeBusinessAccountId();
		}

		public int LastAccountIndex
		{
			get
			{
				// Gives -1 when the cache is empty.
				return GlobalVars.GlobalListBusinessAccount.Count - 1;
			}
		}

		public BusinessAccount GetFromGlobalVars(int accountId)
		{
			return GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == accountId);
		}

		public int GetBusinessAccountIndex(BusinessAccount businessAccount)
		{
			return GlobalVars.GlobalListBusinessAccount.FindIndex(x => x.Id == businessAccount.Id);
		}

		public bool UpdateBalance(int accountId, decimal balance)
		{
			// GetEntity applies the type filter, so an account of another type is not found and
			// false is returned. Saving through Save also refreshes the cache and notifies
			// subscribers.
			BusinessAccount businessAccount = GetEntity(accountId);
			if (businessAccount != null)
			{
				businessAccount.Balance = balance;
				return Save(businessAccount, false);
			}
			return false;
		}

		public bool HasConfigAssociated(int accountID)
		{
			return bAccountProvider.HasConfigAssociated(accountID);
		}

		public bool HasBankReceipts(int bankAccountId)
		{
			try
			{
				return bAccountProvider.HasBankReceipts(bankAccountId);
			}
			catch (Exception)
			{
				// Any exception counts as having receipts, so a failed check leans toward
				// blocking.
				return true;
			}
		}
		#endregion

		#region IProvider Members

		private string _providerKey = Guid.NewGuid().ToString();
		private List<ISubscriber> _subscribers = new List<ISubscriber>();

		public string ProviderKey
		{
			get { return _providerKey; }
		}

		public IList<ISubscriber> Subscribers
		{
			get
			{
				return this._subscribers;
			}
			set
			{
				// The setter casts, so an IList that is not a List<ISubscriber> throws
				// InvalidCastException.
				this._subscribers = (List<ISubscriber>)value;
			}
		}

		List<System.Type> _providingTypes = new List<Type>() { typeof(BusinessAccount) };
		public IEnumerable<Type> ProvidingTypes
		{
			get { return this._providingTypes; }
		}

		public void Notify(Type notifyingType, Object entity, NotifyingAction action)
		{
			foreach (ISubscriber subscriber in _subscribers)
			{
				// A subscriber is updated only if its SubscribingTypes include notifyingType.
				if (subscriber.SubscribingTypes.Contains(notifyingType))
				{
					subscriber.Update(notifyingType, entity, action);
				}
			}
		}

		public void Attach(ISubscriber subscriber)
		{
			// Duplicates are recognized by SubscriberKey. Detach, by contrast, removes by
			// List.Remove equality, which for classes without an Equals override is reference
			// identity.
			if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
			{
				_subscribers.Add(subscriber);
			}
		}

		public void Detach(ISubscriber subscriber)
		{
			_subscribers.Remove(subscriber);
		}

		#endregion

		#region IEntityLookup<BusinessAccount, int> Members

		public BusinessAccount Find(object parent, string searchString, out int EntityKeyId, out string description)
		{
			// parent is ignored, and the search runs against this presenter.
			return this.Find(searchString, out EntityKeyId, out description);
		}

		public BusinessAccount Find(string searchString, out int EntityKeyId, out string description)
		{
			EntityKeyId = 0;
			description = "";

			BusinessAccount value = new BusinessAccount();
			value = Crh.Search.FindEntity<BusinessAccount>(this, value, searchString);

			// When nothing is found, null is returned with key 0 and an empty description.
			if (value != null)
			{
				EntityKeyId = value.Id;
				description = value.Description;
			}
			return value;
		}

		public BusinessAccount Find(object parent, List<BusinessAccount> list, string searchString, out int EntityKeyId, out string description)
		{
			EntityKeyId = 0;
			description = "";

			BusinessAccount value = new BusinessAccount();
			value = Crh.Search.FindEntity<BusinessAccount>(list, value, searchString);
			if (value != null)
			{
				EntityKeyId = value.Id;
				description = value.Description;
			}
			return value;
		}

		/// <summary>
		/// EntityKeyId is passed by ref but not changed. When the provider finds nothing, Entity is
		/// null and the result is empty.
		/// </summary>
		public string GetDescription(ref int EntityKeyId, out BusinessAccount Entity)
		{
			BusinessAccountProvider provider = new BusinessAccountProvider();
			Entity = provider.Get(EntityKeyId);
			if (Entity != null)
			{
				return Entity.Description;
			}
			return string.Empty;
		}

		public void GetKeyAndDescription(BusinessAccount value, out int keyId, out string Description)
		{
			keyId = value == null ? 0 : value.Id;
			Description = value == null ? string.Empty : value.Description;
		}
		#endregion

		/// <param name="justAddBankAccounts">Use this to just add bank accounts to the list (besides the null option).</param>
		/// <returns>The locally available business accounts and an empty optional.</returns>
		public List<BusinessAccount> GenerateBusinessAccountsList(bool justAddBankAccounts)
		{
			// The terminal is looked up on every call, although its offline account is used only
			// by the offline predicate.
			int? offlineTerminalAccountId = new TerminalPresenter().GetTerminal(IniFile.Terminal).OfflineDefaultAccountId;
			Predicate<BusinessAccount> predicate;

			// There are three cases: bank accounts only; in offline mode, bank accounts plus the
			// terminal's offline default account; otherwise cashier and bank accounts whose
			// Offline flag is false. Example online: cashier 3 and bank 4, both not offline, plus
			// account 5 of another type give [placeholder, 3, 4].
			if (justAddBankAccounts)
				predicate = x => x.Type == (int)BusinessAccountType.Bank;
			else if (GlobalVars.IsOffline)
				predicate = x => x.Type == (int)BusinessAccountType.Bank || x.Id == offlineTerminalAccountId;
			else
			{				
				predicate = x =>
				{
					if (x != null && ( x.Type == (int)BusinessAccountType.Cashier || x.Type == (int)BusinessAccountType.Bank ) && x.Offline == false)
						return true;
					return false;
				};
			}

			// The placeholder has Id 0 and a translated name and always comes first, so the list
			// is never empty and Id 0 stands for no account.
			BusinessAccount nullBankAccount = new BusinessAccount();
			nullBankAccount.Id = 0;
			nullBankAccount.Name = Language.Translate(14053);

			List<BusinessAccount> cashBusinessAccounts = GlobalVars.GlobalListBusinessAccount.FindAll(predicate);
			List<BusinessAccount> modelBankAccounts = new List<BusinessAccount>(1 + cashBusinessAccounts.Count);
			modelBankAccounts.Add(nullBankAccount);
			modelBankAccounts.AddRange(cashBusinessAccounts);
			
			return modelBankAccounts;
		}
	}
}
