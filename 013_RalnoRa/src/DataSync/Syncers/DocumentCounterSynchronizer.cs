#region

using System;
using System.Collections;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

#endregion

namespace RalnoRa.DataSync.Syncers
{
	/// <summary>
	/// Each operation edits the shared global counters list in place.
	/// </summary>
	public class DocumentCounterSynchronizer : InMemoryOperationProvider
	{
		/// <summary>
		/// Retrieves the document counters list
		/// </summary>
		/// <returns>Document counters list</returns>
		public IEnumerable GetList()
		{
			return GlobalVars.GlobalListXConfigDocumentsCounters;
		}

		/// <summary>
		/// Saves a new entity
		/// </summary>
		/// <param name="entity">The object to save</param>
		void InMemoryOperationProvider.Save(object entity)
		{
			try
			{
				// An entity of another type throws here and is caught below, leaving the list
				// unchanged.
				XConfigDocumentsCountersBE documentsCounters = (XConfigDocumentsCountersBE) entity;
				GlobalVars.GlobalListXConfigDocumentsCounters.Add(documentsCounters);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Updates an existing entity
		/// </summary>
		/// <param name="entity">The object to update</param>
		void InMemoryOperationProvider.Update(object entity)
		{
			try
			{
				XConfigDocumentsCountersBE documentsCounters = (XConfigDocumentsCountersBE) entity;
				// FindIndex returns -1 when no counter has this Id, so an unknown counter is
				// skipped rather than added; with duplicate Ids only the first one is replaced.
				int indexFound =
					GlobalVars.GlobalListXConfigDocumentsCounters.FindIndex(
						x => x.Id == documentsCounters.Id);
				if ((indexFound >= 0) &&
					(indexFound <= GlobalVars.GlobalListXConfigDocumentsCounters.Count - 1))
				{
					GlobalVars.GlobalListXConfigDocumentsCounters[indexFound] = documentsCounters;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Deletes an existing entity
		/// </summary>
		/// <param name="entity">The object to delete</param>
		void InMemoryOperationProvider.Delete(object entity)
		{
			try
			{
				XConfigDocumentsCountersBE documentsCounters = (XConfigDocumentsCountersBE) entity;
				int indexFound =
					GlobalVars.GlobalListXConfigDocumentsCounters.FindIndex(
						x => x.Id == documentsCounters.Id);
				if ((indexFound >= 0) &&
					(indexFound <= GlobalVars.GlobalListXConfigDocumentsCounters.Count - 1))
				{
					// Only the first counter with a matching Id is removed.
					GlobalVars.GlobalListXConfigDocumentsCounters.RemoveAt(indexFound);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Forces the list to be reloaded
		/// </summary>
		public void ReloadList()
		{
			GlobalVars.LoadListXConfigDocumentsCounters();
		}
	}
}
