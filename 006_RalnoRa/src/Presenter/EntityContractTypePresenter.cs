namespace RalnoRa.Presenter
{
    using System.Collections.Generic;
    using System.Linq;
    using Entities;
    using Framework;
    using Data.Providers;
    using static RalnoRa.Utils.Localization;

    /// <summary>
    /// EntityContractTypePresenter
    /// </summary>
    public class EntityContractTypePresenter : PresenterBase<EntityContractType>
    {
        /// <summary>
        /// Data
        /// </summary>
        private EntityContractTypeProvider _provider = new EntityContractTypeProvider();

        /// <summary>
        /// Filled on the first read of List. GetEntityList also replaces it on every call.
        /// </summary>
        private List<EntityContractType> _list;
        /// <summary> Gets or Sets the list of EntityContractType </summary>
        public List<EntityContractType> List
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

        #region PresenterBase Members

        /// <summary>
        /// Gets an Entity 
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public override EntityContractType GetEntity<K>(K id)
        {
            // Only int keys are accepted. Any other K returns null without a lookup.
            if (id is int)
            {
                return _provider.Get((int)System.Convert.ChangeType(id, typeof(int)));
            }
            return null;
        }

        /// <summary>
        /// Gets the Entity Contract Type List
        /// </summary>
        /// <param name="LoadFullData"></param>
        /// <returns></returns>
        public override List<EntityContractType> GetEntityList(bool LoadFullData = false)
        {
            // Every call reloads from the provider and overwrites the cache, so GetAll refreshes
            // List as well.
            _list = _provider.GetAll();
            return _list;
        }

        /// <summary>
        /// Save Entity
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        public override bool Save(EntityContractType value, bool isNew)
        {
            // Returns true whenever the provider call does not throw. Only new types are appended
            // to the cached list; updates leave it as is.
            _provider.Save(value, isNew);
            if (isNew)
            {
                this.List.Add(value);
            }

            return true;
        }

        /// <summary>
        /// Delete Entity
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool Delete(EntityContractType value)
        {
            var result = MessageResult.None;

            if (Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                result = MessageDispatcher.Show(Language.Translate(41699), Language.Translate(41692), MessageButton.YesNo, MessageImage.Question);

            // With confirmation turned off, result stays None and the delete goes ahead. With it
            // on, only a Yes answer goes ahead.
            if (result == MessageResult.Yes || !Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                if (this._provider.Delete(value))
                {
                    // The cache changes only after the database delete succeeds. Remove matches by
                    // Equals.
                    this.List.Remove(value);
                    MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(41700));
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
        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return this.GetEntityList();
        }

        /// <summary>
        /// Save an entity contract type to the database
        /// </summary>
        /// <param name="value">value as object</param>
        /// <param name="isNew">New or not</param>
        /// <returns>Boolean</returns>
        public override bool Save(object value, bool isNew)
        {
            // A value of any other type returns false without saving.
            return (value is EntityContractType && Save((value as EntityContractType), isNew));
        }

        /// <summary>
        /// Delete an entity contract type from the database
        /// </summary>
        /// <param name="value">value as object</param>
        /// <returns>Boolean</returns>
        public override bool Delete(object value)
        {
            return (value is EntityContractType && Delete((value as EntityContractType)));
        }
        #endregion

        /// <summary>
        /// Gets an entity contract type from the database
        /// </summary>
        /// <param name="id">Entity Id</param>
        /// <returns>EntityContractType</returns>
        public EntityContractType Get(int id)
        {
            return _provider.Get(id);
        }

        /// <summary>
        /// Gets the next identifier
        /// </summary>
        /// <returns>Integer</returns>
        public int GetNextId()
        {
            // The next id is the highest cached Id plus one, so Ids 1 and 4 give 5. An empty list
            // gives 1.
            if (this.List != null && this.List.Count > 0)
            {
                return this.List.Max(o => o.Id) + 1;
            }

            return 1;
        }
    }
}
