/*
 * Looks up entities by string key and lets the user pick one from a modal search dialog. Key
 * lookups try a global dictionary first and fall back to a lazily created provider. The Find
 * overloads default to the global entity list. When the search string equals a key, its list index
 * is kept in _searchIndex, and an expose handler pages the grid to that row when the dialog is
 * first drawn. The row chosen on OK comes back along with its key and name through out parameters.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.GC.Widgets;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.GC.Reports.Utils;

namespace XRest.Util.Presenters
{
	public class EntityPresenter : PresenterBase<Entity>, IEntityLookup<Entity, string>
	{
		/// <summary>
		/// Index of the entity to preselect. It is set in Find before the dialog opens, read by
		/// SelectSearchString, and reset to -1 once the dialog closes.
		/// </summary>
		private int _searchIndex;
		/// <summary>
		/// Created on the first dictionary miss in GetEntity and reused after that.
		/// </summary>
		private EntityProvider _provider;

		public override List<Entity> GetEntityList(Boolean LoadFullData = false)
		{
			return null;
		}

		public override Boolean Save(Entity value, Boolean isNew)
		{
			return false;
		}

		public override Boolean Delete(Entity value)
		{
			return false;
		}

		public override IList GetAll(Boolean LoadFullData = false)
		{
			return null;
		}

		public override Boolean Save(Object value, Boolean isNew)
		{
			return false;
		}

		public override Boolean Delete(Object value)
		{
			return false;
		}

		public override Entity GetEntity<K>(K id)
		{
			// Only string keys are looked up; a null key or any other key type returns null.
			if (id != null && id is String) {
				String k = id.ToString();
				if (GlobalVars.GlobalDictionaryEntities.ContainsKey(k)) {
					return GlobalVars.GlobalDictionaryEntities[k];
				} else {
					if (_provider == null) {
						_provider = new EntityProvider();
					}
					return _provider.Get(k);
				}
			}
			return null;
		}

		public Entity Find(String searchString, out string entityKeyId, out String description)
		{
			return Find(null, searchString, out entityKeyId, out description);
		}
		
		public Entity Find(Object parent, String searchString, out string entityKeyId, out String description)
		{
			return Find(parent, GlobalVars.GlobalListEntity, searchString, out entityKeyId, out description);
		}

		/// <summary>
		/// A null item in the list throws.
		/// </summary>
		public Entity Find(Object parent, List<Entity> list, String searchString, out string entityKeyId, out String description)
		{
			Entity entity = null;
			SearchEntityWT<Entity> searchControl = new SearchEntityWT<Entity>(list, false);

			// Needs an exact KeyId match, so a partial string preselects nothing.
			Entity query = list.FirstOrDefault(x => x.KeyId == searchString);
			if (query != null) {
				_searchIndex = list.IndexOf(query);
				// The handler waits for the first expose, when the grid can be paged and selected.
				searchControl.ExposeEvent += SelectSearchString;
			}

			CommonFormUI window = new CommonFormUI(parent as Gtk.Window, 800, 600, Language.Translate(10432), "") { Modal = true };
			window.Initialize(CommonFormUI.FormType.OkCancelForm, true);
			window.Content.PackStart(searchControl, true, true, 0);
			window.FormButtonOK.Clicked += delegate (XDctrButtonWT a){
				// Only OK sets entity, so Cancel or closing the window returns null in both outs.
				entity = searchControl.DataGrid.GetSelectedDocument();
				window.Destroy();
			};
			window.ShowAll();
			// Run blocks until the window closes, so the lines below see the final choice.
			window.Run();
			_searchIndex = -1;

			if (entity != null) {
				entityKeyId = entity.KeyId;
				description = entity.Name;
				return entity;
			} else {
				entityKeyId = null;
				description = null;
				return null;
			}
		}

		public string GetDescription(ref string entityKeyId, out Entity entity)
		{
			var keyId = entityKeyId;
			if (!String.IsNullOrEmpty(keyId)) {
				// Searches the global list rather than the dictionary that GetEntity uses.
				entity = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == keyId);
			} else {
				entity = null;
			}
			if (entity != null) {
				return entity.Name;
			} else {
				return null;
			}
		}

		public void GetKeyAndDescription(Entity value, out string keyId, out String description)
		{
			if (value != null) {
				keyId = value.KeyId;
				description = value.Name;
			} else {
				keyId = null;
				description = null;
			}
		}

		private void SelectSearchString(Object sender, EventArgs e)
		{
			if (sender != null && sender is SearchEntityWT<Entity>)
			{
				var search = (SearchEntityWT<Entity>)sender;
				// Detaches first so that later redraws don't reset the selection.
				search.ExposeEvent -= SelectSearchString;
				Int32 page = 0;
				// Pages hold 200 rows, so index 450 becomes page 2, row 50.
				while (_searchIndex >= 200)
				{
					page++;
					_searchIndex -= 200;
				}
				search.GotoPage(page);
				search.DataGrid.SelectedSourceRow = _searchIndex;
			}
		}
	}
}
