/*
 * Passes return-reason saves, deletes and list reads to a SimpleObjectProvider, reporting any
 * exception as false or an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
	public class ReturnReasonPresenter : PresenterBase<ReturnReason>
	{
		private SimpleObjectProvider<ReturnReason> _reasonProvider;

		public ReturnReasonPresenter()
		{
			_reasonProvider = new SimpleObjectProvider<ReturnReason>();
		}

		/// <summary>
		/// The cast is unguarded, so passing any other type throws InvalidCastException rather than
		/// returning false.
		/// </summary>
		public override bool Save(object value, bool isNew)
		{
			return Save((ReturnReason)value, isNew);
		}

		public override bool Save(ReturnReason value, bool isNew)
		{
			try
			{
				return _reasonProvider.Save(value, isNew);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override bool Delete(object value)
		{
			return Delete((ReturnReason)value);
		}

		public override bool Delete(ReturnReason value)
		{
			try
			{
				return _reasonProvider.Delete(value);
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

		public override List<ReturnReason> GetEntityList(bool LoadFullData = false)
		{
			try
			{
				return _reasonProvider.GetAll();
			}
			catch (Exception)
			{
				return new List<ReturnReason>();
			}
		}

		/// <summary>
		/// A reason can be saved only when its Reason text is non-empty. A null value or an object
		/// of another type throws inside the try block and gives false.
		/// </summary>
		public override bool CanSave(object value)
		{
			try
			{
				bool result = false;
				if (!string.IsNullOrEmpty(((ReturnReason)value).Reason))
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
		/// Deletion is never refused; the value is not examined.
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
