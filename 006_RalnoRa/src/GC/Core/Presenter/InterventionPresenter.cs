/*
 * Wraps InterventionProvider and two SimpleObjectProvider instances, one for intervention types
 * and one for statuses. Every intervention read goes to the provider on each call rather than to a
 * cache. Most methods catch any exception and turn it into false, null or an empty list, so
 * callers see failures only through those results. The one cached value is the main index list,
 * which is loaded lazily, cleared through its setter and reloaded by
 * UpdateInterventionMainIndexList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Presenter;

namespace RalnoRa.GC.Core.Presenter
{
	public class InterventionPresenter : PresenterBase<Intervention>, IEntityLookup<Intervention, int>
	{
		private InterventionProvider _provider;

		private SimpleObjectProvider<InterventionType> _typeProvider;

		private SimpleObjectProvider<InterventionStatus> _statusProvider;

		/// <summary>
		/// Backing cache for InterventionMainIndexList; null means it is reloaded on the next read.
		/// </summary>
		private List<int> _indexList;

		public InterventionPresenter()
		{
			_provider = new InterventionProvider();
			_typeProvider = new SimpleObjectProvider<InterventionType>();
			_statusProvider = new SimpleObjectProvider<InterventionStatus>();
		}

		public int GetNextFreeId()
		{
			return _provider.GetNextFreeId();
		}

		/// <summary>
		/// Guid and string keys go to the text lookup, a Guid in its ToString form, while int keys
		/// use the numeric lookup. Null, an empty string or any other key type returns null. Unlike
		/// Get(int), this method does not catch provider exceptions.
		/// </summary>
		public override Intervention GetEntity<K>(K id)
		{
			string text = null;
			if (((object)id) is Guid)
			{
				text = Convert.ChangeType(id, typeof(Guid)).ToString();
			}
			else if (((object)id) is string)
			{
				text = (string)Convert.ChangeType(id, typeof(string));
			}
			else if (((object)id) is int)
			{
				return _provider.Get(Convert.ToInt32(id));
			}
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			return _provider.Get(text);
		}

		public Intervention Get(int id)
		{
			try
			{
				return _provider.Get(id);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public List<InterventionType> GetAllInterventionTypes()
		{
			try
			{
				return _typeProvider.GetAll();
			}
			catch (Exception)
			{
				return new List<InterventionType>();
			}
		}

		public List<InterventionStatus> GetAllInterventionStatus()
		{
			try
			{
				return _statusProvider.GetAll();
			}
			catch (Exception)
			{
				return new List<InterventionStatus>();
			}
		}

		/// <summary>
		/// Like the other save and delete methods here, this returns true whenever the provider
		/// call does not throw, whatever value the provider itself returns.
		/// </summary>
		public bool SaveInterventionType(InterventionType type, bool isNew)
		{
			try
			{
				_typeProvider.Save(type, isNew);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool SaveInterventionStatus(InterventionStatus status, bool isNew)
		{
			try
			{
				_statusProvider.Save(status, isNew);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override bool Save(Intervention intervention, bool isNew)
		{
			try
			{
				_provider.Save(intervention, isNew);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override bool Delete(Intervention intervention)
		{
			try
			{
				_provider.Delete(intervention);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Casts directly, before any try block, so a value of another type throws
		/// InvalidCastException.
		/// </summary>
		public override bool Save(object intervention, bool isNew)
		{
			return Save((Intervention)intervention, isNew);
		}

		public override bool Delete(object intervention)
		{
			return Delete((Intervention)intervention);
		}

		/// <summary>
		/// LoadFullData is ignored.
		/// </summary>
		public override IList GetAll(bool LoadFullData = false)
		{
			return GetEntityList(LoadFullData: false);
		}

		public override List<Intervention> GetEntityList(bool LoadFullData = false)
		{
			try
			{
				return _provider.GetAll();
			}
			catch (Exception)
			{
				return new List<Intervention>();
			}
		}

		public TimeSpan GetInterventionHoursTotal(Guid InterventionGuid)
		{
			return _provider.InterventionHoursTotal(InterventionGuid);
		}

		public bool InterventionHasInvoice(Guid InterventionGuid)
		{
			return _provider.InterventionHasInvoice(InterventionGuid);
		}

		/// <summary>
		/// Loaded from the provider on first read and reused afterwards. Assigning any value, even
		/// a list, only clears the cache, so the next read reloads it.
		/// </summary>
		public List<int> InterventionMainIndexList
		{
			get
			{
				if (_indexList == null)
				{
					_indexList = _provider.InterventionMainIndexList().ToList();
				}
				return _indexList;
			}
			set
			{
				_indexList = null;
			}
		}

		/// <summary>
		/// Reloads the list at once instead of waiting for the next read.
		/// </summary>
		public void UpdateInterventionMainIndexList()
		{
			_indexList = _provider.InterventionMainIndexList().ToList();
		}

		public Intervention Find(string searchString, out int id, out string description)
		{
			// Passes a null parent, which the other overload does not use.
			return Find(null, searchString, out id, out description);
		}

		/// <summary>
		/// Searches through this presenter with an empty Intervention as the template. When nothing
		/// matches, id stays 0, description stays empty and the result is null.
		/// </summary>
		public Intervention Find(object parent, string searchString, out int id, out string description)
		{
			id = 0;
			description = "";
			Intervention intervention = new Intervention();
			intervention = Search.FindEntity(this, intervention, searchString, false, false, false);
			if (intervention != null)
			{
				id = intervention.Id;
				description = intervention.Description;
			}
			return intervention;
		}

		public Intervention Find(object parent, List<Intervention> list, string searchString, out int id, out string description)
		{
			id = 0;
			description = "";
			Intervention intervention = new Intervention();
			intervention = Search.FindEntity(list, intervention, searchString, false, null);
			if (intervention != null)
			{
				id = intervention.Id;
				description = intervention.Description;
			}
			return intervention;
		}

		/// <summary>
		/// Reads straight from the provider. Returns null, not an empty string, when no
		/// intervention has that Id, and leaves EntityKeyId unchanged.
		/// </summary>
		public string GetDescription(ref int EntityKeyId, out Intervention Entity)
		{
			string result = null;
			Entity = _provider.Get(EntityKeyId);
			if (Entity != null)
			{
				result = Entity.Description;
			}
			return result;
		}

		public void GetKeyAndDescription(Intervention value, out int keyId, out string Description)
		{
			// value must not be null, since it is dereferenced without a check.
			keyId = value.Id;
			Description = value.Description;
		}
	}
}
