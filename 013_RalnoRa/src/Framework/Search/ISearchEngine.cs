/*
 * Contract for a named search engine: initialize it, add, update or remove entities in its index,
 * search by term across all types, one type or several, and receive config commands.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Framework.Search
{
	public interface ISearchEngine
	{
		bool HasConfiguration { get; }
		string Name { get; }

		void Initialize();

		void AddToIndex(object entity);
		void UpdateIndex(object entity);
		void RemoveFromIndex(object entity);

		List<SearchResult> Search(string searchTerm);
		List<SearchResult> Search(Type objectType, string searchTerm);
		List<SearchResult> Search(List<Type> objectTypes, string searchTerm);

		void OnConfigCommand(CommandParameter param);
	}
}
