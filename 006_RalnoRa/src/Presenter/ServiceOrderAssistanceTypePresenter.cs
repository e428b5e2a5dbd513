namespace RalnoRa.Presenter
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Entities;
    using Framework;
    using Data;
    using static RalnoRa.Utils.Localization;

    /// <summary>
    /// ServiceOrderAssistanceTypePresenter
    /// </summary>
    public class ServiceOrderAssistanceTypePresenter : PresenterBase<AssistanceType>
    {
        /// <summary>
        /// Data
        /// </summary>
        private SimpleObjectProvider<AssistanceType> _provider = new SimpleObjectProvider<AssistanceType>() ;
        /// <summary>
        /// Empty until GetEntityList runs. ServiceOrderAssistanceTypeList never loads it on its
        /// own.
        /// </summary>
        private List<AssistanceType> _list = new List<AssistanceType>();

        public List<AssistanceType> ServiceOrderAssistanceTypeList
        {
            get
            {
                return _list;
            }
        }

        #region PresenterBase Members

        /// <summary>
        /// Gets the ServiceOrderAssistanceType List
        /// </summary>
        /// <param name="LoadFullData"></param>
        /// <returns></returns>
        public override List<AssistanceType> GetEntityList(bool LoadFullData = false)
        {
             _list = _provider.GetAll();
            return _list;
        }

        /// <summary>
        /// Save Entity
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        public override bool Save(AssistanceType value, bool isNew)
        {
            // The provider result is passed straight through. The cached list is not updated by a
            // save.
            return _provider.Save(value, isNew);

        }

        /// <summary>
        /// Delete Entity
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool Delete(AssistanceType value)
        {
            var result = MessageResult.None;

            if (Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                result = MessageDispatcher.Show(Language.Translate(41713), Language.Translate(32377), MessageButton.YesNo, MessageImage.Question);
            }

            // With confirmation turned off, result stays None and the delete goes ahead. With it
            // on, only a Yes answer goes ahead.
            if (result == MessageResult.Yes || !Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                // A successful delete leaves _list unchanged. GetEntityList must run again to drop
                // the entry.
                if (this._provider.Delete(value))
                {
                    MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(41714));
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
            // Reloads from the provider and replaces the cached list.
            return this.GetEntityList(LoadFullData);
        }

        /// <summary>
        /// Save an assistance type to the database
        /// </summary>
        /// <param name="value">value as object</param>
        /// <param name="isNew">New or not</param>
        /// <returns>Boolean</returns>
        public override bool Save(object value, bool isNew)
        {
            // A value of any other type returns false without saving.
            return (value is AssistanceType && Save((AssistanceType)value, isNew));
        }

        /// <summary>
        /// Delete an assistance type from the database
        /// </summary>
        /// <param name="value">value as object</param>
        /// <returns>Boolean</returns>
        public override bool Delete(object value)
        {
            // A value of any other type returns false without asking or deleting.
            return (value is AssistanceType && Delete((AssistanceType)value));
        }
        #endregion

        /// <summary>
        /// Gets a service order assistance type
        /// </summary>
        /// <param name="KeyId">Key Id</param>
        /// <returns>AssistanceType</returns>
        public AssistanceType Get(string KeyId)
        {
            return this._provider.Get(KeyId);
        }

        /// <summary>
        /// Gets the next free Keyid
        /// </summary>
        /// <returns>String</returns>
        public string GetNextFreeKeyId()
        {
            return this._provider.GetNextFreeKeyId();
        }


    }
}
