/*
 * Keeps a local list of equipment types, loaded once from SimpleObjectProvider when the presenter
 * is built. Each successful provider save or delete also updates that list. List calls are served
 * from this cache, but Get reads the provider directly, so its result need not match the cache.
 */
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
	public class EquipmentTypePresenter : PresenterBase<EquipmentType>
	{
		private SimpleObjectProvider<EquipmentType> _provider = new SimpleObjectProvider<EquipmentType>();

		private List<EquipmentType> _list = new List<EquipmentType>();

		/// <summary>
		/// Returns the cached list itself, not a copy, so callers share the instance that Save and
		/// Delete change.
		/// </summary>
		public List<EquipmentType> EquipmentTypeList => _list;

		public EquipmentTypePresenter()
		{
			_list = _provider.GetAll();
		}

		public override List<EquipmentType> GetEntityList(bool LoadFullData = false)
		{
			return _list;
		}

		public override bool Save(EquipmentType value, bool isNew)
		{
			if (_provider.Save(value, isNew))
			{
				if (isNew)
				{
					_list.Add(value);
				}
				else
				{
					// Entries are matched by KeyId. An updated type that is missing from the cache
					// is saved but not added to it.
					int num = _list.FindIndex((EquipmentType x) => x.KeyId.Equals(value.KeyId));
					if (num >= 0)
					{
						_list[num] = value;
					}
				}
				return true;
			}
			return false;
		}

		public override bool Delete(EquipmentType value)
		{
			MessageResult messageResult = MessageResult.None;
			if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
			{
				messageResult = MessageDispatcher.Show(Language.Translate(41707), Language.Translate(32377), MessageButton.YesNo, MessageImage.Question);
			}
			// Proceeds when the user answers Yes or when the preference turns the prompt off;
			// answering No returns false without a message.
			if (messageResult == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
			{
				if (_provider.Delete(value))
				{
					int num = _list.FindIndex((EquipmentType x) => x.KeyId.Equals(value.KeyId));
					if (num >= 0)
					{
						_list.RemoveAt(num);
					}
					MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(41708));
					return true;
				}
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
			// A value of another type returns false instead of throwing.
			return value is EquipmentType && Save((EquipmentType)value, isNew);
		}

		public override bool Delete(object value)
		{
			return value is EquipmentType && Delete((EquipmentType)value);
		}

		public EquipmentType Get(string KeyId)
		{
			return _provider.Get(KeyId);
		}

		public string GetNextFreeKeyId()
		{
			return _provider.GetNextFreeKeyId();
		}
	}
}
