/*
 * Wraps a simple object provider for service order priorities. Saves and key lookups pass straight
 * through to it, while a delete asks for confirmation and shows a result message. The list loaded
 * by the last GetEntityList call is kept and exposed by ServiceOrderPriorityList.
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
    public class ServiceOrderPriorityPresenter : PresenterBase<ServiceOrderPriority>
    {
        private SimpleObjectProvider<ServiceOrderPriority> _provider = new SimpleObjectProvider<ServiceOrderPriority>();
        private List<ServiceOrderPriority> _list = new List<ServiceOrderPriority>();

        /// <summary>
        /// Holds the list from the last GetEntityList call. It stays empty until that call runs,
        /// and Save and Delete do not refresh it.
        /// </summary>
        public List<ServiceOrderPriority> ServiceOrderPriorityList
        {
            get
            {
                return _list;
            }
        }

        #region IPresenter implementation

        public override List<ServiceOrderPriority> GetEntityList(bool LoadFullData = false)
        {
            _list = _provider.GetAll();
            return _list;
        }

        public override bool Save(ServiceOrderPriority value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(ServiceOrderPriority value)
        {
            MessageResult result = MessageResult.None;

            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                result = MessageDispatcher.Show(Language.Translate(37445), Language.Translate(37446), MessageButton.YesNo, MessageImage.Question);
            }
            // Goes ahead after Yes, or without asking when confirmation is off. A delete the
            // provider refuses shows an error message; a No answer returns false with no message.
            if ((result == MessageResult.Yes) || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                if (_provider.Delete(value))
                {
                    MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(37444));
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
            // The is check gives false for null or for another type instead of throwing.
            return ((value is ServiceOrderPriority) && Save((ServiceOrderPriority)value, isNew));
        }

        public override bool Delete(object value)
        {
            // The same type guard as Save, so a mismatched object is never deleted and no
            // confirmation is shown.
            return ((value is ServiceOrderPriority) && Delete((ServiceOrderPriority)value));
        }
        #endregion

        public ServiceOrderPriority Get(string KeyId)
        {
            return _provider.Get(KeyId);
        }

        public string GetNextFreeKeyId()
        {
            return _provider.GetNextFreeKeyId();
        }
    }
}
