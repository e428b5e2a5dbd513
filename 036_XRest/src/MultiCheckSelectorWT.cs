using System.Collections.Generic;
using System.Linq;
using GLib;
using Gtk;
using RalnoRa.Entities;

namespace XRest
{
	/// <summary>
	/// Tab page of checkboxes for terminals. Only TerminalIdentification lists get checkboxes; for
	/// any other T the page is empty and the selected lists are empty.
	/// </summary>
	public class MultiCheckSelectorWT<T> : BinContainer
	{
		private VBox _mainNoteBookVbox;

		private List<T> _list;

		private List<string> _idToSet;

		/// <summary>
		/// Verifica se existe mudanças entre as informações selecionadas e as informações setadas.
		/// </summary>
		/// <value><c>true</c> if has changes; otherwise, <c>false</c>.</value>
		public bool HasChanges
		{
			get
			{
				// Caso esteja sendo salvando as informações pela primeira vez, tanto faz se está desmarcada, pois o importante é se existe itens marcados
				if (_idToSet == null)
				{
					// With nothing set yet, every box starts checked, so any unchecked box counts
					// as a change. An empty list compares 0 with 0 and reports no change.
					return (GetSelectedIds().Count != _list.Count);
				}
				else
				{
					// Comparando como conjuntos, mesmo quem está ordenado de forma diferente é considerado igual
					HashSet<string> set1 = new HashSet<string>(_idToSet);
					// Order and duplicates are ignored by the set comparison.
					HashSet<string> set2 = new HashSet<string>(GetSelectedIds());
					return !set1.SetEquals(set2);
				}
			}
		}

		/// <summary>
		/// Inicializa uma nova instância da classe <see cref="T:XRest.MultiCheckSelectorWT`1"/>.
		/// </summary>
		/// <param name="title">Título da página de selecição.</param>
		/// <param name="list">Lista geral de itens que irão compor a seleção.</param>
		public MultiCheckSelectorWT(string title, List<T> list)
		{
			// The list is kept by reference. Items added later get no checkbox, and GetSelectedIds
			// will skip them.
			_list = list;
			MyBuild(title);
		}

		/// <summary>
		/// Construção dos elementos do componente principal.
		/// </summary>
		/// <param name="title">Título da página de seleção.</param>
		private void MyBuild(string title)
		{
			NotebookXD notebook = new NotebookXD();
			_mainNoteBookVbox = new VBox();
			DinamicBuild(_mainNoteBookVbox);
			notebook.AddNewTab(title, null, _mainNoteBookVbox);
			this.Add(notebook);
			this.ShowAll();
		}

		/// <summary>
		/// Método principal que irá criar o componente de JÁ organzizando os itens para fazer a distribuição correta na tela.
		/// </summary>
		/// <param name="content">Conteudo onde ira ser adicionado o componente.</param>
		private void DinamicBuild(Box content)
		{
			// Rows are four cells wide. When right reaches 4 the next box wraps to column 0 of the
			// next row. For example, the 5th box lands in left 0, top 1.
			Table table = new Table(1, 1, true);
			uint left = 0;
			uint right = 1;
			uint top = 0;
			uint bottom = 1;

			// Construindo os colcheckboxes na grid da seleção com tipo "TerminalIdentification"
			if (typeof(T) == typeof(TerminalIdentification) && _list != null)
			{
				CheckButton cb = new CheckButton();

				for (int index = 0; index < _list.Count; index++)
				{
					cb = new CheckButton();
					// The checkbox name holds the id. GetSelectedIds, SetSelectedIds and Reset
					// find boxes by this name, so ids must be unique within the list.
					cb.Name = (_list[index] as TerminalIdentification).Id.ToString();
					cb.Label = (_list[index] as TerminalIdentification).Description;
					// New boxes start checked, which matches the state Reset restores.
					cb.Active = true;
					cb.Toggled += Cb_Toggled;
					table.Attach(cb, left, right, top, bottom);

					if (right == 4)
					{
						left = 0;
						right = 1;
						top = top + 1;
						bottom = bottom + 1;
					}
					else
					{
						left++;
						right++;
					}
				}
			}

			content.Add(table);
		}

		private void Cb_Toggled(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Obtem a lista dos itens selecionados e não deleta-os na lista principal.
		/// </summary>
		/// <returns>Lista de itens selecionados.</returns>
		public List<T> GetSelectedItems()
		{
			List<string> selecteds = GetSelectedIds();

			if (typeof(T) == typeof(TerminalIdentification))
			{
				// Inner join on id, so the result keeps _list order. An item whose id appears
				// twice in the list yields one entry per match.
				return _list.Join(selecteds, i => (i as TerminalIdentification).Id.ToString(), item => item, (i, item) => new { i, item })
				  .Where(a => a.item != null)
				  .Select(a => a.i).ToList();
			}

			return new List<T>();
		}

		/// <summary>
		/// Obtém os itens selecionados em forma de string.
		/// </summary>
		/// <returns>Lista de string dos selecionados.</returns>
		public List<string> GetSelectedIds()
		{
			List<string> ids = new List<string>();
			foreach (T item in _list)
			{
				string key = string.Empty;
				if (typeof(T) == typeof(TerminalIdentification))
				{
					key = (item as TerminalIdentification).Id.ToString();
				}

				// The lookup searches by name in the notebook page. A null result, meaning no box
				// with that id, is skipped.
				CheckButton cb = (CheckButton)WidgetUtil.GetElementByName(_mainNoteBookVbox, key);

				if (cb != null && cb.Active)
				{
					ids.Add(cb.Name);
				}
			}

			return ids;
		}

		/// <summary>
		/// Seta os registros selecionado por suas string como selecionados no componente.
		/// </summary>
		/// <param name="idToSet">Lista de string de seleção.</param>
		public void SetSelectedIds(List<string> idToSet)
		{
			// The list is stored for HasChanges. Passing null clears the baseline and leaves the
			// boxes untouched.
			_idToSet = idToSet;

			if (idToSet != null)
			{
				foreach (T item in _list)
				{
					string key = string.Empty;
					if (typeof(T) == typeof(TerminalIdentification))
					{
						key = (item as TerminalIdentification).Id.ToString();
					}

					CheckButton cb = (CheckButton)WidgetUtil.GetElementByName(_mainNoteBookVbox, key);

					if (cb != null)
					{
						// Boxes whose id is absent from idToSet are unchecked, so the set replaces
						// the current state.
						cb.Active = idToSet.Contains(key);
					}
				}
			}
		}

		/// <summary>
		/// Restores the first-use state: no baseline and every box checked.
		/// </summary>
		public void Reset()
		{
			_idToSet = null;
			foreach (T item in _list)
			{
				string key = string.Empty;
				if (typeof(T) == typeof(TerminalIdentification))
				{
					key = (item as TerminalIdentification).Id.ToString();
				}

				CheckButton cb = (CheckButton)WidgetUtil.GetElementByName(_mainNoteBookVbox, key);

				if (cb != null)
				{
					cb.Active = true;
				}
			}
		}
	}
}
