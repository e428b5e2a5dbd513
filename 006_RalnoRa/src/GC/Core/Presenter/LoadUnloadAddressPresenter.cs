/*
 * Keeps the shared in-memory list of load/unload places in step with the database. Each save or
 * delete first goes through the provider, then notifies DataOperationsManager, and only after that
 * adds, replaces or removes the entry in GlobalVars.GlobalListLoadUnloadPlace. Reads never query
 * the provider and are served from that cached list. The same list backs the index-based
 * navigation helpers and the geolocation members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Core.Presenter
{
public class LoadUnloadAddressPresenter : PresenterBase<LoadUnloadPlaceBE>, IGeoLocalize
{
	/// <summary>
	/// One provider instance per presenter; it performs the persistence for both Save paths, Delete
	/// and the geo-coordinate updates.
	/// </summary>
	LoadUnloadAddressProvider _provider = new LoadUnloadAddressProvider();

	/// <summary>
	/// LoadFullData is ignored, and the caller receives the cached global list itself, so changes
	/// made to it affect every other user of GlobalVars.
	/// </summary>
	public override List<LoadUnloadPlaceBE> GetEntityList(bool LoadFullData = false)
	{
		return GlobalVars.GlobalListLoadUnloadPlace;
	}

	/// <summary>
	/// Returns false when the provider reports failure or anything throws; the cache is only
	/// touched after the provider save succeeds.
	/// </summary>
	public override bool Save(LoadUnloadPlaceBE value, bool isNew)
	{
		try
		{
			if (isNew)
			{
				if (_provider.Save(value, true))
				{
					DataOperationsManager.OnCreate(value);
					GlobalVars.GlobalListLoadUnloadPlace.Add(value);
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{

				if (_provider.Save(value, false))
				{
					DataOperationsManager.OnUpdate(value);
					// Existing entries are matched by Id, and the whole object is swapped in at
					// that position so the list keeps its order.
					int index = GlobalVars.GlobalListLoadUnloadPlace.FindIndex(x => x.Id == value.Id);
					GlobalVars.GlobalListLoadUnloadPlace[index] = value;
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		catch (Exception ex)
		{
			return false;
		}
	}

	public override bool Delete(LoadUnloadPlaceBE value)
	{
		// The permission key is the view model name plus ".delete"; without it the user sees a
		// warning and nothing is deleted.
		if (!SystemSettings.CurrentUser.CheckActionPermission("LoadUnloadAddressViewModel" + ".delete"))
		{
			MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
			return false;
		}

		MessageResult res = MessageResult.None;
		// The question is only asked when the user preference is on; with the preference off, res
		// stays None and the deletion goes ahead without asking.
		if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
			res = MessageDispatcher.Show(Language.Translate(32660), Language.Translate(32661), MessageButton.YesNo, MessageImage.Question);

		if (res == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
		{
			try
			{
				if (_provider.Delete(value))
				{
					DataOperationsManager.OnDelete(value);
					// The entry is removed from the cache only after the provider delete has
					// succeeded, and the success message quotes the place's Description.
					int index = GlobalVars.GlobalListLoadUnloadPlace.FindIndex(x => x.Id == value.Id);
					GlobalVars.GlobalListLoadUnloadPlace.RemoveAt(index);
					MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(32662) + " \"" + value.Description + "\" " + Language.Translate(32663));
					return true;
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32377), Language.Translate(32664));
					return false;
				}
			}
			catch (Exception ex)
			{
				return false;
			}
		}
		else
			return false;
	}

	public override System.Collections.IList GetAll(bool LoadFullData = false)
	{
		return GetEntityList(LoadFullData);
	}

	public override bool Save(object value, bool isNew)
	{
		return Save((LoadUnloadPlaceBE)value, isNew);
	}

	public override bool Delete(object value)
	{
		return Delete((LoadUnloadPlaceBE)value);
	}

	/// <summary>
	/// Index of the last cached entry; this is -1 when the list is empty.
	/// </summary>
	public int LastAddressIndex
	{
		get
		{
			return GlobalVars.GlobalListLoadUnloadPlace.Count - 1;
		}
	}

	public LoadUnloadPlaceBE GetAddressFromGlobalVars(int currentIndex)
	{
		// Any index at or beyond Count returns null instead of throwing, so callers can step past
		// the end.
		if (currentIndex < GlobalVars.GlobalListLoadUnloadPlace.Count)
			return GlobalVars.GlobalListLoadUnloadPlace[currentIndex];
		else
			return null;
	}

	public int GetLoadUnloadPlaceIndex(LoadUnloadPlaceBE loadUnloadPlace)
	{
		// Entries are matched by Id rather than by reference, and -1 is returned when no entry
		// matches.
		return GlobalVars.GlobalListLoadUnloadPlace.FindIndex(x => x.Id == loadUnloadPlace.Id);
	}

	#region IGeoLocalize

	public List<IEntityGeoLocalize> AllEntities
	{
		get
		{
			// Builds a new list on every call, so callers can reorder it without changing the
			// cache.
			return GlobalVars.GlobalListLoadUnloadPlace.ToList<IEntityGeoLocalize>();
		}
	}

	public void UpdateGeoCoordinates(IEntityGeoLocalize entity)
	{
		_provider.UpdateGeoCoordinates(entity);
	}

	public void SendReloadDataListMessage()
	{
		// Tells other instances on the network to reload their load/unload place list after a
		// geolocation change.
		NetworkSyncUtils.SendReloadDataListMessage(typeof(LoadUnloadPlaceBE));
	}

	#endregion
}
}
