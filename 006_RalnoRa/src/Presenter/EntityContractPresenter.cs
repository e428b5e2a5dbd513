namespace RalnoRa.Presenter
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Entities;
    using Framework;
    using Data.Providers;
    using GC.Core.Presenter;
    using static RalnoRa.Utils.Localization;
    using RalnoRa.Utils;

    /// <summary>
    /// EntityContractPresenter
    /// </summary>
    public class EntityContractPresenter : PresenterBase<EntityContract>
    {
        /// <summary>
        /// Data
        /// </summary>
        private EntityContractProvider _provider = new EntityContractProvider();
        private EntityContractGroupProvider _groupProvider = new EntityContractGroupProvider();
        private EntityContractTypeProvider _typeProvider = new EntityContractTypeProvider();
        private CovenantsAgreementPresenter _covPresenter = new CovenantsAgreementPresenter();

        /// <summary>
        /// Collect the data
        /// </summary>
        private List<CovenantsAgreement> _covList;
        private List<EntityContract> _list;
        private List<EntityContractGroup> _groupList;
        private List<EntityContractType> _typeList;

        private bool _forceLoad;

        /// <summary>
        /// An empty value means no filter. It is set through SetEntityId and applied by
        /// GetEntityList.
        /// </summary>
        private string _entityKeyIdFilter = string.Empty;

        public EntityContractPresenter(bool forceLoad = false) : base()
        {
            _forceLoad = forceLoad;
        }

        public List<EntityContract> List
        {
            get
            {
                if (_list == null)
                {
                    _list = this.GetEntityList();
                }

                return _list;
            }
            set
            {
                _list = value;
            }
        }

        /// <summary>
        /// Loaded once from the provider and kept for the life of the presenter.
        /// </summary>
        public List<EntityContractGroup> EntityContractGroupList
        {
            get
            {
                if (_groupList == null)
                {
                    _groupList = _groupProvider.GetAll();
                }

                return _groupList;
            }
        }

        /// <summary>
        /// Loaded once from the provider and kept for the life of the presenter.
        /// </summary>
        public List<EntityContractType> EntityContractTypeList
        {
            get
            {
                if (_typeList == null)
                {
                    _typeList = _typeProvider.GetAll();
                }

                return _typeList;
            }
        }

        /// <summary>
        /// Built once. The first entry is a placeholder with a Guid.Empty Id and a translated
        /// description, followed by the loaded agreements.
        /// </summary>
        public List<CovenantsAgreement> CovenantAgreementList
        {
            get
            {
                if (_covList == null)
                {
                    _covPresenter.LoadCovenantsAgreementList();
                    _covList = new List<CovenantsAgreement>();
                    CovenantsAgreement _covAgreement = new CovenantsAgreement() { Id = System.Guid.Empty,
                                                                                  Description = Language.Translate(41695)
                    };
                    _covList.Add(_covAgreement);
                    _covList.AddRange(_covPresenter.GetEntityList());
                }

                return _covList;
            }
        }

        #region PresenterBase Members

        /// <summary>
        /// Gets an Entity 
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public override EntityContract GetEntity<K>(K id)
        {
            // Only int keys are accepted. Any other K returns null without a lookup.
            if (id is int)
            {
                return _provider.Get((int)System.Convert.ChangeType(id,typeof(int)));
            }
            return null;
        }

        /// <summary>
        /// Gets the entity list
        /// </summary>
        /// <param name="LoadFullData"></param>
        /// <returns></returns>
        public override List<EntityContract> GetEntityList(bool LoadFullData = false)
        {
            // With a filter set, only contracts for that entity KeyId are loaded. The result
            // replaces the cached list either way.
            if (_entityKeyIdFilter == string.Empty)
            {
                _list = _provider.GetAll();
            }
            else
            {
                _list = _provider.GetByEntityKeyId(_entityKeyIdFilter);
            }
            return _list;
        }


        /// <summary>
        /// Save Entity
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        public override bool Save(EntityContract value, bool isNew)
        {
            // Any exception from the provider becomes false. New contracts are added to the cache
            // only if it is already loaded; an unloaded cache picks them up on its next full load.
            try
            {
                _provider.Save(value, isNew);
                if (isNew && this._list != null)
                {
                    this._list.Add(value);
                }
                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Delete Entity
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool Delete(EntityContract value)
        {
            var result = MessageResult.None;

            if (Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                result = MessageDispatcher.Show(Language.Translate(41696), Language.Translate(41692), MessageButton.YesNo, MessageImage.Question);

            // With confirmation turned off, result stays None and the delete goes ahead. With it
            // on, only a Yes answer goes ahead.
            if (result == MessageResult.Yes || !Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                if (this._provider.Delete(value))
                {
                    // Reading List here loads it first if it is not cached. Remove matches by
                    // Equals.
                    this.List.Remove(value);
                    MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(41697));
                    return true;
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(36153), Language.Translate(36155));
                }
            }

            return false;
        }

        /// <summary>
        /// Get all values from this presenter
        /// </summary>
        /// <param name="LoadFullData"></param>
        /// <returns></returns>
        public override IList GetAll(bool LoadFullData = false)
        {
            return this.GetEntityList();
        }
        
        /// <summary>
        /// Save an entity contract to the database
        /// </summary>
        /// <param name="value">value as object</param>
        /// <param name="isNew">New or not</param>
        /// <returns>Boolean</returns>
        public override bool Save(object value, bool isNew)
        {
            return (value is EntityContract && Save((value as EntityContract), isNew));
        }

        /// <summary>
        /// Delete an entity contract from the database
        /// </summary>
        /// <param name="value">value as object</param>
        /// <returns>Boolean</returns>
        public override bool Delete(object value)
        {
            return (value is EntityContract && Delete((value as EntityContract)));
        }
        #endregion
        
        /// <summary>
        /// Validates an entity contract 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        public FunctionResponse Validate(EntityContract value, bool isNew, bool forDeletion)
        {
            // Starts out successful. It fails only for a new contract, not being deleted, whose Id
            // already exists in the database, and that Id is formatted into the error text.
            FunctionResponse response = new FunctionResponse() { Success = true };

            if (!forDeletion && isNew && this._provider.Exists(value.Id))
            {
                response.Success = false;

                response.ErrorList.Add(string.Format(RalnoRa.Utils.Localization.Language.Translate(41698), value.Id));
            }

            return response;
        }

        /// <summary>
        /// Gets an Entity Contract
        /// </summary>
        /// <param name="id">File Id</param>
        /// <returns>EntityContract</returns>
        public EntityContract Get(int id)
        {
            return _provider.Get(id);
        }
            
        /// <summary>
        /// Gets the next entity contract identifier
        /// </summary>
        /// <returns>Integer</returns>
        public int GetNextId()
        {
            // The next id is the highest cached Id plus one, so Ids 3 and 8 give 9, and an empty
            // list gives 1. While a filter is active the cache holds one entity's contracts only,
            // so the maximum comes from all contracts loaded from the provider instead.
            List<EntityContract> all = _entityKeyIdFilter == string.Empty ? this.List : _provider.GetAll();
            if (all != null && all.Count > 0)
            {
                return all.Max(o => o.Id) + 1;
            }

            return 1;
        }

        /// <summary>
        /// Sets the filter Id for contracts
        /// </summary>
        /// <param name="EntityKeyId">Account EntityKeyId </param>
        /// <returns>False if the filter could not be set</returns>
        public bool SetEntityId(string EntityKeyId)
        {
            try
            {
                // A null or empty key clears the filter.
                if (string.IsNullOrEmpty(EntityKeyId))
                {
                    _entityKeyIdFilter = string.Empty;
                }
                else if (GlobalVars.GlobalListEntity.Find(x => x.KeyId.Equals(EntityKeyId, System.StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    _entityKeyIdFilter = EntityKeyId;
                }
                // Setting the filter does not reload List. GetEntityList must run for it to take
                // effect.
                return true;
            }
            catch (System.Exception) 
            {
                _entityKeyIdFilter = string.Empty;
                return false;
            }
        }

        public bool HasDocuments(int EntityContractId)
        {
            return _provider.HasDocuments(EntityContractId);
        }

        public decimal GetInvoiceKmsFromIntervention(System.Guid guid)
        {
            return _provider.GetInvoiceKmsFromIntervention(guid);
        }
    }
}
