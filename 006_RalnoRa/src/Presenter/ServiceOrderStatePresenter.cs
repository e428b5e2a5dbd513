/*
 * Wraps a simple object provider for service order states, in the same way as the priority
 * presenter. Saves and key lookups pass straight through, a delete asks for confirmation and
 * reports its result, and the last loaded list is kept for ServiceOrderStateList.
 */
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Presenter
{
    public class ServiceOrderStatePresenter : PresenterBase<ServiceOrderState>
    {
        private SimpleObjectProvider<ServiceOrderState> _provider = new SimpleObjectProvider<ServiceOrderState>();
        private List<ServiceOrderState> _list = new List<ServiceOrderState>();

        /// <summary>
        /// Holds the list from the last GetEntityList call. It is empty before that call, and saves
        /// and deletes do not change it.
        /// </summary>
        public List<ServiceOrderState> ServiceOrderStateList
        {
            get
            {
                return _list;
            }
        }
        #region IPresenter implementation

        public override List<ServiceOrderState> GetEntityList(bool LoadFullData = false)
        {
            _list = _provider.GetAll();
            return _list;
        }

        public override bool Save(ServiceOrderState value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(ServiceOrderState value)
        {
            MessageResult result=MessageResult.None ;

            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                result = MessageDispatcher.Show(Language.Translate(37447),Language.Translate(37448), MessageButton.YesNo, MessageImage.Question);
            }
            // Continues after Yes, or at once when confirmation is off. A No answer returns false
            // without a message, while a delete the provider refuses shows an error message.
            if ((result == MessageResult.Yes)  || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation )
            {
                if (_provider.Delete(value))
                {
                    MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(37449));
                    return true;
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36153), Language.Translate(36155));
            }
            return false;
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            // Returns false for null or a non-state object rather than throwing a cast error.
            return ((value is ServiceOrderState) && Save((ServiceOrderState)value, isNew));
        }

        public override bool Delete(object value)
        {
            return ((value is ServiceOrderState) && Delete((ServiceOrderState)value));
        }
        #endregion

        public ServiceOrderState Get(string KeyId)
        {
            return _provider.Get(KeyId);
        }

        public string GetNextFreeKeyId()
        {
            return _provider.GetNextFreeKeyId();
        }
    }
}
