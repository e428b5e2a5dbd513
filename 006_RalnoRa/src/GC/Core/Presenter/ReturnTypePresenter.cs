using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
	/// <summary>
	/// Thin wrapper over the provider with no cache. Save and delete failures, including
	/// exceptions, become false, and a failed read becomes an empty list.
	/// </summary>
	public class ReturnTypePresenter : PresenterBase<ReturnType>
	{
		private SimpleObjectProvider<ReturnType> _typeProvider;

		public ReturnTypePresenter()
		{
			_typeProvider = new SimpleObjectProvider<ReturnType>();
		}

		public override bool Save(object value, bool isNew)
		{
			return Save((ReturnType)value, isNew);
		}

		public override bool Save(ReturnType value, bool isNew)
		{
			try
			{
				return _typeProvider.Save(value, isNew);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override bool Delete(object value)
		{
			return Delete((ReturnType)value);
		}

		public override bool Delete(ReturnType value)
		{
			try
			{
				return _typeProvider.Delete(value);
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

		public override List<ReturnType> GetEntityList(bool LoadFullData = false)
		{
			try
			{
				return _typeProvider.GetAll();
			}
			catch (Exception)
			{
				return new List<ReturnType>();
			}
		}

		/// <summary>
		/// Only a type with non-empty Type text can be saved. A null value or a value of
		/// another type fails the cast, and the catch turns that into false.
		/// </summary>
		public override bool CanSave(object value)
		{
			try
			{
				bool result = false;
				if (!string.IsNullOrEmpty(((ReturnType)value).Type))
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
		/// Deletion is always allowed.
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
