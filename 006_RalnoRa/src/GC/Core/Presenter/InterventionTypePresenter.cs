/*
 * Serves intervention types to generic editing screens by passing each call to a
 * SimpleObjectProvider, with any exception reported as false or an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
	public class InterventionTypePresenter : PresenterBase<InterventionType>
	{
		private SimpleObjectProvider<InterventionType> _provider;

		public InterventionTypePresenter()
		{
			_provider = new SimpleObjectProvider<InterventionType>();
		}

		/// <summary>
		/// A value that is not an InterventionType throws InvalidCastException here, because the
		/// cast happens before the guarded call.
		/// </summary>
		public override bool Save(object value, bool isNew)
		{
			return Save((InterventionType)value, isNew);
		}

		public override bool Save(InterventionType value, bool isNew)
		{
			try
			{
				return _provider.Save(value, isNew);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override bool Delete(object value)
		{
			return Delete((InterventionType)value);
		}

		public override bool Delete(InterventionType value)
		{
			try
			{
				return _provider.Delete(value);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override IList GetAll(bool LoadFullData = false)
		{
			return GetEntityList(LoadFullData: false);
		}

		public override List<InterventionType> GetEntityList(bool LoadFullData = false)
		{
			try
			{
				return _provider.GetAll();
			}
			catch (Exception)
			{
				return new List<InterventionType>();
			}
		}

		/// <summary>
		/// Requires a non-empty Description. A null value or an object of another type fails the
		/// cast inside the try block and returns false.
		/// </summary>
		public override bool CanSave(object value)
		{
			try
			{
				bool result = false;
				if (!string.IsNullOrEmpty(((InterventionType)value).Description))
				{
					result = true;
				}
				return result;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Always returns true, whatever value is passed.
		/// </summary>
		public override bool CanDelete(object value)
		{
			try
			{
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
