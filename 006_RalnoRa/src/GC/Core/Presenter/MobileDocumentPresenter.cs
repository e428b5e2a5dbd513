/*
 * Lists, saves and deletes mobile documents of one type, which is fixed when the presenter is
 * constructed and used to filter GetAll. Both list overrides ignore LoadFullData and return that
 * same filtered list. Saves let provider exceptions through and otherwise report true. The delete
 * overloads log any exception and return false.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
	public class MobileDocumentPresenter : PresenterBase<MobileDocument>
	{
		/// <summary>
		/// The document type passed to the provider on every GetAll.
		/// </summary>
		int _type;
		MobileDocumentProvider _provider;

		public MobileDocumentPresenter(int type)
		{
			_type = type;
			_provider = new MobileDocumentProvider();
		}

		public List<MobileDocument> GetAll()
		{
			return _provider.GetAll(_type);
		}

		public void Save(MobileDocument value)
		{
			_provider.Save(value);
		}

		public Boolean Delete(Guid value)
		{
			try
			{
				_provider.Delete(value);
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return false;
			}
		}

		public override bool Delete(MobileDocument value)
		{
			try
			{
				_provider.Delete(value);
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return false;
			}
		}

		public override System.Collections.IList GetAll(bool LoadFullData = false)
		{
			return GetAll();
		}

		public override List<MobileDocument> GetEntityList(bool LoadFullData = false)
		{
			return GetAll();
		}

		/// <summary>
		/// Returns true whenever the provider save does not throw; isNew is ignored.
		/// </summary>
		public override bool Save(MobileDocument value, bool isNew)
		{
			Save(value);
			return true;
		}

		public override bool Save(object value, bool isNew)
		{
			return Save((MobileDocument)value, isNew);
		}


		public override bool Delete(object value)
		{
			// The cast sits inside the try block, so a value that is not a MobileDocument is
			// logged and gives false instead of throwing.
			try
			{
				return Delete((MobileDocument)value);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return false;
			}
		}
	}
}
