/*
 * Serves intervention statuses to generic editing screens by passing each call to a
 * SimpleObjectProvider and turning any exception into false or an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
	public class InterventionStatusPresenter : PresenterBase<InterventionStatus>
	{
		private SimpleObjectProvider<InterventionStatus> _provider;

		public InterventionStatusPresenter()
		{
			_provider = new SimpleObjectProvider<InterventionStatus>();
		}

		/// <summary>
		/// The cast sits outside any try block, so a value of another type throws
		/// InvalidCastException instead of returning false.
		/// </summary>
		public override bool Save(object value, bool isNew)
		{
			return Save((InterventionStatus)value, isNew);
		}

		public override bool Save(InterventionStatus value, bool isNew)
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
			return Delete((InterventionStatus)value);
		}

		public override bool Delete(InterventionStatus value)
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

		public override List<InterventionStatus> GetEntityList(bool LoadFullData = false)
		{
			try
			{
				return _provider.GetAll();
			}
			catch (Exception)
			{
				return new List<InterventionStatus>();
			}
		}

		/// <summary>
		/// Allows a save only when Status has text. A null value or an object of another type
		/// throws inside the try block and so yields false.
		/// </summary>
		public override bool CanSave(object value)
		{
			try
			{
				bool result = false;
				if (!string.IsNullOrEmpty(((InterventionStatus)value).Status))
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
		/// Deletion is always allowed; the value is not inspected.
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
