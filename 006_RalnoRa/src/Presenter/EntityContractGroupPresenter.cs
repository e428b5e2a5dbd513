namespace RalnoRa.Presenter
{
    using System.Collections.Generic;
    using System.Linq;
    using Entities;
    using Framework;
    using Data.Providers;
    using static RalnoRa.Utils.Localization;

    /// <summary>
    /// EntityContractGroupPresenter
    /// </summary>
    public class EntityContractGroupPresenter : PresenterBase<EntityContractGroup>
    {
        /// <summary>
        /// Data
        /// </summary>
        EntityContractGroupProvider _groupProvider = new EntityContractGroupProvider();

        /// <summary>
        /// Filled on the first read of List. GetEntityList also replaces it on every call.
        /// </summary>
        private List<EntityContractGroup> _list;
        /// <summary> Gets or Sets the list of EntityContractGroup </summary>
        public List<EntityContractGroup> List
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
        /// Gets the Entity Contract List
        /// </summary>
        /// <param name="LoadFullData"></param>
        /// <returns></returns>
        public override List<EntityContractGroup> GetEntityList(bool LoadFullData = false)
        {
            // Every call reloads from the provider and overwrites the cache, so GetAll refreshes
            // List as well.
            _list = _groupProvider.GetAll();
            return _list;
        }

        /// <summary>
        /// Save Entity
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        public override bool Save(EntityContractGroup value, bool isNew)
        {
            // Returns true whenever the provider call does not throw. Only new groups are appended
            // to the cached list; updates leave it as is.
            _groupProvider.Save(value, isNew);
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
        public override bool Delete(EntityContractGroup value)
        {
            var result = MessageResult.None;

            if (Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                result = MessageDispatcher.Show(Language.Translate(41693), Language.Translate(41692), MessageButton.YesNo, MessageImage.Question);

            // With confirmation turned off, result stays None and the delete goes ahead. With it
            // on, only a Yes answer goes ahead.
            if (result == MessageResult.Yes || !Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                if (this._groupProvider.Delete(value))
                {
                    // The cache changes only after the database delete succeeds. Remove matches by
                    // Equals.
                    this.List.Remove(value);
                    MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(41694));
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
        /// Save an entity contract group to the database
        /// </summary>
        /// <param name="value">value as object</param>
        /// <param name="isNew">New or not</param>
        /// <returns>Boolean</returns>
        public override bool Save(object value, bool isNew)
        {
            // A value of any other type returns false without saving.
            return (value is EntityContractGroup && Save((value as EntityContractGroup), isNew));
        }

        /// <summary>
        /// Delete an entity contract group from the database
        /// </summary>
        /// <param name="value">value as object</param>
        /// <returns>Boolean</returns>
        public override bool Delete(object value)
        {
            return (value is EntityContractGroup && Delete((value as EntityContractGroup)));
        }
        #endregion

        /// <summary>
        /// Gets an entity contract group from the database
        /// </summary>
        /// <param name="id">Entity Id</param>
        /// <returns>EntityContractGroup</returns>
        public EntityContractGroup Get(int id)
        {
            return _groupProvider.Get(id);
        }

        /// <summary>
        /// Gets the next identifier
        /// </summary>
        /// <returns>Integer</returns>
        public int GetNextId()
        {
            // The next id is the highest cached Id plus one, so Ids 1, 2 and 5 give 6. An empty
            // list gives 1. Reading List loads it from the provider if it is not cached yet.
            if (this.List != null && this.List.Count > 0)
            {
                return this.List.Max(o => o.Id) + 1;
            }

            return 1;
        }
    }
}
