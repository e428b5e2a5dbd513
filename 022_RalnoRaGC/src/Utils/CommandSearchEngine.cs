/*
 * Searches the application's menu commands. Initialize replaces the shared static dictionary,
 * registers a card factory for SearchableCommand, and walks the main menu tree through
 * DesbrabarMenu. The walk adds one SearchableCommand per command ID, each with a
 * backslash-separated caption path. The index methods add, replace or remove entries by Id. Search
 * matches the term as a substring of each command name after both are put through the same
 * normalization. Initialize must run before any other member, because the dictionary is null until
 * then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Framework.Search;
using RalnoRa.GC.Factories;
using RalnoRa.Utils;
using ISearchEngine = RalnoRa.Framework.Search.ISearchEngine;

namespace RalnoRa.GC.Utils
{
	internal class CommandSearchEngine : ISearchEngine
	{
		/// <summary>
		/// The field is static, so every instance shares it, and each Initialize call replaces it
		/// for all of them.
		/// </summary>
		private static Dictionary<string, SearchableCommand> AllCommands;
		private MenuGroups _mainMenu;

		public bool HasConfiguration => false;

		public string Name => "Commandos";

		public CommandSearchEngine(MenuGroups mainMenu)
		{
			_mainMenu = mainMenu;
		}

		public void Initialize()
		{
			AllCommands = new Dictionary<string, SearchableCommand>();
			RalnoRa.Framework.Services.SearchItemCardFactoryService.Register<SearchableCommand>(new CommandSearchCardFactory());


			if (_mainMenu != null)
			{
				DesbrabarMenu(_mainMenu, "");
			}
			
		}

		public void AddToIndex(object entity)
		{
			if (entity == null) return;
			var search = entity as SearchableCommand;
			if (search == null) return;
			// If the Id is already present, the first entry is kept and the new one is ignored.
			if (!AllCommands.ContainsKey(search.Id))
				AllCommands.Add(search.Id, search);
		}

		public void RemoveFromIndex(object entity)
		{
			if (entity == null) return;
			var search = entity as SearchableCommand;
			if (search == null) return;
			if (AllCommands.ContainsKey(search.Id))
				AllCommands.Remove(search.Id);
		}

		public void UpdateIndex(object entity)
		{
			if (entity == null) return;
			var search = entity as SearchableCommand;
			if (search == null) return;
			// An Id that is not already present is not added; only existing entries are replaced.
			if (AllCommands.ContainsKey(search.Id))
				AllCommands[search.Id] = search;
		}

		public List<SearchResult> Search(string searchTerm)
		{
			// A blank or whitespace-only term gives null, not an empty list.
			if (string.IsNullOrWhiteSpace(searchTerm)) return null;
			var list = new List<EntityIndexData>();

			// For example, the term " Vend " becomes "vend" and matches a command named "Vendas".
			var newSearch = searchTerm.RemoveDiacritics().ToLower().Trim();

			foreach (var c in AllCommands)
			{
				if (c.Value.CommandName.RemoveDiacritics().ToLower().Trim().Contains(newSearch))
				{
					list.Add(new EntityIndexData(c.Key)
					{
						Fields = new List<IndexField> { new IndexField("CommandName", c.Value.CommandName) }
					});
				}
			}

			// Each hit carries only its CommandName field, and its Result is the command looked up
			// again by key.
			return list.Select(x => new SearchResult(x) { Result = AllCommands[x.Id] }).ToList();
		}

		public List<SearchResult> Search(Type objectType, string searchTerm)
		{
			return Search(new List<Type>() { objectType }, searchTerm);
		}

		public List<SearchResult> Search(List<Type> objectTypes, string searchTerm)
		{
			// Commands are returned only when SearchableCommand is among the requested types;
			// otherwise the result is null.
			if (objectTypes.Any(x => x == typeof(SearchableCommand)))
			{
				return Search(searchTerm);
			}

			return null;
		}

		public void OnConfigCommand(CommandParameter param)
		{
		}

		private void DesbrabarMenu(MenuItem menuItem, string treePath)
		{
			try
			{
				// Plain buttons, and split buttons that have a main button, are added under their
				// CommandID. An ID that already exists keeps its first entry.
				if (MenuItemIsButton(menuItem, out var button))
				{
					if (!AllCommands.ContainsKey(button.CommandID))
						AllCommands.Add(button.CommandID, new SearchableCommand(button.CommandID, button.Caption, button.Icon, button.CommandParameter, treePath));
				}

				if (menuItem is SplitMenuButton split)
				{
					if (split.HaveMainButton)
					{
						// A split button with a main button was already added above, so this check
						// stops it from being added twice.
						if(!AllCommands.ContainsKey(split.CommandID))
							AllCommands.Add(split.CommandID, new SearchableCommand(split.CommandID, split.Caption, split.Icon, split.CommandParameter, treePath));
					}

					foreach (var item in split.Items)
					{
						string path = "";

						if (!string.IsNullOrWhiteSpace(treePath))
						{
							path = treePath;
						}

						// A split button's caption is added to its children's path unless it
						// equals the incoming path. For example, "Vendas" with caption "Faturas"
						// gives "Vendas\Faturas".
						if (!string.IsNullOrWhiteSpace(split.Caption) && split.Caption != treePath)
							path += (string.IsNullOrWhiteSpace(path) ? "" : "\\") + split.Caption;

						DesbrabarMenu(item, path);
					}
				}
				else if (menuItem is MenuGroup group)
				{
					foreach (var item in group.Items)
					{
						if (item is MenuGroup menuGroup)
						{
							string path = "";

							if (!string.IsNullOrWhiteSpace(treePath))
							{
								path = treePath;
							}

							if (!string.IsNullOrWhiteSpace(menuGroup.Caption) && menuGroup.Caption != treePath)
								path += (string.IsNullOrWhiteSpace(path) ? "" : "\\") + menuGroup.Caption;

							DesbrabarMenu(item, path);
						} else
							DesbrabarMenu(item, treePath);
					}
				} else if (menuItem is MenuGroups menu)
				{
					foreach (MenuGroup item in menu.Items)
					{
						string path = "";
						if (!string.IsNullOrWhiteSpace(treePath))
						{
							path = treePath;
						}

						if (!string.IsNullOrWhiteSpace(item.Caption))
							path += (string.IsNullOrWhiteSpace(path) ? "" : "\\") + item.Caption;

						DesbrabarMenu(item, path);
					}
				}
			} catch (Exception ex)
			{
				// Exceptions are written to the console and swallowed. A failure stops only this
				// subtree, and the caller's loop carries on.
				Console.WriteLine(ex);
			}
		}


		/// <summary>
		/// A split button is always assigned to button, but it counts as a button only when
		/// HaveMainButton is true.
		/// </summary>
		private bool MenuItemIsButton(MenuItem menuItem, out MenuButton button)
		{
			button = null;

			if (menuItem is SplitMenuButton splitButton)
			{
				button = splitButton;
				return splitButton.HaveMainButton;
			}
			else if (menuItem is MenuButton menuButton)
			{
				button = menuButton;
				return true;
			}

			return false;
		}
	}
}
